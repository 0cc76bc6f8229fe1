/*
 * Backs the vendor setup screen, where vendors are client records of type Vendor. The query shows
 * only those records, and CreateNew and BeforeSave both set the type. Name uniqueness is checked
 * among vendors only, so a client of another type may share a vendor's name.
 */
using System;
using System.Linq;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Vendors master: the clients stored with ClientType = Vendor.
    /// </summary>
    public class VendorsViewModel : MasterViewModel<Client>
    {
        public override string Title => "Vendors";
        protected override string ItemTypeName => "vendor";

        protected override IQueryable<Client> Query(EvvaTra.Domain.DataContext db)
        {
            return db.ClientsList.Where(x => x.ClientType == enClientType.Vendor).OrderBy(x => x.Name);
        }

        protected override int GetId(Client item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(Client item)
        {
            return item.Name;
        }

        protected override bool MatchesSearch(Client item, string text)
        {
            // Case-insensitive substring match on name, contact number or TRN; null fields count
            // as empty.
            return (item.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.ContactNumber ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.TRN ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override Client CreateNew()
        {
            return new Client { ClientType = enClientType.Vendor };
        }

        protected override string Validate(Client item)
        {
            if (string.IsNullOrWhiteSpace(item.Name))
                return "Enter a name.";

            string name = item.Name.Trim();
            // The trimmed name is compared only against other vendors, since BeforeSave stores
            // names trimmed.
            if (Db.ClientsList.Any(x => x.Id != item.Id && x.ClientType == enClientType.Vendor && x.Name == name))
                return "Another vendor already uses this name.";

            // A credit limit of zero is allowed; only negative values are refused.
            if (item.CreditLimit < 0)
                return "Credit limit cannot be negative.";

            return null;
        }

        protected override void BeforeSave(Client item, bool isNew)
        {
            // Set again before saving, so a record saved from this screen always keeps the Vendor
            // type.
            item.ClientType = enClientType.Vendor; // never edited from here
            item.Name = item.Name.Trim();
            // TRN is optional: a null stays null and any other value is trimmed.
            item.TRN = item.TRN == null ? null : item.TRN.Trim();
        }
    }
}
