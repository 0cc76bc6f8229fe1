/*
 * Drives the customer setup page: it lists only clients of the customer type, ordered by name,
 * searches them case-insensitively across name, contact number, TRN and address, and shows a short
 * sales summary for the selected customer. Validation and normalisation before a save are handed
 * to CustomerRules, and a delete is refused while the customer still has tickets or payments.
 */
using System;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    public class CustomersViewModel : MasterViewModel<Client>
    {
        public override string Title { get { return "Customers"; } }
        protected override string ItemTypeName { get { return "customer"; } }

        protected override IQueryable<Client> Query(DataContext db) =>
            db.ClientsList.Where(x => x.ClientType == enClientType.Customer).OrderBy(x => x.Name);

        protected override int GetId(Client item) { return item.Id; }
        protected override string GetDisplayName(Client item) { return item.Name; }

        protected override bool MatchesSearch(Client item, string text)
        {
            // Null fields count as empty text; an empty search text matches every customer, since
            // IndexOf of an empty string returns 0.
            return (item.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.ContactNumber ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.TRN ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.Address ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override Client CreateNew() { return new Client { ClientType = enClientType.Customer }; }

        private string _historyText;
        public string HistoryText
        {
            get { return _historyText; }
            private set { _historyText = value; OnPropertyChanged("HistoryText"); }
        }

        protected override void OnSelectedItemChanged()
        {
            var customer = SelectedItem;
            // Clears the summary when nothing is selected, when the id is below 1 (a record not
            // yet saved) or when no context is open.
            if (customer == null || customer.Id < 1 || Db == null) { HistoryText = ""; return; }

            // Grouping on a constant puts all of the customer's tickets in one group, so count,
            // total and latest date come from one query; with no tickets there is no group, and
            // FirstOrDefault returns null.
            var tickets = Db.TicketsList.Where(x => x.ClientId == customer.Id)
                .GroupBy(x => 1).Select(g => new { Count = g.Count(), Total = g.Sum(x => x.TotalAmount), Last = g.Max(x => x.TransactionDate) })
                .FirstOrDefault();
            // Example: 3 tickets worth 45.5 in all give "3 ticket(s), 45.50 in total, last on "
            // plus the short date, formatted in the current culture.
            HistoryText = tickets == null
                ? "No tickets yet."
                : string.Format("{0} ticket(s), {1:N2} in total, last on {2:d}.", tickets.Count, tickets.Total, tickets.Last);
        }

        protected override string Validate(Client item) { return CustomerRules.Validate(Db, item); }
        protected override void BeforeSave(Client item, bool isNew) { CustomerRules.Normalize(item); }

        protected override void BeforeDelete(Client item)
        {
            // Both counts are taken so the message can report each one; either being above zero
            // blocks the delete by throwing.
            var tickets = Db.TicketsList.Count(x => x.ClientId == item.Id);
            var payments = Db.PaymentsList.Count(x => x.ClientId == item.Id);
            if (tickets > 0 || payments > 0)
            {
                throw new SetupRuleException(string.Format(
                    "'{0}' has {1} ticket(s) and {2} payment(s) and cannot be deleted (they are part of the sales history).",
                    item.Name, tickets, payments));
            }
        }
    }
}
