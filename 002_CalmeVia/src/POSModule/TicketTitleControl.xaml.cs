/*
 * Ticket header bound to a TicketViewModel, with a coloured edge, pill and label that show whether
 * the ticket can be edited. It starts as editable. Callers switch it with SetAsReadOnly or
 * SetAsOpen, and both go through SetStatus.
 */
using EvvaTra.Domain.Models.Ticket;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TicketTitleControl.xaml
    /// </summary>
    public partial class TicketTitleControl : UserControl
    {
        public TicketTitleControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            SetAsOpen();

        }

        public void SetAsReadOnly()
        {
            SetStatus(CalmeVia.Common.Theme.DangerText, "READ ONLY");
        }

        public void SetAsOpen()
        {
            SetStatus(CalmeVia.Common.Theme.SuccessText, "EDITABLE");
        }

        /// <summary>
        /// The edge and the pill share one brush, so they always show the same colour.
        /// </summary>
        private void SetStatus(System.Windows.Media.Brush brush, string text)
        {
            StatusEdge.Background = brush;
            StatusPill.Background = brush;
            StatusText.Text = text;
        }
    }
}
