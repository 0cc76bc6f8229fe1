/*
 * Checks and tidies a customer record before it is stored. Validate runs its checks in order and
 * returns the first failing message, or null when all pass. Normalize then trims the text fields
 * and forces the client type to Customer. Normalize trims Name and ContactNumber without a null
 * check, so it relies on Validate having passed first.
 */
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    public static class CustomerRules
    {
        /// <summary>15 digits, starting and ending with 3.</summary>
        public static bool IsValidVatNumber(string trn)
            => trn.Length == 15 && trn.All(char.IsDigit) && trn[0] == '3' && trn[14] == '3';

        public static string Validate(DataContext db, Client item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter the customer's name.";
            if (string.IsNullOrWhiteSpace(item.ContactNumber))
                return "Enter a phone number (the POS finds customers by phone).";

            var name = item.Name.Trim();
            var phone = item.ContactNumber.Trim();
            var id = item.Id;

            // Id != id keeps a record from clashing with itself when it is edited, and only
            // customers are compared.
            if (db.ClientsList.Any(x => x.Id != id && x.ClientType == enClientType.Customer && x.Name == name))
                return "Another customer already uses this name.";

            var clash = db.ClientsList
                .Where(x => x.Id != id && x.ClientType == enClientType.Customer && x.ContactNumber == phone)
                .Select(x => x.Name).FirstOrDefault();
            if (clash != null) return $"Phone {phone} already belongs to '{clash}'.";

            var trn = item.TRN?.Trim() ?? "";
            if (trn.Length > 0 && !IsValidVatNumber(trn))
                return "The VAT number must have 15 digits and start and end with 3 (e.g. 300000000000003).";

            if (item.CreditLimit < 0) return "Credit limit cannot be negative.";
            return null;
        }

        public static void Normalize(Client item)
        {
            item.ClientType = enClientType.Customer;
            item.Name = item.Name.Trim();
            item.ContactNumber = item.ContactNumber.Trim();
            item.TRN = item.TRN?.Trim() ?? "";
            item.Address = item.Address?.Trim() ?? "";
            item.Email = item.Email?.Trim() ?? "";
            item.Identity = item.Identity?.Trim() ?? "";
        }
    }
}
