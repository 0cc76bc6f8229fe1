/*
 * Lets a user edit printer records of two kinds, a Windows printer reached by name through the
 * spooler and a printer on a COM port, and try each one out. It plugs into
 * MasterViewModel<Printer> by overriding its hooks for querying, searching, creating, validating,
 * saving and deleting. The selected printer's type drives IsPortPrinter and IsWindowsPrinter, so
 * every path that changes the type or the selection raises all three notifications together. The
 * lists of installed printers, fonts and COM ports are read from the machine once, when the view
 * model is built. Two commands send a test: raw bytes to the serial port, or a drawn page through
 * PrintDocument.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Printers. Two kinds: a Windows printer addressed by share name
    /// (printing through the spooler) and a COM port printer.
    /// Installed printers, fonts and ports come from the computer.
    /// </summary>
    public class PrintersViewModel : MasterViewModel<Printer>
    {
        /// <summary>
        /// Every value of enPrinterType, for the type combo.
        /// </summary>
        public Array PrinterTypes { get; } = Enum.GetValues(typeof(enPrinterType));
        public ICommand TestPortCommand { get; }
        public ICommand TestPrintCommand { get; }

        /// <summary>Installed Windows printers (also usable as share names of shared ones).</summary>
        public List<string> InstalledPrinters { get; } = SafeList(() => PrinterSettings.InstalledPrinters
            .Cast<string>().OrderBy(x => x));

        /// <summary>System font families.</summary>
        public List<string> FontNames { get; } = SafeList(() => System.Drawing.FontFamily.Families
            .Select(f => f.Name).OrderBy(x => x));

        /// <summary>COM port names currently present.</summary>
        public List<string> PortNames { get; } = SafeList(() => SerialPort.GetPortNames().Distinct().OrderBy(x => x));

        /// <summary>
        /// Baud rates offered in the page; ApplyPortDefaults falls back to 9600 from this list.
        /// </summary>
        public List<int> BaudRates { get; } = new List<int> { 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// Only 7 and 8 are offered here, while Validate accepts any value from 5 to 8.
        /// </summary>
        public List<int> DataBitsList { get; } = new List<int> { 7, 8 };
        /// <summary>
        /// These strings must be StopBits member names, because Validate and TestPort turn them
        /// back into the enum by name.
        /// </summary>
        public List<string> StopBitsList { get; } = new List<string> { "One", "Two", "OnePointFive" };
        /// <summary>
        /// Names of every Parity member, stored as text and parsed back by Validate and TestPort.
        /// </summary>
        public List<string> ParityList { get; } = Enum.GetNames(typeof(Parity)).ToList();

        /// <summary>
        /// Text sent by TestPort; if the user clears it, the same default is used again.
        /// </summary>
        private string _testMessage = "CalmeVia";
        public string TestMessage
        {
            get { return _testMessage; }
            set { _testMessage = value; OnPropertyChanged("TestMessage"); }
        }

        private string _usageText;
        public string UsageText
        {
            get { return _usageText; }
            private set { _usageText = value; OnPropertyChanged("UsageText"); }
        }

        public PrintersViewModel()
        {
            TestPortCommand = new ActionCommand(_ => TestPort());
            TestPrintCommand = new ActionCommand(_ => TestPrint());
        }

        public override string Title { get { return "Printers"; } }
        protected override string ItemTypeName { get { return "printer"; } }

        public bool IsPortPrinter
        {
            get { return SelectedItem != null && SelectedItem.PrinterType == enPrinterType.Port; }
        }
        public bool IsWindowsPrinter
        {
            // Every type other than Port counts as Windows, so a new enum value gets the
            // share-name settings.
            get { return SelectedItem != null && SelectedItem.PrinterType != enPrinterType.Port; }
        }

        /// <summary>
        /// Bound to the type combo so the page can swap its settings blocks. Switching to
        /// COM port also fills the serial settings with their defaults.
        /// </summary>
        public enPrinterType SelectedPrinterType
        {
            // Falls back to Normal with nothing selected, so the combo still has a value.
            get { return SelectedItem != null ? SelectedItem.PrinterType : enPrinterType.Normal; }
            set
            {
                if (SelectedItem == null) return;
                SelectedItem.PrinterType = value;
                // Defaults are applied only when switching to Port; switching back to Normal
                // leaves the serial fields as they are.
                if (value == enPrinterType.Port) ApplyPortDefaults(SelectedItem);
                RaiseTypeChanged();
            }
        }

        // The lists must survive a machine without printers, serial ports or fonts.
        private static List<string> SafeList(Func<IEnumerable<string>> source)
        {
            // ToList runs the query inside the try, so a failure while enumerating is caught as
            // well, not only one in the call itself.
            try { return source().ToList(); }
            catch (Exception ex) { Logger.Error(ex, "Listing printers/fonts/ports failed"); return new List<string>(); }
        }

        protected override IQueryable<Printer> Query(DataContext db)
        {
            // Sorted by name so the list matches the page's alphabetical order.
            return db.PrintersList.OrderBy(x => x.Name);
        }

        protected override int GetId(Printer item) { return item.Id; }
        protected override string GetDisplayName(Printer item) { return item.Name; }
        protected override bool MatchesSearch(Printer item, string text)
        {
            // A null Name or ShareName counts as empty, and the match is a case-insensitive
            // substring, so "bar" finds "Bar 2" or a share named "BAR".
            return (item.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.ShareName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override Printer CreateNew()
        {
            return new Printer
            {
                PrinterType = enPrinterType.Normal,
                FontName = "Segoe UI",
                PageWidth = 280, // 1/100 inch → an 80 mm roll
                TopMargin = 2, LeftMargin = 2, RightMargin = 2,
                ShareName = InstalledPrinters.FirstOrDefault()
            };
        }

        private static void ApplyPortDefaults(Printer p)
        {
            // Each field is filled only when it is missing (zero, negative, null or empty), so
            // values the user already chose are kept.
            if (p.PortBaudRate <= 0) p.PortBaudRate = 9600;
            if (p.PortDataBits <= 0) p.PortDataBits = 8;
            if (string.IsNullOrEmpty(p.PortStopBits)) p.PortStopBits = "One";
            if (string.IsNullOrEmpty(p.PortParityBits)) p.PortParityBits = Parity.None.ToString();
        }

        protected override void OnSelectedItemChanged()
        {
            RaiseTypeChanged();
            // Cleared first, so a null or not-yet-saved item, or a missing Db, leaves no text from
            // the previous selection.
            UsageText = "";

            var item = SelectedItem;
            if (item == null || item.Id < 1 || Db == null) return;

            int id = item.Id;
            // Collects the names of terminals that use this printer as the receipt or the report
            // printer.
            var terminals = Db.TerminalsList
                .Where(t => t.ReceiptPrinterId == id || t.ReportPrinterId == id)
                .Select(t => t.Name).ToList();
            var jobs = Db.PrintJobMapingsList
                .Where(m => m.PrinterId == id)
                .Select(m => m.PrintJob.Name)
                .Distinct().ToList();

            // For example, two terminals and no jobs give "Terminals: A, B | no print job".
            UsageText = (terminals.Count == 0 ? "No terminal uses it" : "Terminals: " + string.Join(", ", terminals))
                      + " | " + (jobs.Count == 0 ? "no print job" : "Print jobs: " + string.Join(", ", jobs));
        }

        private void RaiseTypeChanged()
        {
            OnPropertyChanged("SelectedPrinterType");
            OnPropertyChanged("IsPortPrinter");
            OnPropertyChanged("IsWindowsPrinter");
        }

        protected override string Validate(Printer item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            // Printer names must be unique.
            string name = item.Name.Trim();
            // The trimmed name is compared with the stored names, and the item's own Id is left
            // out, so saving an existing printer unchanged does not clash with itself.
            if (Db.PrintersList.Any(x => x.Id != item.Id && x.Name == name))
                return "Another printer already uses this name.";

            if (item.PrinterType == enPrinterType.Port)
            {
                if (string.IsNullOrWhiteSpace(item.PortName)) return "Enter the COM port (e.g. COM1).";
                if (item.PortBaudRate <= 0) return "Select a baud rate.";
                // Five to eight is the range checked here, which is wider than the DataBitsList
                // choices.
                if (item.PortDataBits < 5 || item.PortDataBits > 8) return "Data bits must be between 5 and 8.";
                StopBits sb;
                // TryParse fails on a null or unknown name; StopBits.None parses but is refused as
                // well.
                if (!Enum.TryParse(item.PortStopBits, out sb) || sb == StopBits.None) return "Select stop bits.";
                Parity par;
                if (!Enum.TryParse(item.PortParityBits, out par)) return "Select parity.";
            }
            else
            {
                // Windows printers need a target name and a page width; the serial fields are not
                // checked for them.
                if (string.IsNullOrWhiteSpace(item.ShareName))
                    return "Enter the Windows printer name (or share name) to print to.";
                // 50 to 2000 hundredths of an inch, so 280 (an 80 mm roll) passes and 20 fails.
                if (item.PageWidth < 50 || item.PageWidth > 2000)
                    return "Page width must be between 50 and 2000 (1/100 inch; 280 = 80 mm roll).";
            }

            // The margin check runs for both kinds of printer.
            if (item.TopMargin < 0 || item.LeftMargin < 0 || item.RightMargin < 0)
                return "Margins cannot be negative.";
            return null;
        }

        protected override void BeforeSave(Printer item, bool isNew)
        {
            // Trimmed to match the trimmed comparison in Validate, so stored names stay unique
            // after padding is removed.
            item.Name = item.Name.Trim();
            // A null share name stays null; only text gets trimmed.
            item.ShareName = item.ShareName != null ? item.ShareName.Trim() : item.ShareName;
            item.FontName = SetupRules.OrDefault(item.FontName, "Segoe UI");
            // Fills serial defaults again in case the type was loaded as Port without passing
            // through the type setter.
            if (item.PrinterType == enPrinterType.Port) ApplyPortDefaults(item);
        }

        protected override void BeforeDelete(Printer item)
        {
            // Terminals and print jobs point at the printer; refuse the delete while they do.
            int id = item.Id;
            // Terminals are checked first, so when both kinds of reference exist, only the
            // terminal message appears.
            var terminals = Db.TerminalsList
                .Where(t => t.ReceiptPrinterId == id || t.ReportPrinterId == id)
                .Select(t => t.Name).ToList();
            if (terminals.Count > 0)
                throw new SetupRuleException("'" + item.Name + "' is used by terminal(s): "
                    + string.Join(", ", terminals) + ". Choose another printer there first.");

            var jobs = Db.PrintJobMapingsList
                .Where(m => m.PrinterId == id)
                .Select(m => m.PrintJob.Name)
                .Distinct().ToList();
            if (jobs.Count > 0)
                throw new SetupRuleException("'" + item.Name + "' is used by print job(s): "
                    + string.Join(", ", jobs) + ". Change those mappings first.");
        }

        // ------------------------------------------------------------------ test output

        private void TestPort()
        {
            var p = SelectedItem;
            if (p == null) return;
            // The whole Validate result is reused; a duplicate-name error, the one starting with
            // "Another", does not block a hardware test.
            string val = Validate(p);
            if (val != null && !val.StartsWith("Another") && p.PrinterType == enPrinterType.Port)
            {
                MyMessageBox.MyWarning(val, "Test port");
                return;
            }

            // Form feed, then the text.
            try
            {
                // Enum.Parse throws on a bad parity or stop-bits name, and the catch below reports
                // that like any write failure.
                using (var port = new SerialPort(p.PortName, p.PortBaudRate,
                                                 (Parity)Enum.Parse(typeof(Parity), p.PortParityBits),
                                                 p.PortDataBits,
                                                 (StopBits)Enum.Parse(typeof(StopBits), p.PortStopBits)))
                {
                    // Half a second, so a blocked port fails quickly instead of hanging the UI.
                    port.WriteTimeout = 500;
                    // Leaving the using block disposes the port, which closes it even when a write
                    // throws.
                    port.Open();
                    port.Write(new byte[] { 0x0C }, 0, 1);
                    port.Write(string.IsNullOrEmpty(TestMessage) ? "CalmeVia" : TestMessage);
                }
                StatusMessage = "Sent test message to " + p.PortName;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "COM port test failed");
                MyMessageBox.MyErrorMessage("Could not write to " + p.PortName + ":\n" + ex.Message, "");
            }
        }

        /// <summary>
        /// Prints a test page to the Windows printer by share name.
        /// </summary>
        private void TestPrint()
        {
            var p = SelectedItem;
            if (p == null) return;
            if (string.IsNullOrWhiteSpace(p.ShareName))
            {
                MyMessageBox.MyWarning("Enter the Windows printer name first.", "Test print");
                return;
            }
            // The user must confirm before anything is sent to the spooler.
            if (ExMessageBox.Show("Print a test page on '" + p.ShareName + "'?", "Test print",
                                  MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                using (var doc = new PrintDocument())
                {
                    doc.PrinterSettings.PrinterName = p.ShareName;
                    // IsValid is false when Windows has no printer with this name, so the user
                    // gets a clear warning here instead of an exception from Print.
                    if (!doc.PrinterSettings.IsValid)
                    {
                        MyMessageBox.MyWarning("Windows has no printer named '" + p.ShareName
                            + "' on this computer.", "Test print");
                        return;
                    }
                    doc.DocumentName = "CalmeVia test page";
                    // The handler does not set HasMorePages, so the document prints as exactly one
                    // page.
                    doc.PrintPage += (s, e) => DrawTestPage(e, p);
                    doc.Print();
                }
                StatusMessage = "Test page sent to " + p.ShareName;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Test print failed");
                MyMessageBox.MyErrorMessage("Could not print:\n" + ex.Message, "");
            }
        }

        /// <summary>
        /// Draws the test page: a bold title, five smaller lines, and a frame around them, so the
        /// user can check the width and margins on paper.
        /// </summary>
        private static void DrawTestPage(PrintPageEventArgs e, Printer p)
        {
            // The printer's page width and margins are used as drawing units directly.
            float width = Math.Max(50, p.PageWidth - p.LeftMargin - p.RightMargin);
            // Point sizes 12 and 9 stay fixed; only the font family comes from the printer, with
            // the same default used elsewhere.
            using (var big = new System.Drawing.Font(SetupRules.OrDefault(p.FontName, "Segoe UI"), 12, System.Drawing.FontStyle.Bold))
            using (var small = new System.Drawing.Font(SetupRules.OrDefault(p.FontName, "Segoe UI"), 9))
            {
                float y = p.TopMargin;
                string[] lines =
                {
                    p.Name,
                    "Printer: " + p.ShareName,
                    "Font: " + p.FontName + "  Width: " + p.PageWidth,
                    "Printed: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    "If this text fits between the margins,",
                    "the page width is correct."
                };
                e.Graphics.DrawString(lines[0], big, System.Drawing.Brushes.Black,
                    new System.Drawing.RectangleF(p.LeftMargin, y, width, 40));
                // Each line box is 40 units tall, but y moves 30 after the title and 18 after each
                // later line, so the boxes overlap and only the spacing sets the layout.
                y += 30;
                foreach (var line in lines.Skip(1))
                {
                    e.Graphics.DrawString(line, small, System.Drawing.Brushes.Black,
                        new System.Drawing.RectangleF(p.LeftMargin, y, width, 40));
                    y += 18;
                }
                // With defaults (width 280, margins 2): the text width is 276, y ends at 2 + 30 +
                // 5 × 18 = 122, and the frame is 275 wide and 124 tall.
                e.Graphics.DrawRectangle(System.Drawing.Pens.Black, p.LeftMargin, p.TopMargin,
                    width - 1, y - p.TopMargin + 4);
            }
        }
    }
}
