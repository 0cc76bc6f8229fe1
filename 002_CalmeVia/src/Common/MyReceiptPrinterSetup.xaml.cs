/*
 * A dialog that sets which printer record and print template the current terminal uses for
 * receipts, and which installed Windows printer that printer record maps to through its ShareName.
 * Printers and templates load asynchronously on open, and then the terminal's stored ids are
 * selected. Choosing a printer id pulls its saved ShareName into SelectedSystemPrinter, whose
 * setter rejects names not installed on this machine. Saving writes the terminal row and the
 * printer's ShareName in one transaction, then refreshes the terminal, printer and template copies
 * held in Global.Settings.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalmeVia.Common
{
    /// <summary>
    /// Interaction logic for MyReceiptPrinterSetup.xaml
    /// </summary>
    public partial class MyReceiptPrinterSetup : Window, INotifyPropertyChanged
    {

        #region Events
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Dependency Properties

        private int _SelectedPrinterId;
        public int SelectedPrinterId
        {
            get => _SelectedPrinterId;
            set
            {
                _SelectedPrinterId = value;
                OnPropertyChanged("SelectedPrinterId");
                // Any change of printer id, from the UI or from Initialize, resets the system
                // printer to that printer's saved ShareName. It becomes empty when the id is 0 or
                // the list is not loaded yet.
                SetConfiguredPrinterDriver();
            }
        }

        private ObservableCollection<EvvaTra.Domain.Models.Settings.Printer> _printers;
        public ObservableCollection<EvvaTra.Domain.Models.Settings.Printer> printers
        {
            get => _printers;
            set
            {
                _printers = value;
                OnPropertyChanged("printers");
            }
        }

        private int _SelectedTemplateId;
        public int SelectedTemplateId
        {
            get => _SelectedTemplateId;
            set
            {
                _SelectedTemplateId = value;
                OnPropertyChanged("SelectedTemplateId");
            }
        }

        private ObservableCollection<EvvaTra.Domain.Models.Settings.PrintTemplate> _templates;
        public ObservableCollection<EvvaTra.Domain.Models.Settings.PrintTemplate> templates
        {
            get => _templates;
            set
            {
                _templates = value;
                OnPropertyChanged("templates");
            }
        }

        private int _SelectedJobId;
        public int SelectedJobId
        {
            get => _SelectedJobId;
            set
            {
                _SelectedJobId = value;
                OnPropertyChanged("SelectedJobId");
            }
        }

        private ObservableCollection<EvvaTra.Domain.Models.Settings.PrintJob> _assignedJobs;
        public ObservableCollection<EvvaTra.Domain.Models.Settings.PrintJob> assignedJobs
        {
            get => _assignedJobs;
            set
            {
                _assignedJobs = value;
                OnPropertyChanged("assignedJobs");
            }
        }

        private string _selectedSystemPrinter;
        public string SelectedSystemPrinter
        {
            get => _selectedSystemPrinter;
            set
            {
                // Contains would also be false for null, but null and empty skip the check below
                // and are stored as an empty string, so the field is never null after a set.
                bool printerNotAvailable = PrinterSettings.InstalledPrinters.Cast<string>().ToList().Contains(value) == false;

                if (!string.IsNullOrEmpty(value) && printerNotAvailable)
                {
                    // A name that is not among the installed printers is never kept: bindings are
                    // notified first with null and then again with an empty string.
                    _selectedSystemPrinter = null;
                    OnPropertyChanged("SelectedSystemPrinter");
                    _selectedSystemPrinter = string.Empty;
                }
                else
                {
                    _selectedSystemPrinter = value == null ? string.Empty : value;
                }
                OnPropertyChanged("SelectedSystemPrinter");
            }
        }
        #endregion
        /// <summary>
        /// One context serves the window's whole lifetime; Initialize reads through it and
        /// BtnSave_Click writes through it.
        /// </summary>
        EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();

        public MyReceiptPrinterSetup()
        {
            InitializeComponent();
            DataContext = this;
            // Initialize is async void, so the constructor returns before the lists are filled;
            // its own catch reports load errors.
            Initialize();
        }

        #region Main Menu

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both updates share one transaction. If either throws, the using block disposes
                // it uncommitted, which rolls it back, and the catch shows the error while the
                // window stays open.
                using (var transaction = db.Database.BeginTransaction())
                {
                    // With no current terminal nothing is written, yet the window still closes.
                    if (Global.Settings.ThisTerminal != null)
                    {
                        string sql1 = @"UPDATE TblTerminals 
                             SET ReceiptPrinterTemplateId = @ReceiptPrinterTemplateId, 
                                 ReceiptPrinterId = @ReceiptPrinterId 
                             WHERE Id = @Id";

                        // Ids of 0, meaning nothing selected, are written as they are.
                        db.Database.ExecuteSqlCommand(sql1,
                            new SqlParameter("@ReceiptPrinterTemplateId", SelectedTemplateId),
                            new SqlParameter("@ReceiptPrinterId", SelectedPrinterId),
                            new SqlParameter("@Id", Global.Settings.ThisTerminal.Id));

                        // Step 2: Update the share name for the printer
                        if (SelectedPrinterId > 0)
                        {
                            // Runs only when a printer is chosen; the installed printer name
                            // picked in the dialog, or empty, becomes that printer's ShareName.
                            string sql2 = @"UPDATE TblPrinters SET ShareName = @ShareName WHERE Id = @Id";

                            db.Database.ExecuteSqlCommand(sql2,
                                new SqlParameter("@ShareName", SelectedSystemPrinter ?? string.Empty),
                                new SqlParameter("@Id", SelectedPrinterId));
                        }
                        // Committed before the reloads below, which replace the Global.Settings
                        // copies with fresh untracked rows.
                        transaction.Commit();
                        // Step 3: Update in-memory settings
                        Global.Settings.ThisTerminal = db.TerminalsList.AsNoTracking()
                            .FirstOrDefault(x => x.Id == Global.Settings.ThisTerminal.Id);

                        // Printer and template copies are refreshed only for ids above 0; with 0
                        // the previous global values stay as they were.
                        if (SelectedPrinterId > 0)
                        {
                            Global.Settings.ThisTerminal_ReceiptPrinter = db.PrintersList.AsNoTracking()
                                .FirstOrDefault(x => x.Id == SelectedPrinterId);
                        }

                        if (SelectedTemplateId > 0)
                        {
                            Global.Settings.ThisTerminal_PrintTemplate = db.PrintTemplatesList.AsNoTracking()
                                .FirstOrDefault(x => x.Id == SelectedTemplateId);
                        }
                    }
                }
                Close();
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage($"Update failed: {ex.Message}", "");
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
        /// <summary>
        /// Printers must be loaded before SelectedPrinterId is set, because its setter looks the
        /// printer up in that list; otherwise the system printer would simply be cleared.
        /// </summary>
        private async void Initialize()
        {
            try
            {
                var printerslist = await db.PrintersList.AsNoTracking().ToListAsync();
                printers = new ObservableCollection<EvvaTra.Domain.Models.Settings.Printer>(printerslist);
                var templatelist = await db.PrintTemplatesList.AsNoTracking().ToListAsync();
                templates = new ObservableCollection<EvvaTra.Domain.Models.Settings.PrintTemplate>(templatelist);

                if (Global.Settings.ThisTerminal != null)
                {
                    // Null stored ids become 0, which selects nothing and clears the system
                    // printer.
                    SelectedPrinterId = Global.Settings.ThisTerminal.ReceiptPrinterId ?? 0;
                    SelectedTemplateId = Global.Settings.ThisTerminal.ReceiptPrinterTemplateId ?? 0;
                    SetConfiguredPrinterDriver();
                    // A missing terminal row or a null PrintJobs leaves assignedJobs as an empty
                    // collection.
                    var jobs = db.TerminalsList.FirstOrDefault(x => x.Id == Global.Settings.ThisTerminal.Id)?.PrintJobs;
                    assignedJobs = new ObservableCollection<EvvaTra.Domain.Models.Settings.PrintJob>(jobs ?? Enumerable.Empty<EvvaTra.Domain.Models.Settings.PrintJob>());
                }
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage($"Loading failed: {ex.Message}", "");
            }
        }

        /// <summary>
        /// With printers loaded and id 7 selected, the ShareName of printer 7 is applied. If there
        /// is no printer 7 in the list, the current system printer is left unchanged, and a 0 id or
        /// an unloaded list clears it.
        /// </summary>
        private void SetConfiguredPrinterDriver()
        {
            if (printers != null && SelectedPrinterId > 0)
            {
                var selectedPrinter = printers.FirstOrDefault(x => x.Id == SelectedPrinterId);
                if (selectedPrinter != null)
                {
                    SelectedSystemPrinter = selectedPrinter.ShareName;
                }
            }
            else
            {
                SelectedSystemPrinter = string.Empty;
            }
        }
        /// <summary>
        /// Pressing the left button on the title area and dragging moves the whole window.
        /// </summary>
        private void MainTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var win = GetWindow(this);
                win?.DragMove();
            }
        }
    }
}
