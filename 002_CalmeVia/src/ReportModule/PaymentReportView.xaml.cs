/*
 * Builds a payment total per payment mode for a chosen business-date range and renders it in an
 * embedded report viewer. The control binds to itself. Reading its date list first loads every
 * business date and defaults both ends of the range to this branch's first open date. The refresh
 * command narrows the branch's payments by whole days and by the user's report level, totals them
 * by mode and hands the rows and header parameters to a local report. Printing is allowed only
 * after data has been attached.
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
    /// PaymentReportView.xaml 的互動邏輯
    /// </summary>
    public partial class PaymentReportView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until BusinessDateList is first read or assigned.
        /// </summary>
        private ObservableCollection<BusinessDate> _BusinessDateList;
        public ICommand RefreshCommand { set; get; }
        /// <summary>
        /// Range ends picked from BusinessDateList; they share one default from GetDOBs and do not
        /// notify bindings when changed.
        /// </summary>
        public BusinessDate SelectedBusinessDateFrom { set; get; }
        public BusinessDate SelectedBusinessDateTo { set; get; }
        

        /// <summary>
        /// A single context for the control's lifetime, used by both the date load and each
        /// refresh.
        /// </summary>
        private DataContext db = new DataContext();

        public PaymentReportView()
        {
            InitializeComponent();
            // XAML bindings resolve against this control's own properties.
            this.DataContext = this;

            this.RefreshCommand = new ActionCommand(BtnRefresh_Click);

            this.RptViewer.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;



        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies listeners, if any, that the named property changed.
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
                // Loads lazily, once; loading also sets the default range, so later reads leave
                // the selection alone.
                return this._BusinessDateList ?? (this._BusinessDateList = GetDOBs());
            }
            set
            {
                this._BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }

        /// <summary>
        /// Returns all business dates from every branch as the bindable list.
        /// </summary>
        ObservableCollection<BusinessDate> GetDOBs()
        {
            try
            {
                var list = db.BusinessDatesList.ToList();

                // Picks this branch's first business date that is still open; with none, both
                // selections stay null and a refresh draws nothing.
                this.SelectedBusinessDateFrom = list.FirstOrDefault(x => x.BranchId == Settings.ThisBranch.Id && x.IsClosed == false);

                this.SelectedBusinessDateTo = this.SelectedBusinessDateFrom;

                return new ObservableCollection<BusinessDate>(list);
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "");

                // A failed load is logged and yields an empty list with no selection.
                return new ObservableCollection<BusinessDate>();
            }
        }

        /// <summary>
        /// Invoked by RefreshCommand; its parameter is ignored.
        /// </summary>
        private void BtnRefresh_Click(object obj)
        {

            try
            {
                // Resetting drops the previous report and data sources, so repeated refreshes do
                // not pile up extra data sources.
                this.RptViewer.Reset();

                if (this.SelectedBusinessDateFrom != null)
                {
                    // Reports are drawn only for a From date with a year after 2000; otherwise the
                    // viewer is left empty.
                    if (this.SelectedBusinessDateFrom.DOB.Year > 2000)
                    {
                        // The range covers whole days. For example, From 3 Mar and To 5 Mar gives
                        // 3 Mar 00:00:00 to 5 Mar 23:59:59.
                        DateTime FromDate = new DateTime(this.SelectedBusinessDateFrom.DOB.Year, this.SelectedBusinessDateFrom.DOB.Month, this.SelectedBusinessDateFrom.DOB.Day, 0, 0, 0);
                        DateTime ToDate = new DateTime(this.SelectedBusinessDateTo.DOB.Year, this.SelectedBusinessDateTo.DOB.Month, this.SelectedBusinessDateTo.DOB.Day, 23, 59, 59);

                        //*** UserRight ***//
                        enReportLevel reportLevel = Settings.ThisUser.UserRole.ReportLevel;

                        List<Payment> payments = null;
                        // User-level roles see their own payments, Terminal-level roles this
                        // terminal's, and any other level the whole branch. The rows are loaded
                        // without change tracking.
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



                        // One row per payment mode, keeping the mode's name and object and the
                        // summed amount. For example, cash payments of 10 and 5 on different
                        // tickets plus a card payment of 20 give cash 15 and card 20. Rows follow
                        // the order in which each mode first appears.
                        var list = payments.GroupBy(x => x.PaymentModeId).Select(group => new Payment { ModeName = group.First().PaymentMode.Name, PaymentMode = group.First().PaymentMode, Amount = group.Sum(x => x.Amount) }).ToList();


                        this.RptViewer.LocalReport.ReportPath = ReportFiles.PathOf("RVPayment.rdlc");
                        // The report reads these rows through the data set name DataSetPayment.
                        this.RptViewer.LocalReport.DataSources.Add(new Microsoft.Reporting.WinForms.ReportDataSource("DataSetPayment", list));

                        // The header shows an empty company name when none is loaded.
                        this.RptViewer.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("pCompanyName", Settings.ThisCompany == null ? "" : Settings.ThisCompany.Name));

                        this.RptViewer.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("pDOBFrom", "From: " + this.SelectedBusinessDateFrom.DOB.ToString("dd-MMM-yyyy")));
                        // The To label ends with "(Closed)" or "(Opened)" according to that
                        // business date's state.
                        this.RptViewer.LocalReport.SetParameters(new Microsoft.Reporting.WinForms.ReportParameter("pDOBTo", "To: " + this.SelectedBusinessDateTo.DOB.ToString("dd-MMM-yyyy") + " (" + (this.SelectedBusinessDateTo.IsClosed ? "Closed" : "Opened") + ")"));

                        this.RptViewer.RefreshReport();
                    }
                }
            }
            catch(Exception ex)
            {
                // Failures are only logged; no message reaches the user, and the viewer keeps
                // whatever state it had reached.
                Logger.Error(ex, "");
            }
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing is offered only when a refresh has reached the report setup and attached
            // data.
            if (this.RptViewer.LocalReport.DataSources != null && this.RptViewer.LocalReport.DataSources.Count > 0)
            {
                this.RptViewer.PrintDialog();
            }
        }
    }
}
