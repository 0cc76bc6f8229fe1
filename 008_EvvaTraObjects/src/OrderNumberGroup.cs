/*
 * Groups orders under one order number, with the creating user and time.
 */
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Collections.Generic;

namespace EvvaTra.Objects
{
    public class OrderNumberGroup
    {
        public int OrderNumber { get; set; }
        public string UserCreated { get; set; }
        public DateTime CreatedDateTime { get; set; }
        /// <summary>
        /// No initializer, so this is null until assigned.
        /// </summary>
        public List<Order> orders { get; set; }
    }
}
