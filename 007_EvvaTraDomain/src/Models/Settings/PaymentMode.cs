/*
 * Maps a payment mode to TblPaymentModes, with its type, button look and an optional link to an
 * account.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.MyEnums;

namespace EvvaTra.Domain.Models.Settings
{
    [Table("TblPaymentModes")]
    public class PaymentMode
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }

        public string LocalName { get; set; }

        public enPaymentModeType paymentModeType { get; set; }

        public string ButtonColor { get; set; }
        /// <summary>
        /// IsActive and IsQuickPay both start as true for modes created in code.
        /// </summary>
        public bool IsActive { get; set; }= true;
        public bool IsQuickPay { get; set; } = true;
        public int FontSize { get; set; }
        /// <summary>
        /// Nullable, so a payment mode can exist without an account.
        /// </summary>
        public int? AccountId { get; set; }
        public virtual Account Account { get; set; }
    }
}
