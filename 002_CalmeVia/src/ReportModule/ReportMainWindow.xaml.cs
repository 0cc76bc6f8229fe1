/*
 * Hosts every report view as a tab in one window: each fixed tab gets a new report control, then
 * one tab per entry in StandardReport.All is appended, headed by that entry's name. The button
 * closes the window.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.ReportModule
{
    /// <summary>
    /// Interaction logic for ReportMainWindow.xaml
    /// </summary>
    public partial class ReportMainWindow : Window
    {



        public ReportMainWindow()
        {
            InitializeComponent();

            // Each window gets its own report controls, and with them its own database contexts.
            this.TabItem_SalesRpt.Content = new SalesReportView();
            this.TabItem_SalesItemRpt.Content = new SalesItemReportView();
            this.TabItem_PaymentRpt.Content = new PaymentReportView();
            this.TabItem_PaymentDetailRpt.Content = new PaymentDetailsReportView();
            this.TabItem_DailyRpt.Content = new DailyReportView();
            this.TabItem_ConsumptionRpt.Content = new ConsumptionReportView();


            // Appended after the fixed tabs, in the list's order, each wrapping its entry in a
            // StandardReportView.
            foreach (var item in StandardReport.All)
            {
                this.ReportTabs.Items.Add(new TabItem() { Header = item.Name, Content = new StandardReportView(item) });
            }




        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }



}
