/*
 * Shapes of Jahez webhook payloads: a new order with its products, per-product modifiers and
 * options, and an offer, plus a status update event for an existing order. Each product and each
 * modifier option carries both original_price and final_price, and the order carries price and
 * final_price. The order and its lines can therefore be read at both amounts.
 */
using EvvaTra.Domain.Models.Jahez.DbTables;
using System.Collections.Generic;

namespace EvvaTra.Domain.Models.Jahez.WebHooks
{
    public class JahezOrderModifier
    {
        public string modifier_id { get; set; }
        public List<JahezOrderModifierOption> options { get; set; }
    }

    public class JahezOrderModifierOption
    {
        public string id { get; set; }
        public int quantity { get; set; }
        public double original_price { get; set; }
        public double final_price { get; set; }
    }

    public class JahezOrderOffer
    {
        public double amount { get; set; }
        /// <summary>
        /// The offer pairs a double amount with a bare int type whose values are not defined here.
        /// </summary>
        public int type { get; set; }
    }

    public class JahezOrder
    {
        public string jahez_id { get; set; }
        public string branch_id { get; set; }
        public List<JahezOrderProduct> products { get; set; }
        public double final_price { get; set; }
        public double price { get; set; }
        public string notes { get; set; }
        public string payment_method { get; set; }
        public JahezOrderOffer offer { get; set; }

    }

    public class JahezOrderUpdateEvent
    {
        /// <summary>
        /// The @ prefix escapes the C# keyword, so the property is named event and matches an event
        /// JSON key.
        /// </summary>
        public string @event { get; set; }
        public string jahezOrderId { get; set; }
        public string payment_method { get; set; }
        public string status { get; set; }
    }

    public class JahezOrderProduct
    {
        public string product_id { get; set; }
        public int quantity { get; set; }
        public double original_price { get; set; }
        public double final_price { get; set; }
        /// <summary>
        /// Each ordered product holds its own list of modifiers, and each modifier holds its chosen
        /// options with their quantities.
        /// </summary>
        public List<JahezOrderModifier> modifiers { get; set; }
        public string notes { get; set; }
    }
}
