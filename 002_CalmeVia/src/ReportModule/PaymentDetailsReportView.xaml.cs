/*
 * Builds a per-ticket, per-payment-mode payment breakdown for a chosen business-date range and
 * shows it in an embedded report viewer. The control is its own binding context. Its date list
 * loads from the database on first read and preselects this branch's first open business date as
 * both ends of the range. The refresh command queries the branch's payments within the whole-day
 * range, narrows them by the current user's report level, groups them, and passes the rows and
 * header parameters to a local report. Printing works only once a refresh has attached data.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using Microsoft.Reporting.WinForms;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace CalmeVia.ReportModule
{
    /// <summary>
    /// PaymentDetailsReportView.xaml 的互動邏輯
    /// </summary>
    public partial class PaymentDetailsReportView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for BusinessDateList; null until the first read or an explicit set.
        /// </summary>
        private ObservableCollection<BusinessDate> _BusinessDateList;
        public ICommand RefreshCommand { set; get; }
        /// <summary>
        /// Start and end of the report range, chosen from BusinessDateList; GetDOBs gives both the
        /// same default, and neither raises change notification of its own.
        /// </summary>
        public BusinessDate SelectedBusinessDateFrom { set; get; }
        public BusinessDate SelectedBusinessDateTo { set; get; }


        /// <summary>
        /// One database context for the life of the control, shared by the date-list load and every
        /// refresh.
        /// </summary>
        private DataContext db = new DataContext();

        public PaymentDetailsReportView()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties, such as
            // RefreshCommand and BusinessDateList.
            this.DataContext = this;

            this.RefreshCommand = new ActionCommand(BtnRefresh_Click);

            this.RptViewer.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;



        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property; with no listener attached it does
        /// nothing.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }



        public ObservableCollection<BusinessDate> BusinessDateList
        {
            get
            {
                // Loads on the first read only, and that load also sets the default range, so
                // later reads keep whatever selection exists.
                return this._BusinessDateList ?? (this._BusinessDateList = GetDOBs());
            }
            set
            {
                this._BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }

        /// <summary>
        /// Reads every business date, of any branch, and returns them as the bindable list.
        /// </summary>
        ObservableCollection<BusinessDate> GetDOBs()
        {
            try
            {
                var list = db.BusinessDatesList.ToList();

                // The default is the first business date of this branch that is not closed, or
                // null when there is none, in which case a refresh renders nothing.
                this.SelectedBusinessDateFrom = list.FirstOrDefault(x => x.BranchId == Settings.ThisBranch.Id && x.IsClosed == false);

                this.SelectedBusinessDateTo = this.SelectedBusinessDateFrom;

                return new ObservableCollection<BusinessDate>(list);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");

                // On a database error the failure is logged and an empty list is returned, leaving
                // both selections null.
                return new ObservableCollection<BusinessDate>();
            }
        }

        /// <summary>
        /// Runs from RefreshCommand; the command argument is not used.
        /// </summary>
        private void BtnRefresh_Click(object obj)
        {

            try
            {
                // Clears the previous report and its data sources, so after repeated refreshes the
                // data source added below is the only one.
                this.RptViewer.Reset();

                if (this.SelectedBusinessDateFrom != null)
                {
                    // Only a From date whose year is after 2000 produces a report; otherwise the
                    // viewer stays reset and empty.
                    if (this.SelectedBusinessDateFrom.DOB.Year > 2000)
                    {
                        // The range covers whole days. For example, From 3 Mar and To 5 Mar gives
                        // 3 Mar 00:00:00 to 5 Mar 23:59:59.
                        DateTime FromDate = new DateTime(this.SelectedBusinessDateFrom.DOB.Year, this.SelectedBusinessDateFrom.DOB.Month, this.SelectedBusinessDateFrom.DOB.Day, 0, 0, 0);
                        DateTime ToDate = new DateTime(this.SelectedBusinessDateTo.DOB.Year, this.SelectedBusinessDateTo.DOB.Month, this.SelectedBusinessDateTo.DOB.Day, 23, 59, 59);

                        //*** UserRight ***//
                        enReportLevel reportLevel = Settings.ThisUser.UserRole.ReportLevel;

                        List<Payment> payments = null;
                        // The report level sets the scope: User sees only its own payments,
                        // Terminal only this terminal's, and any other level every payment of the
                        // branch. AsNoTracking keeps the loaded rows out of the shared context's
                        // change tracking.
                        if (reportLevel == enReportLevel.User)
                        {
                            payments = this.db.PaymentsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate && item.DOB <= ToDate && item.UserId == Settings.ThisUser.Id).AsNoTracking().ToList();
                        }
                        else if (reportLevel == enReportLevel.Terminal)
                        {
                            payments = this.db.PaymentsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate && item.DOB <= ToDate && item.TerminalId == Settings.ThisTerminal.Id).AsNoTracking().ToList();
                        }
                        else
                        {
                            payments = this.db.PaymentsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate && item.DOB <= ToDate).AsNoTracking().ToList();
                        }

                        // Groups by ticket and payment mode, sums the amounts and orders by ticket
                        // id; names come from each group's first payment. For example, one ticket
                        // paid 10 and 5 in cash and 20 by card gives two rows: cash 15 and card
                        // 20.
                        var chkList = payments.GroupBy(p => new { p.TicketId, p.PaymentModeId }).OrderBy(grp => grp.Key.TicketId).Select(grp => new { TicketNumber = grp.First().Ticket.TicketNumber, Name = grp.First().PaymentMode.Name, Amount = grp.Sum(x => x.Amount) }).ToList();

                        var list = new List<Payment>();
                        foreach (var item in chkList)
                        {
                            // Payment serves only as the report's row type here: TicketId receives
                            // the ticket number and ModeName the mode name.
                            list.Add(new Payment { TicketId = item.TicketNumber, ModeName = item.Name, Amount = item.Amount });
                        }

                        this.RptViewer.LocalReport.ReportPath = ReportFiles.PathOf("RVPaymentDetail.rdlc");
                        // The report binds these rows by the data set name DataSetPayment.
                        this.RptViewer.LocalReport.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource("DataSetPayment", list));

                        // The company name falls back to empty text when no company is loaded.
                        this.RptViewer.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("pCompanyName", Settings.ThisCompany == null ? "" : Settings.ThisCompany.Name));

                        this.RptViewer.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("pDOBFrom", "From: " + this.SelectedBusinessDateFrom.DOB.ToString("dd-MMM-yyyy")));
                        // The To label also shows whether that business date is closed, as in "To:
                        // " plus the day in dd-MMM-yyyy form plus "(Opened)".
                        this.RptViewer.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("pDOBTo", "To: " + this.SelectedBusinessDateTo.DOB.ToString("dd-MMM-yyyy") + " (" + (this.SelectedBusinessDateTo.IsClosed ? "Closed" : "Opened") + ")"));

                        this.RptViewer.RefreshReport();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the query or the rendering is shown to the user in a message box.
                ExMessageBox.Show(ex.Message);
            }
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the print dialog only when a data source is attached, which happens only when
            // a refresh reaches the report setup.
            if (this.RptViewer.LocalReport.DataSources != null && this.RptViewer.LocalReport.DataSources.Count > 0)
            {
                this.RptViewer.PrintDialog();
            }
        }
    }
}
