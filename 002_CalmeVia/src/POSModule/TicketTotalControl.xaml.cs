/*
 * Ticket totals panel whose content comes only from bindings to the TicketViewModel set as its
 * data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TicketTotalControl.xaml
    /// </summary>
    public partial class TicketTotalControl : UserControl
    {

        public TicketTotalControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
