using System.Windows;
using System.Windows.Controls;
using CalmeVia.POSModule;

namespace CalmeVia.PaymentModule
{
    /// <summary>
    /// The balance still due, the payments taken and, when more was tendered than the total, the
    /// change to hand back.
    /// </summary>
    public partial class ReturningAmountControl : UserControl
    {
        public ReturningAmountControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// The settle window stays open while change is due, so the cashier can read it; Done ends
        /// it as settled.
        /// </summary>
        private void BtnDone_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
