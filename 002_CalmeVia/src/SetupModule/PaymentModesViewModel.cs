using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using System;
using System.Data.Entity;
using System.Linq;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// MasterViewModel for the Payment Modes list.
    ///
    /// Every payment mode owns an Account row of the "Other Current Asset" AccountType.
    /// Saving a payment mode creates or updates that account:
    ///   Account.AccName  = the payment mode's English name
    ///   Account.AccCode  = the same name
    /// Deleting a payment mode removes its account as well.
    /// </summary>
    public class PaymentModesViewModel : MasterViewModel<PaymentMode>
    {
        /// <summary>The "Other Current Asset" AccountType.</summary>
        private const int PaymentAccountTypeId = 12;

        public override string Title => "Payment Modes";
        protected override string ItemTypeName => "payment mode";

        protected override IQueryable<PaymentMode> Query(DataContext db) =>
            db.PaymentModesList.Include(x => x.Account).OrderBy(x => x.Name);

        protected override int GetId(PaymentMode item) => item.Id;
        protected override string GetDisplayName(PaymentMode item) => item.Name;

        protected override PaymentMode CreateNew() => new PaymentMode
        {
            IsActive = true,
            IsQuickPay = false,
            FontSize = 16,
            paymentModeType = enPaymentModeType.Cash
        };

        /// <summary>
        /// Returns null when the item may be saved, otherwise the message to show; checks run in
        /// order and the first failure wins.
        /// </summary>
        protected override string Validate(PaymentMode item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            if (item.FontSize < 0 || item.FontSize > 72) return "Font size must be between 0 and 72.";
            var name = item.Name.Trim();
            // The name is compared trimmed, matching what BeforeSave stores, so "Cash " clashes
            // with an existing "Cash".
            if (Db.PaymentModesList.Any(x => x.Id != item.Id && x.Name == name))
                return "Another payment mode already uses this name.";
            // At most one payment mode may carry IsQuickPay; the current item is excluded so
            // re-saving the Quick Pay mode passes.
            if (item.IsQuickPay)
            {
                var other = Db.PaymentModesList.FirstOrDefault(x => x.Id != item.Id && x.IsQuickPay);
                if (other != null)
                    return $"'{other.Name}' is already the Quick Pay mode. Only one payment mode can be Quick Pay.";
            }
            // Checked here so that the First call in BeforeSave cannot throw on a missing type.
            if (!Db.AccountTypesList.Any(x => x.TypeId == PaymentAccountTypeId))
                return "Account type 'Other Current Asset' is missing from the database.";
            return null;
        }

        /// <summary>Stamps the linked account's type and names before the payment mode is saved.</summary>
        protected override void BeforeSave(PaymentMode item, bool isNew)
        {
            item.Name = item.Name.Trim();
            // An empty local name falls back to the English name, so the account's local name is
            // never blank.
            if (string.IsNullOrWhiteSpace(item.LocalName)) item.LocalName = item.Name;

            // TypeId 12 is looked up to get the row's Id, which is what the Account foreign key
            // stores.
            var accountTypeRowId = Db.AccountTypesList
                .First(x => x.TypeId == PaymentAccountTypeId).Id;          // AccountType is keyed by "Id"

            if (item.Account == null) item.Account = new Account();        // new Account is untracked; the save picks it up
            item.Account.AccountTypeId = accountTypeRowId;
            // Code and name both follow the payment mode name, so renaming the mode renames its
            // account.
            item.Account.AccCode = item.Name;
            item.Account.AccName = item.Name;
            item.Account.AccNameLocal = item.LocalName;
        }

        /// <summary>Deleting a payment mode also removes its linked account.</summary>
        protected override void BeforeDelete(PaymentMode item)
        {
            // Removed before the payment mode is deleted; a mode without an account deletes on its
            // own.
            if (item.Account != null) Db.AccountsList.Remove(item.Account);
        }

        /// <summary>Values for the payment-mode "kind" combo.</summary>
        public Array PaymentModeTypes { get; } = Enum.GetValues(typeof(enPaymentModeType));
    }
}
