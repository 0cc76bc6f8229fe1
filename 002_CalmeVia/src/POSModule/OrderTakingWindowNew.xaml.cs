/*
 * Hosts an order-taking control inside a window and turns the control's completion callback into
 * the window's dialog result. One constructor serves a dine-in table with an optional guest count,
 * ticket and customer, and the other serves a take-away ticket.
 */
using System.Windows;
using System.Windows.Controls;

using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.Entity;
using System.Windows.Media.Converters;
using EvvaTra.Domain;
using EvvaTra.Domain.Models;

using CalmeVia.Common;
using CalmeVia.POSModule;

using System.Windows.Threading;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for OrderTakingWindowNew.xaml
    /// </summary>
    public partial class OrderTakingWindowNew : Window
    {
        // Dine in
        public OrderTakingWindowNew(EvvaTra.Domain.Models.Settings.Entity dineInTable, int GuestCount = 0, EvvaTra.Domain.Models.Ticket.Ticket ticket = null, EvvaTra.Domain.Models.Clients.Client Customer = null)
        {
            InitializeComponent();

            // Clearing first keeps a single order-taking control in the host panel.
            OrderTakingCtrl.Children.Clear();
            OrderTakingControl Ctrl = new OrderTakingControl(ExecuteDialogResult, dineInTable, GuestCount, ticket , Customer);
            OrderTakingCtrl.Children.Add(Ctrl);

        }
        // Take away
        public OrderTakingWindowNew(EvvaTra.Domain.Models.Ticket.Ticket ticket)
        {
            InitializeComponent();

            OrderTakingCtrl.Children.Clear();
            OrderTakingControl Ctrl = new OrderTakingControl(ExecuteDialogResult, ticket);
            OrderTakingCtrl.Children.Add(Ctrl);

        }
        /// <summary>
        /// This callback is handed to the control, and only its bool is used. Setting DialogResult
        /// closes the window when it was opened with ShowDialog.
        /// </summary>
        private void ExecuteDialogResult(bool DialogResult, EvvaTra.Domain.Models.Ticket.Ticket ticket, object parentControl)
        {
            this.DialogResult = DialogResult;
        }

    }
}
