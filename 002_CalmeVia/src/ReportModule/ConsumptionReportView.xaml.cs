/*
 * Shows a consumption report for the current branch over a chosen range of closed business dates,
 * and lets the user print it. The date list loads lazily the first time it is bound, and that load
 * also preselects the latest closed date as both ends of the range. RefreshCommand runs
 * BtnRefresh_Click, which clears the viewer, builds a full-day time range and fetches transaction
 * detail rows through ActionReport. It then binds those rows to the RDLC dataset, sets the header
 * parameters and renders the report. Printing is offered only after a data source has been bound.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using Microsoft.Reporting.WinForms;
using EvvaTra;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Models.NonDbModels.ReportModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvvaTra.Domain.Actions;
using EvvaTra.MyEnums;

namespace CalmeVia.ReportModule
{
    public partial class ConsumptionReportView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set in the constructor to run BtnRefresh_Click; the command parameter it passes is
        /// ignored by that method.
        /// </summary>
        public ICommand RefreshCommand { get; set; }
        /// <summary>
        /// Supplies the report rows through GetTranDetailReport.
        /// </summary>
        private ActionReport actionReport = new ActionReport();
        ////--------------------------------###--------------------------------////
        /// Local variables
        DataContext db = new DataContext();
        public ConsumptionReportView()
        {
            InitializeComponent();
            // Bindings resolve against this control's own properties, such as BusinessDateList and
            // RefreshCommand.
            this.DataContext = this;
            RefreshCommand = new ActionCommand(BtnRefresh_Click);
            // Scales the rendered report to the width of the viewer.
            RptViewer.ZoomMode = ZoomMode.PageWidth;
        }
        #region----------------------### Getting Data ###--------------------------

        public ObservableCollection<BusinessDate> BusinessDateList
        {
            get
            {
                // The first read calls GetDOBs, which also sets both selected dates; later reads
                // return the cached list, so an empty list from a failed load is kept and never
                // retried.
                return _BusinessDateList ?? (_BusinessDateList = GetDOBs());
            }
            set
            {
                _BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }
        /// <summary>
        /// Plain auto-properties with no change notification; GetDOBs sets both to the same latest
        /// closed date.
        /// </summary>
        public BusinessDate SelectedBusinessDateFrom { get; set; }
        public BusinessDate SelectedBusinessDateTo { get; set; }
        private ObservableCollection<BusinessDate> _BusinessDateList;

        private ObservableCollection<BusinessDate> GetDOBs()
        {
            try
            {
                // Only closed business dates of the current branch are offered.
                List<BusinessDate> DobList = db.BusinessDatesList.Where(x => x.BranchId == Settings.ThisBranch.Id && x.IsClosed).ToList();
                if (DobList != null && DobList.Count > 0)
                {
                    // For closed dates 3, 4 and 5 Mar, both From and To start as 5 Mar.
                    SelectedBusinessDateFrom = DobList.OrderByDescending(x => x.DOB).FirstOrDefault();
                    SelectedBusinessDateTo = SelectedBusinessDateFrom;
                }
                return new ObservableCollection<BusinessDate>(DobList);
            }
            catch (Exception ex)
            {
                // On failure the error is logged and an empty list is returned, which the property
                // then caches.
                Logger.Error(ex);
                return new ObservableCollection<BusinessDate>();
            }

        }

        #endregion
        ////--------------------------------###--------------------------------////
        private void BtnRefresh_Click(Object obj)
        {
            try
            {
                // Reset comes first, so a refresh that is skipped or fails leaves an empty viewer
                // instead of the previous report.
                RptViewer.Reset();
                // With no From date chosen, only the reset happens.
                if (SelectedBusinessDateFrom != null)
                {
                    // A From date with a year of 2000 or earlier is skipped, and the viewer stays
                    // empty.
                    if (SelectedBusinessDateFrom.DOB.Year > 2000)
                    {
                        // The range starts at 00:00:00 on the From day and ends at 23:59:59 on the
                        // To day. For From = To = 5 Mar this covers 5 Mar 00:00:00 to 5 Mar
                        // 23:59:59.
                        DateTime from = new DateTime(SelectedBusinessDateFrom.DOB.Year, SelectedBusinessDateFrom.DOB.Month, SelectedBusinessDateFrom.DOB.Day, 00, 00, 00);
                        DateTime to = new DateTime(SelectedBusinessDateTo.DOB.Year, SelectedBusinessDateTo.DOB.Month, SelectedBusinessDateTo.DOB.Day, 23, 59, 59);

                        // Rows are filtered by branch, by the full-day range and by the
                        // transaction type.
                        List<TranDetailReport> list = null;
                        // The MenuItemConsumption type is passed through to GetTranDetailReport as given.
                        list = actionReport.GetTranDetailReport(Settings.ThisBranch.Id, from, to, (int)EvvaTra.Domain.Models.EnumTransType.MenuItemConsumption);

                        // The name must match the dataset name in the RDLC definition, or the
                        // report cannot find its rows.
                        ReportDataSource TranDetailsDataSource = new ReportDataSource("DataSetTranDetails", list);

                        RptViewer.LocalReport.ReportPath = ReportFiles.PathOf("RVConsumptionReport.rdlc");

                        // Clearing before adding leaves exactly one data source bound to the
                        // report.
                        RptViewer.LocalReport.DataSources.Clear();
                        RptViewer.LocalReport.DataSources.Add(TranDetailsDataSource);

                        // A missing company gives an empty name; each parameter name must exist in
                        // the report definition.
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pCompanyName", Settings.ThisCompany == null ? "" : Settings.ThisCompany.Name));
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBFrom", "From: " + SelectedBusinessDateFrom.DOB.ToString("dd-MMM-yyyy")));
                        // Renders as "To: ", the date as day, short month and year, then
                        // "(Closed)" or "(Opened)" from the To date's state.
                        RptViewer.LocalReport.SetParameters(new ReportParameter("pDOBTo", "To: " + SelectedBusinessDateTo.DOB.ToString("dd-MMM-yyyy") + " (" + (SelectedBusinessDateTo.IsClosed ? "Closed" : "Opened") + ")"));
                        // Renders with the new path, data source and parameters.
                        RptViewer.RefreshReport();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user as a message and is not logged.
                ExMessageBox.Show(ex.Message);
            }
        }
        #region ------------- #### Events #### ---------------
        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the print dialog only when a report has been bound since the last reset.
            if (RptViewer.LocalReport.DataSources != null && RptViewer.LocalReport.DataSources.Count > 0)
                RptViewer.PrintDialog();
        }
        #endregion
        #region ----------------------------- #### Property changed #### ------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only the BusinessDateList setter raises this.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
