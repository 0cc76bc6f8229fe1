using System.Windows.Controls;
using CalmeVia.POSModule;

namespace CalmeVia.PaymentModule
{
    /// <summary>
    /// The ticket's orders as a read-only list for the settle window; unlike the order panel it
    /// writes no selection back to the view model.
    /// </summary>
    public partial class OrdersListControl : UserControl
    {
        public OrdersListControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
