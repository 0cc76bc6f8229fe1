/*
 * Builds a per-item sales summary for a range of business dates and shows it in an embedded report
 * viewer that can also print it. The control is its own binding context, and the first read of
 * BusinessDateList loads the dates once. That read also preselects this branch's first open date
 * as both From and To. RefreshCommand runs BtnRefresh_Click, which reads Normal orders at the
 * scope set by the user's role and folds them into one row per item and portion. It then hands
 * those rows and three header parameters to the RVSalesItem report.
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
    /// Interaction logic for SalesItemReportView.xaml
    /// </summary>
    public partial class SalesItemReportView : UserControl, INotifyPropertyChanged
    {
        #region Common

        /// <summary>
        /// Set in the constructor to call BtnRefresh_Click; the command parameter reaches it but is
        /// not read.
        /// </summary>
        public ICommand RefreshCommand { get; set; }

        ObservableCollection<BusinessDate> _BusinessDateList;
        /// <summary>
        /// One context serves the control's whole lifetime; the date list and every refresh query
        /// go through it, with orders read untracked.
        /// </summary>
        DataContext db = new DataContext();

        /// <summary>
        /// Neither property raises PropertyChanged; GetDOBs sets both to the same date, or to null
        /// when this branch has no open date.
        /// </summary>
        public BusinessDate SelectedBusinessDateFrom { get; set; }
        public BusinessDate SelectedBusinessDateTo { get; set; }
        #endregion
        public SalesItemReportView()
        {
            InitializeComponent();

            // The control binds to its own properties, so the lazy BusinessDateList getter runs
            // the first time anything reads it.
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
                // The result is loaded once and cached; an empty list from a failed load is cached
                // too and is not retried unless the setter replaces it.
                return _BusinessDateList ?? (_BusinessDateList = GetDOBs());
            }
            set
            {
                _BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }

        /// <summary>
        /// Returns the business dates of every branch, but the default selection is chosen only
        /// among this branch's open dates, and the first one in query order wins.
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

                // On failure From and To keep their previous values, which are null if they were
                // never set.
                Logger.Error(ex, "");
                return new ObservableCollection<BusinessDate>();
            }
        }

        /// <summary>
        /// Starts as "Name" and raises PropertyChanged only when the new value differs.
        /// </summary>
        public string OrderBY { get { return _OrderBY; } set { if (_OrderBY != value) { _OrderBY = value; OnPropertyChanged("OrderBY"); } } }
        string _OrderBY = "Name";

        private void BtnRefresh_Click(object obj)
        {
            try
            {
                // Clears the previous report so the DataSources.Add below starts fresh instead of
                // stacking onto the last refresh; an early exit leaves the viewer blank.
                RptViewer.Reset();
                if (SelectedBusinessDateFrom != null)
                {
                    // A From date in the year 2000 or earlier skips the whole report, leaving the
                    // viewer reset.
                    if (SelectedBusinessDateFrom.DOB.Year > 2000)
                    {

                        // The window runs from 00:00:00 on the From day to 23:59:59 on the To day.
                        // For example, 05-Mar to 07-Mar covers 05-Mar 00:00:00 through 07-Mar
                        // 23:59:59. To is not checked against From or for null.
                        DateTime FromDate = new DateTime(SelectedBusinessDateFrom.DOB.Year, SelectedBusinessDateFrom.DOB.Month, SelectedBusinessDateFrom.DOB.Day, 0, 0, 0);
                        DateTime ToDate = new DateTime(SelectedBusinessDateTo.DOB.Year, SelectedBusinessDateTo.DOB.Month, SelectedBusinessDateTo.DOB.Day, 23, 59, 59);


                        // The role's report level decides the scope. User means orders this user
                        // created. Terminal means orders from this terminal. Anything else means
                        // the whole branch. Every level is limited to this branch and to Normal
                        // orders.
                        enReportLevel ReportLevel = Settings.ThisUser.UserRole.ReportLevel;

                        List<EvvaTra.Domain.Models.Ticket.Order> ordersList = null;

                        if (ReportLevel == enReportLevel.User)
                        {
                            // Both DOB bounds are inclusive, so an order stamped exactly 23:59:59
                            // on the To day is kept.
                            ordersList = db.OrdersList.Where(o => o.BranchId == Settings.ThisBranch.Id
                                    && o.DOB >= FromDate && o.DOB <= ToDate
                                    && o.CreatingUserName == Settings.CurrentUserName && o.OrderSubStates == enOrderSubState.Normal).AsNoTracking().ToList();
                        }
                        else if (ReportLevel == enReportLevel.Terminal)
                        {
                            ordersList = db.OrdersList.Where(o => o.BranchId == Settings.ThisBranch.Id
                                    && o.DOB >= FromDate && o.DOB <= ToDate
                                    && o.TerminalId == Settings.ThisTerminal.Id
                                     && o.OrderSubStates == enOrderSubState.Normal).AsNoTracking().ToList();
                        }
                        else
                        {

                            ordersList = db.OrdersList.Where(o => o.BranchId == Settings.ThisBranch.Id
                                    && o.DOB >= FromDate && o.DOB <= ToDate
                                     && o.OrderSubStates == enOrderSubState.Normal).AsNoTracking().ToList();
                        }


                        // The orders were read with AsNoTracking, so blanking the portion changes
                        // only these in-memory copies. It drops the default portion name from the
                        // grouping key.
                        foreach (var order in ordersList)
                        {
                            if (order.PortionName == "Normal")
                            {
                                order.PortionName = "";
                            }
                        }

                        var itemRows = new List<Order>();
                        // Rows are keyed on item name, a space, then portion. For example,
                        // Tea/Normal with quantity 2 and amount 10, Tea/Normal with 1 and 5, and
                        // Tea/Large with 1 and 7 give "Tea " with 3 and 15, and "Tea Large" with 1
                        // and 7.
                        foreach (var item in ordersList.GroupBy(x => x.MenuItemName + " " + x.PortionName))
                        {
                            // Order serves here as a row carrier: only the key, the summed
                            // quantity and the summed tax-inclusive amount are filled.
                            itemRows.Add(new Order()
                            {
                                MenuItemName = item.Key,
                                Quantity = item.Sum(x => x.Quantity),
                                AmountWithTax = item.Sum(x => x.AmountWithTax),
                            });
                        }

                        // The name must match the dataset the report file declares, or the report
                        // cannot bind its rows.
                        ReportDataSource reportDataSource = new ReportDataSource("DataSetOrder", itemRows);

                        RptViewer.LocalReport.ReportPath = ReportFiles.PathOf("RVSalesItem.rdlc");

                        RptViewer.LocalReport.DataSources.Add(reportDataSource);


                        // The company name falls back to empty when no company is set. The To
                        // label also says whether that business date is closed or still open.
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pCompanyName", Settings.ThisCompany == null ? "" : Settings.ThisCompany.Name));
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBFrom", "From: " + SelectedBusinessDateFrom.DOB.ToString("dd-MMM-yyyy")));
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
            // Printing opens only when the report holds a data source, which only a refresh that
            // reaches the query adds.
            if (RptViewer.LocalReport.DataSources != null && RptViewer.LocalReport.DataSources.Count > 0)
            {

                RptViewer.PrintDialog();
            }
        }
    }


}
