/*
 * A WPF user control that builds a daily sales report for the current branch over a chosen span of
 * business dates and shows it in a ReportViewer. The date list is loaded from the database the
 * first time BusinessDateList is read, and that load also picks the first open date as both ends
 * of the range. The refresh command queries tickets, orders and payments, narrows them by the
 * signed-in user's role report level, and groups payments by mode. It then passes eight named data
 * sets and four parameters to the local report. The print button opens the viewer's print dialog
 * only after a refresh has added data sources.
 */
using CalmeVia.Common;
using CalmeVia.Global;

using Microsoft.Reporting.WinForms;

using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeVia.ReportModule
{
    /// <summary>
    /// Interaction logic for DailyReportView.xaml
    /// </summary>
    public partial class DailyReportView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// One context is kept for the control's lifetime and is used by both GetDOBs and every
        /// refresh. The report queries use AsNoTracking, so repeated refreshes do not add the
        /// fetched rows to its change tracker.
        /// </summary>
        private DataContext db = new DataContext();

        public ICommand RefreshCommand { get; set; }

        private ObservableCollection<BusinessDate> _BusinessDateList;

        public ObservableCollection<BusinessDate> BusinessDateList
        {
            get
            {
                // The first read queries the database and sets both selected dates. Later reads
                // return the cached collection until the setter replaces it.
                if (_BusinessDateList == null)
                {
                    _BusinessDateList = GetDOBs();
                }

                return _BusinessDateList;
            }
            set
            {
                _BusinessDateList = value;
                // Only assignment raises a notification. The lazy load in the getter raises none,
                // and neither do the two selected-date properties.
                OnPropertyChanged(nameof(BusinessDateList));
            }
        }

        /// <summary>
        /// These are plain auto-properties that raise no PropertyChanged, so setting them in code
        /// does not by itself update bound controls.
        /// </summary>
        public BusinessDate SelectedBusinessDateFrom { get; set; }
        public BusinessDate SelectedBusinessDateTo { get; set; }

        public DailyReportView()
        {
            InitializeComponent();
            // This sets the control's own DataContext property, not the db field, so these
            // properties and RefreshCommand become the binding source.
            DataContext = this;
            RefreshCommand = new ActionCommand(BtnRefresh_Click);
            // PageWidth scales rendered pages to fit the viewer's width.
            RptViewer.ZoomMode = ZoomMode.PageWidth;
        }

        private ObservableCollection<BusinessDate> GetDOBs()
        {
            try
            {
                // Only dates for this branch are fetched, and no ordering is applied, so the open
                // date chosen below depends on the order the database returns rows in.
                var DateList = db.BusinessDatesList.Where(x => x.BranchId == Settings.ThisBranch.Id).ToList();
                // If no dates exist, or every date is closed, both selections become null and
                // later refreshes do nothing.
                SelectedBusinessDateFrom = DateList.FirstOrDefault(x => x.IsClosed == false);
                SelectedBusinessDateTo = SelectedBusinessDateFrom;
                return new ObservableCollection<BusinessDate>(DateList);
            }
            catch (Exception ex)
            {
                // If the query fails, the error is logged and an empty list is returned, and the
                // selections keep their previous values.
                Logger.Error(ex, "");
                return new ObservableCollection<BusinessDate>();
            }
        }

        private void BtnRefresh_Click(object obj)
        {
            try
            {
                RptViewer.Reset();
                // With no From selection the refresh stops after Reset and leaves the viewer
                // empty.
                if (SelectedBusinessDateFrom != null)
                {
                    // Dates in the year 2000 or earlier are skipped, which includes a default
                    // DateTime with year 1.
                    if (SelectedBusinessDateFrom.DOB.Year > 2000)
                    {
                        // The range starts at midnight, so a record stamped exactly
                        // 00:00:00 on the From day falls inside it. The end is 23:59:59 on the To
                        // day, so 20-Mar to 21-Mar covers 20-Mar 00:00:00 through 21-Mar 23:59:59.
                        // If To is earlier than From, the range is empty and the report shows no
                        // rows.
                        DateTime FromDate = new DateTime(SelectedBusinessDateFrom.DOB.Year, SelectedBusinessDateFrom.DOB.Month, SelectedBusinessDateFrom.DOB.Day, 00, 00, 00);
                        DateTime ToDate = new DateTime(SelectedBusinessDateTo.DOB.Year, SelectedBusinessDateTo.DOB.Month, SelectedBusinessDateTo.DOB.Day, 23, 59, 59);

                        // The role level chooses the filter. At User level, tickets are matched by
                        // last-modifying user name, orders by creating user name and payments by
                        // user id. At Terminal level, all three are matched by this terminal's id.
                        // Any other level sees the whole branch.
                        enReportLevel thisRoleReportLevel = Settings.ThisUser.UserRole.ReportLevel;

                        //Ticket List
                        List<Ticket> TicketList = null;

                        //Order List
                        List<Order> OrderList = null;

                        //Payment List
                        List<Payment> PaymentList = null;

                        if (thisRoleReportLevel == enReportLevel.User)
                        {
                            TicketList = db.TicketsList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.DOB >= FromDate && x.DOB <= ToDate && x.LastModifiedUserName == Settings.CurrentUserName).AsNoTracking().ToList();
                            OrderList = db.OrdersList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.DOB >= FromDate && x.DOB <= ToDate && x.CreatingUserName == Settings.CurrentUserName).AsNoTracking().ToList();
                            // Include loads each payment's PaymentMode with it, so the grouping
                            // below can read the mode's Name and type.
                            PaymentList = db.PaymentsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate && item.DOB <= ToDate && item.UserId == Settings.ThisUser.Id).AsNoTracking().Include(x => x.PaymentMode).ToList();
                        }
                        else if (thisRoleReportLevel == enReportLevel.Terminal)
                        {
                            TicketList = db.TicketsList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.DOB >= FromDate && x.DOB <= ToDate && x.TerminalId == Settings.ThisTerminal.Id).AsNoTracking().ToList();
                            OrderList = db.OrdersList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.DOB >= FromDate && x.DOB <= ToDate && x.TerminalId == Settings.ThisTerminal.Id).AsNoTracking().ToList();
                            PaymentList = db.PaymentsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate && item.DOB <= ToDate && item.TerminalId == Settings.ThisTerminal.Id).AsNoTracking().Include(x => x.PaymentMode).ToList();
                        }
                        else
                        {
                            TicketList = db.TicketsList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.DOB >= FromDate && x.DOB <= ToDate).AsNoTracking().ToList();
                            OrderList = db.OrdersList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.DOB >= FromDate && x.DOB <= ToDate).AsNoTracking().ToList();
                            PaymentList = db.PaymentsList.Where(item => item.BranchId == Settings.ThisBranch.Id && item.DOB >= FromDate && item.DOB <= ToDate).AsNoTracking().Include(x => x.PaymentMode).ToList();
                        }

                        // Grouping by PaymentModeId gives one new Payment per mode, with the
                        // summed Amount and the name and mode taken from the group's first item.
                        // For example, three cash payments of 10, 15 and 5 become one cash row of
                        // 30.
                        var GroupPayment = PaymentList.GroupBy(x => x.PaymentModeId).Select(group => new Payment
                        {
                            ModeName = group.First().PaymentMode.Name,
                            PaymentMode = group.First().PaymentMode,
                            Amount = group.Sum(x => x.Amount)
                        }).ToList();

                        //Card and Debit Payments
                        var CardPayments = GroupPayment.Where(x => x.PaymentMode.paymentModeType == enPaymentModeType.CreditCard || x.PaymentMode.paymentModeType == enPaymentModeType.DebitCard);

                        //Cash Payment
                        var CashPayments = GroupPayment.Where(x => x.PaymentMode.paymentModeType == enPaymentModeType.Cash);

                        //Other Payments
                        var OtherPayments = GroupPayment.Where(x => x.PaymentMode.paymentModeType == enPaymentModeType.Others);

                        // The card, cash and other filters above are deferred LINQ over the
                        // grouped list. A mode whose type is none of those appears only in
                        // DataSetPayment. Each data source name here is the data set name the
                        // report file refers to.
                        ReportDataSource reportDataSourcePayment = new ReportDataSource("DataSetPayment", GroupPayment);
                        ReportDataSource reportDataSourceTicket = new ReportDataSource("DataSetTicket", TicketList);
                        ReportDataSource reportDataSourceOrder = new ReportDataSource("DataSetOrder", OrderList);
                        // Void and normal orders are split from the same list, so an order in any
                        // other sub-state appears only in DataSetOrder.
                        ReportDataSource reportDataSourceVoidOrder = new ReportDataSource("DataSetVoidOrder", OrderList.Where(x => x.OrderSubStates == enOrderSubState.Void));
                        ReportDataSource reportDataSourceNormalOrder = new ReportDataSource("DataSetNormalOrder", OrderList.Where(x => x.OrderSubStates == enOrderSubState.Normal));
                        ReportDataSource reportDataSourceCardPayment = new ReportDataSource("DataSetCardPayment", CardPayments);
                        ReportDataSource reportDataSourceCashPayment = new ReportDataSource("DataSetCashPayment", CashPayments);
                        ReportDataSource reportDataSourceOtherPayment = new ReportDataSource("DataSetOtherPayment", OtherPayments);

                        // The report definition is set before the parameters, because LocalReport
                        // checks parameter names against the loaded definition.
                        RptViewer.LocalReport.ReportPath = CalmeVia.Common.ReportFiles.PathOf("RVDailyReport.rdlc");

                        // Clearing first stops data sources from an earlier refresh from piling up
                        // alongside the new ones.
                        RptViewer.LocalReport.DataSources.Clear();
                        RptViewer.LocalReport.DataSources.Add(reportDataSourcePayment);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceCashPayment);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceCardPayment);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceOtherPayment);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceTicket);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceOrder);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceVoidOrder);
                        RptViewer.LocalReport.DataSources.Add(reportDataSourceNormalOrder);

                        int GuestCount = 0;
                        // GuestCount is the sum of per-ticket guest counts. For example, tickets
                        // with 2, 4 and 3 guests give 9.
                        if (TicketList != null)
                            GuestCount = TicketList.Sum(x => x.GuestCount);

                        // When no company is set, an empty name is passed instead of reading Name
                        // from null.
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pCompanyName", Settings.ThisCompany == null ? "" : Settings.ThisCompany.Name));

                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBFrom", "From: " + SelectedBusinessDateFrom.DOB.ToString("dd-MMM-yyyy")));
                        // Both captions use day, abbreviated month and four-digit year. Only the
                        // To caption adds Closed or Opened, taken from that date's IsClosed flag.
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBTo", "To: " + SelectedBusinessDateTo.DOB.ToString("dd-MMM-yyyy") + " (" + (SelectedBusinessDateTo.IsClosed ? "Closed" : "Opened") + ")"));
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pGuestCount", GuestCount.ToString()));

                        // The report is rendered with the data sources and parameters set above.
                        RptViewer.RefreshReport();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while querying or setting up the report is shown as a message box
                // with the exception text, and the viewer is left in its reset state.
                ExMessageBox.Show(ex.Message);
            }
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            // Printing is offered only once a refresh has added data sources; before that the
            // click does nothing.
            if (RptViewer.LocalReport.DataSources != null && RptViewer.LocalReport.DataSources.Count > 0)
            {
                RptViewer.PrintDialog();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke skips raising the event when no handlers are attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
