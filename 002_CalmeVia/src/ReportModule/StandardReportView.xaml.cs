/*
 * Renders one StandardReport into a ReportViewer for a range of business dates of the current
 * branch. The first read of BusinessDateList loads those dates newest first and picks default From
 * and To dates. RefreshCommand orders the two chosen dates and widens them to a full-day time
 * range. It loads ReportData for that range and passes the rows the report builds to ShowReport,
 * which binds them to the RVStandard.rdlc layout with its parameters. The print button opens the
 * viewer's print dialog only after a report has been given data.
 */
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeVia.ReportModule
{
    public partial class StandardReportView : UserControl, INotifyPropertyChanged
    {
        private readonly StandardReport report;

        public ICommand RefreshCommand { get; set; }

        /// <summary>
        /// These setters raise no PropertyChanged, so defaults set in GetDOBs show only through
        /// bindings that read them afterwards.
        /// </summary>
        public BusinessDate SelectedBusinessDateFrom { get; set; }
        public BusinessDate SelectedBusinessDateTo { get; set; }

        public string Heading { get; }

        DataContext db = new DataContext();
        private ObservableCollection<BusinessDate> _BusinessDateList;

        public StandardReportView(StandardReport report)
        {
            this.report = report;
            Heading = report.Name;
            InitializeComponent();
            this.DataContext = this;


            RefreshCommand = new ActionCommand(BtnRefresh_Click);
            RptViewer.ZoomMode = ZoomMode.FullPage;
        }

        // PropertyChanged event for data binding
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ObservableCollection<BusinessDate> BusinessDateList
        {
            // Loaded lazily on first read; that first read also runs GetDOBs, which sets both
            // selected dates as a side effect.
            get { return (_BusinessDateList == null) ? _BusinessDateList = GetDOBs() : _BusinessDateList; }
            set
            {
                _BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }

        private ObservableCollection<BusinessDate> GetDOBs()
        {
            try
            {
                var TheList = (from x in db.BusinessDatesList
                               where x.BranchId == Global.Settings.ThisBranch.Id
                               orderby x.DOB descending
                               select x).ToList();

                // The list is newest first, so this picks the newest date that is still open, else
                // the newest closed one. With no dates at all, both selections stay null and
                // Refresh does nothing.
                SelectedBusinessDateFrom = TheList.FirstOrDefault(x => x.IsClosed == false) ?? TheList.FirstOrDefault();
                SelectedBusinessDateTo = SelectedBusinessDateFrom;

                return new ObservableCollection<BusinessDate>(TheList);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
                // On a database error the date list is empty and the selections are left as they
                // were.
                return new ObservableCollection<BusinessDate>();
            }
        }

        private void BtnRefresh_Click(object obj)
        {
            try
            {
                // The viewer is cleared first, so an early return below leaves it empty rather
                // than showing the previous report.
                RptViewer.Reset();

                if (SelectedBusinessDateFrom == null || SelectedBusinessDateTo == null || SelectedBusinessDateFrom.DOB.Year <= 2000) return;

                // Normalize: PosDateFrom must never be after PosDateTo.
                BusinessDate posDateFrom = SelectedBusinessDateFrom.DOB <= SelectedBusinessDateTo.DOB ? SelectedBusinessDateFrom
                    : SelectedBusinessDateTo;
                // If From is 12-Mar and To is 10-Mar, posDateFrom becomes 10-Mar and posDateTo
                // becomes 12-Mar. The reference check gives the other date back as posDateTo.
                BusinessDate posDateTo = posDateFrom == SelectedBusinessDateFrom ? SelectedBusinessDateTo : SelectedBusinessDateFrom;

                DateTime startDate = posDateFrom.DOB.Date;
                // The end is the last tick of the To day. For a 10-Mar to 12-Mar range that is
                // 12-Mar 23:59:59.9999999, so the whole final day is included.
                DateTime endAt = posDateTo.DOB.Date.AddDays(1).AddTicks(-1);

                var data = ReportData.Load(db, startDate, endAt);

                // The To label also shows whether the later business date is closed or still open.
                ShowReport(RptViewer.LocalReport,
                    report,
                    report.Build(data),
                    "From: " + posDateFrom.DOB.ToString("dd-MMM-yyyy"),
                    "To: " + posDateTo.DOB.ToString("dd-MMM-yyyy") +
                    " (" + (posDateTo.IsClosed ? "Closed" : "Opened") + ")");

                RptViewer.RefreshReport();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
                ExMessageBox.Show(ex.Message);
            }
        }

        public static void ShowReport(LocalReport localReport,
            StandardReport report,
            List<ReportRow> rows,
            string dobFrom,
            string dobTo)
        {
            // The path is set before the parameters, and each parameter name here and the
            // "DataSetRows" source name must match the names used in the layout file.
            localReport.ReportPath = ReportFiles.PathOf("RVStandard.rdlc");
            localReport.DataSources.Clear();
            localReport.DataSources.Add(new ReportDataSource("DataSetRows", rows));
            localReport.SetParameters(new ReportParameter[]{
                new ReportParameter("pTitle",         report.Title),
                new ReportParameter("pCompanyName",   Global.Settings.ThisCompany == null ? "" : Global.Settings.ThisCompany.Name),
                new ReportParameter("pDOBFrom",       dobFrom),
                new ReportParameter("pDOBTo",         dobTo),
                new ReportParameter("pNameHeader",    report.NameHeader),
                new ReportParameter("pCountHeader",   report.CountHeader),
                new ReportParameter("pAmountHeader",  report.AmountHeader),
                new ReportParameter("pTotalLabel",    report.TotalLabel ?? ""),
                new ReportParameter("pCountTotals",   report.CountTotals ? "1" : "0"),
            });
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            // A data source is added only by ShowReport, so this opens printing only once a report
            // has been shown.
            if (RptViewer.LocalReport.DataSources != null && RptViewer.LocalReport.DataSources.Count > 0)
                RptViewer.PrintDialog();
        }
    }
}
