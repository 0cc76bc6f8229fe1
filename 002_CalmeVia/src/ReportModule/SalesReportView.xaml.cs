/*
 * Lists the tickets of a range of business dates in an embedded report viewer that can also print
 * them. The control binds to itself, and the first read of BusinessDateList loads every business
 * date once. That read preselects this branch's first open date as both From and To.
 * RefreshCommand runs BtnRefresh_Click, which picks tickets at the scope set by the user's role.
 * It passes them ungrouped, with three header parameters, to the RVSales report.
 */
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using System.Windows.Input;
using EvvaTra.MyEnums;
using CalmeVia.Global;

namespace CalmeVia.ReportModule
{
    /// <summary>
    /// Interaction logic for SalesReportView.xaml
    /// </summary>
    public partial class SalesReportView : UserControl, INotifyPropertyChanged
    {
        #region Common

        public ICommand RefreshCommand { get; set; }

        ObservableCollection<BusinessDate> _BusinessDateList;
        /// <summary>
        /// One context is kept for the control's lifetime and shared by the date list and every
        /// refresh.
        /// </summary>
        DataContext db = new DataContext();

        public BusinessDate SelectedBusinessDateFrom { get; set; }
        public BusinessDate SelectedBusinessDateTo { get; set; }
        #endregion
        public SalesReportView()
        {
            InitializeComponent();

            this.DataContext = this;
            RefreshCommand = new ActionCommand(BtnRefresh_Click);
            RptViewer.ZoomMode = ZoomMode.PageWidth;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<BusinessDate> BusinessDateList
        {
            get
            {
                // The list loads once on first read and is cached, including the empty list
                // returned after a failure.
                return _BusinessDateList ?? (_BusinessDateList = GetDOBs());
            }
            set
            {
                _BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }

        /// <summary>
        /// Returns all branches' business dates; From and To default to this branch's first open
        /// date, or null when none is open.
        /// </summary>
        ObservableCollection<BusinessDate> GetDOBs()
        {

            try
            {
                var list = db.BusinessDatesList.ToList();
                SelectedBusinessDateFrom = list.FirstOrDefault(x => x.BranchId == Settings.ThisBranch.Id && x.IsClosed == false);
                SelectedBusinessDateTo = SelectedBusinessDateFrom;
                return new ObservableCollection<BusinessDate>(list);
            }
            catch (Exception ex)
            {

                // Logs the error and returns an empty list, leaving From and To as they were.
                Logger.Error(ex, "");
                return new ObservableCollection<BusinessDate>();
            }
        }

        private void BtnRefresh_Click(object obj)
        {
            try
            {
                // Resets first so each refresh adds exactly one data source, and so a skipped or
                // failed refresh leaves the viewer empty.
                RptViewer.Reset();
                if (SelectedBusinessDateFrom != null)
                {
                    // A From year of 2000 or earlier produces no report.
                    if (SelectedBusinessDateFrom.DOB.Year > 2000)
                    {

                        // Window from 00:00:00 on the From day to 23:59:59 on the To day,
                        // inclusive.
                        DateTime FromDate = new DateTime(SelectedBusinessDateFrom.DOB.Year, SelectedBusinessDateFrom.DOB.Month, SelectedBusinessDateFrom.DOB.Day, 0, 0, 0);
                        DateTime ToDate = new DateTime(SelectedBusinessDateTo.DOB.Year, SelectedBusinessDateTo.DOB.Month, SelectedBusinessDateTo.DOB.Day, 23, 59, 59);


                        // User level keeps tickets last modified by the current user name, and
                        // Terminal keeps tickets from this terminal. Any other level takes the
                        // whole branch. No state filter applies at any level.
                        var ReportLevel = Settings.ThisUser.UserRole.ReportLevel;

                        List<EvvaTra.Domain.Models.Ticket.Ticket> ticketsList = null;

                        if (ReportLevel == enReportLevel.User)
                        {
                            // Matching is on the last modifier, so a ticket another user edits
                            // later drops out of this user's report.
                            ticketsList = db.TicketsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate
                                                                     && item.DOB <= ToDate && item.LastModifiedUserName == Settings.CurrentUserName).AsNoTracking().ToList();
                        }
                        else if (ReportLevel == enReportLevel.Terminal)
                        {
                            ticketsList = db.TicketsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate
                                                                     && item.DOB <= ToDate && item.TerminalId == Settings.ThisTerminal.Id).AsNoTracking().ToList();
                        }
                        else
                        {

                            ticketsList = db.TicketsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate
                                                                     && item.DOB <= ToDate).AsNoTracking().ToList();
                        }


                        // Tickets reach the report as queried, with no grouping or totals computed
                        // here; the dataset name must match the one in the report file.
                        ReportDataSource reportDataSource = new ReportDataSource("DataSetTicket", ticketsList);

                        RptViewer.LocalReport.ReportPath = ReportFiles.PathOf("RVSales.rdlc");

                        RptViewer.LocalReport.DataSources.Add(reportDataSource);


                        RptViewer.LocalReport.SetParameters(new ReportParameter("pCompanyName", Settings.ThisCompany == null ? "" : Settings.ThisCompany.Name));
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBFrom", "From: " + SelectedBusinessDateFrom.DOB.ToString("dd-MMM-yyyy")));
                        // The To label shows "Closed" or "Opened" according to the selected To
                        // business date.
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBTo", "To: " + SelectedBusinessDateTo.DOB.ToString("dd-MMM-yyyy") + $" ({(SelectedBusinessDateTo.IsClosed ? "Closed":"Opened")})"));


                        RptViewer.RefreshReport();
                    }
                }

            }
            catch (Exception ex)
            {

                Logger.Error(ex, "");
            }
        }

        private void FlexButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Print runs only after a refresh has added a data source to the report.
            if (RptViewer.LocalReport.DataSources != null && RptViewer.LocalReport.DataSources.Count > 0)
            {

                RptViewer.PrintDialog();
            }
        }
    }


    /// <summary>
    /// A plain row type whose defaults are section order 0, empty section and name, InTotal true,
    /// no Count and an Amount of zero.
    /// </summary>
    public class ReportRow
    {
        public int SectionOrder { get; set; } = 0;
        public string Section { get; set; } = "";
        public string Name { get; set; } = "";
        public bool InTotal { get; set; } = true;
        public decimal? Count { get; set; } = null;
        public decimal Amount { get; set; } = 0;

    }
}
