/*
 * Edits print templates on the shared MasterViewModel<PrintTemplate> screen and shows the tag
 * reference as help. CreateNew gives each new template a small working layout.
 * OnSelectedItemChanged asks the context which terminals use the template as their receipt
 * template and which print jobs map to it, then builds one usage line from the answers.
 * BeforeDelete runs the same two queries and throws SetupRuleException to stop the delete while
 * either kind of use exists. CopyTemplate starts a new item through NewItem and fills it from the
 * highlighted template.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CalmeVia.Common;
using EvvaTra.Domain.Models.Settings;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Print templates - the text shapes the printer lines are built from.
    /// </summary>
    public class PrintTemplatesViewModel : MasterViewModel<PrintTemplate>
    {
        /// <summary>The tag reference - shown inside the screen to guide the templates.</summary>
        public string TagReference { get; } =
            "LINE FORMAT\r\n" +
            "<L10>text   left aligned, font size 10\r\n" +
            "<C12>text   centred, size 12\r\n" +
            "<R10>text   right aligned\r\n" +
            "<J10>a|b    left part(s) | right part\r\n" +
            "<EB> / <DB> bold on / off\r\n" +
            "<LINE>      horizontal line  (<LINE21> = 2 lines, gap 1)\r\n" +
            "<BREAK>     blank line  (<BREAK3> = 3)\r\n" +
            "<QRCODE>    ZATCA QR code of the ticket\r\n" +
            "<IMG>path   picture file\r\n" +
            "\r\n" +
            "TICKET VALUES\r\n" +
            "{:TICKET_NUMBER}  {:TICKET_NUMBER_DOB}\r\n" +
            "{:TICKET_TYPE}    {:TICKET_LONGDATE}\r\n" +
            "{:TICKET_TIME}    {:DOB}\r\n" +
            "{:TABLE_NAME}     {:TABLE_NUMBER}\r\n" +
            "{:EMPLOYEE_NAME}  {:ORDER_NUMBER}\r\n" +
            "{:ORDER_TIME}     {:ORDER_SOURCE}\r\n" +
            "{:ORDER_SOURCE_ID}\r\n" +
            "{:CLIENT_NAME}    {:CLIENT_CONTACT}\r\n" +
            "{:CLIENT_ADDRESS} {:CLIENT_TRN}\r\n" +
            "{:TICKET_TOTAL}   {:DISCOUNT_TOTAL}\r\n" +
            "{:TAX_TOTAL}      {:NET_TOTAL}\r\n" +
            "{:PAID_TOTAL}     {:TENDERED_TOTAL}\r\n" +
            "{:CHANGE_DUE}\r\n" +
            "{:PRINT_SHORT_DATE} {:PRINT_LONG_DATE}\r\n" +
            "{:PRINT_SHORT_TIME} {:PRINT_LONG_TIME}\r\n" +
            "\r\n" +
            "LISTS\r\n" +
            "{ORDERS}   prints the [ORDERS] section\r\n" +
            "           once per order line\r\n" +
            "{PAYMENTS} prints the [PAYMENTS] section\r\n" +
            "[ORDERS] fields:\r\n" +
            "  {QUANTITY} {NAME} {ALT_NAME}\r\n" +
            "  {PORTION_NAME} {PORTION_ALT_NAME}\r\n" +
            "  {PRICE} {SUB_AMOUNT} {NET_AMOUNT}\r\n" +
            "  {NOTE} {VOID_MARK} {MODIFIERS}\r\n" +
            "[MODIFIERS] / [CANCELLED] sections\r\n" +
            "[PAYMENTS] fields:\r\n" +
            "  {PAYMENT_NAME} {PAYMENT_AMOUNT}";

        public PrintTemplatesViewModel()
        {
            CopyCommand = new ActionCommand(_ => CopyTemplate());
        }

        public override string Title { get { return "Print Templates"; } }
        protected override string ItemTypeName { get { return "template"; } }

        public ICommand CopyCommand { get; }

        private string _usageText;

        /// <summary>Which terminals / print jobs use the highlighted template.</summary>
        public string UsageText
        {
            get { return _usageText; }
            private set { _usageText = value; OnPropertyChanged("UsageText"); }
        }

        protected override IQueryable<PrintTemplate> Query(EvvaTra.Domain.DataContext db)
        {
            return db.PrintTemplatesList.OrderBy(x => x.Name);
        }

        protected override int GetId(PrintTemplate item) { return item.Id; }
        protected override string GetDisplayName(PrintTemplate item) { return item.Name; }

        protected override PrintTemplate CreateNew()
        {
            // A starter layout with a centred title, a justified ticket line, and the {ORDERS}
            // list. Each order line prints through the [ORDERS] section as "quantity name | sub
            // amount."
            return new PrintTemplate
            {
                TemplateText =
                    "<C12>{:TICKET_TYPE}\r\n" +
                    "<J10>Ticket: {:TICKET_NUMBER}|{:TICKET_TIME}\r\n" +
                    "<LINE>\r\n" +
                    "{ORDERS}\r\n" +
                    "<LINE>\r\n" +
                    "<J12>TOTAL|{:TICKET_TOTAL}\r\n" +
                    "\r\n" +
                    "[ORDERS]\r\n" +
                    "<J10>{QUANTITY} {NAME}|{SUB_AMOUNT}\r\n"
            };
        }

        protected override void OnSelectedItemChanged()
        {
            // The text is cleared first, so an early return never leaves the usage of the previous
            // template on screen.
            UsageText = "";
            PrintTemplate item = SelectedItem;
            // A template with Id below 1 is unsaved and cannot be referenced yet; without Db the
            // lookups below cannot run.
            if (item == null || item.Id < 1 || Db == null)
            {
                return;
            }

            // The queries compare against a plain int copied from the item.
            int id = item.Id;
            var receiptOf = Db.TerminalsList.Where(x => x.ReceiptPrinterTemplateId == id)
                .Select(x => x.Name).ToList();
            // Distinct lists a job once even when several of its mappings use this template. Two
            // "Kitchen" lines give "Kitchen" one time.
            var jobs = Db.PrintJobMapingsList.Where(m => m.PrintTemplateId == id)
                .Select(m => m.PrintJob.Name).Distinct().ToList();

            // Example: one terminal and no mappings gives "Receipt template of: Bar | no print
            // job".
            UsageText =
                (receiptOf.Count == 0 ? "Not a receipt template" : "Receipt template of: " + string.Join(", ", receiptOf)) +
                " | " +
                (jobs.Count == 0 ? "no print job" : "Print jobs: " + string.Join(", ", jobs));
        }

        protected override string Validate(PrintTemplate item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) { return "Enter a name."; }

            string name = item.Name.Trim();
            if (Db.PrintTemplatesList.Any(x => x.Id != item.Id && x.Name == name))
            {
                return "Another template already uses this name.";
            }

            // A template with no text is rejected, because it would print nothing.
            if (string.IsNullOrWhiteSpace(item.TemplateText)) { return "The template is empty."; }

            return null;
        }

        protected override void BeforeSave(PrintTemplate item, bool isNew)
        {
            // Matches the trimmed name that Validate checked for duplicates.
            item.Name = item.Name.Trim();
        }

        protected override void BeforeDelete(PrintTemplate item)
        {
            int id = item.Id;

            // The delete is blocked while any terminal uses this template for receipts, and the
            // message names those terminals.
            var receiptOf = Db.TerminalsList.Where(x => x.ReceiptPrinterTemplateId == id)
                .Select(x => x.Name).ToList();
            if (receiptOf.Count > 0)
            {
                throw new SetupRuleException("'" + item.Name + "' is the receipt template of: " + string.Join(", ", receiptOf) + ".");
            }

            // The second check blocks the delete while any print job mapping still points at the
            // template.
            var jobs = Db.PrintJobMapingsList.Where(m => m.PrintTemplateId == id)
                .Select(m => m.PrintJob.Name).Distinct().ToList();
            if (jobs.Count > 0)
            {
                throw new SetupRuleException("'" + item.Name + "' is used by print job(s): " + string.Join(", ", jobs) + ".");
            }
        }

        /// <summary>Copies the highlighted template so an existing layout can be kept.</summary>
        private void CopyTemplate()
        {
            PrintTemplate item = SelectedItem;
            if (item == null) { return; }

            // The values are copied out before NewItem, because afterwards SelectedItem is the new
            // template.
            string name = item.Name;
            string text = item.TemplateText;

            NewItem();
            // These values replace the starter text that the new item was given.
            SelectedItem.Name = name + " (copy)";
            SelectedItem.TemplateText = text;
            // The change is raised again so the bound fields show the copied name and text.
            OnPropertyChanged("SelectedItem");

            // The copy exists only on screen until SAVE is pressed.
            StatusMessage = "Copy created - edit it and press SAVE";
        }
    }
}
