/*
 * Groups Order rows under one OrderNumber with a user name and creation time. The orders list
 * stays null until assigned.
 */
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Collections.Generic;

namespace EvvaTra.Domain.Objects
{
    public class OrderNumberGroupObject
    {
        public int OrderNumber { get; set; }
        public string UserCreated { get; set; }
        public DateTime  CreatedDateTime { get; set; }
        public List<Order> orders { get; set; }
       
    }
}
