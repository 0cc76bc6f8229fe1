/*
 * Static lookup lists shared across the application: images, payment modes, ticket types and order
 * sources. They start null until some code assigns them, so readers must allow for null.
 */
using CalmeVia.Common;
using CalmeVia.Licensing;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Inventory;
using System.Collections.Generic;

namespace CalmeVia.Global
{
    public static class Data
    {
        public static List<System.Windows.Controls.Image> BmpList;
        public static List<EvvaTra.Domain.Models.Settings.PaymentMode> PaymentModeList;
        public static List<EvvaTra.Domain.Models.Ticket.TicketType> TicketTypeList;
        public static List<EvvaTra.Domain.Models.Settings.OrderSource> OrderSourceList;
    }
}
