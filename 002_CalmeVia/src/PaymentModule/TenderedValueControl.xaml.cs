using System.Windows.Controls;
using CalmeVia.POSModule;

namespace CalmeVia.PaymentModule
{
    /// <summary>
    /// The amount typed on the settle window's number pad.
    /// </summary>
    public partial class TenderedValueControl : UserControl
    {
        public TenderedValueControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
