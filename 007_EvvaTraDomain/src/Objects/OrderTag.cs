/*
 * Holds two strings, CompApplied and PromoApplied, and no logic.
 */
using EvvaTra.Domain.Models.Ticket;

namespace EvvaTra.Domain.Objects
{
    public class OrderTag
    {
        public string CompApplied { get; set; }
        public string PromoApplied { get; set; }
    }
}
