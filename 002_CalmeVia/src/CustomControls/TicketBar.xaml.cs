/*
 * Shows one ticket as a row: its full number on a toggle button, and its type name and total on a
 * label. Clicking the label hands the ticket to the callback given at construction. Clicking the
 * button flips IsChecked and swaps the button colour between the neutral and accent theme brushes.
 */
using CalmeVia.Common;
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.CustomControls
{
    /// <summary>
    /// Interaction logic for TicketBar.xaml
    /// </summary>
    public partial class TicketBar : UserControl
    {
        /// <summary>
        /// Public so a container can read which ticket this row stands for, together with
        /// IsChecked.
        /// </summary>
        public Ticket _ticket;
        public bool IsChecked = false;
        Action<Ticket> OnSelectTicket;

        public TicketBar(Ticket ticket, Action<Ticket> onSelectTicket)
        {
            InitializeComponent();

            this._ticket = ticket;
            this.OnSelectTicket = onSelectTicket;

            // NormalColor is already set here, because field initializers run before the
            // constructor body, even though they appear below it.
            BtnCheck.ButtonColor = NormalColor;

            BtnCheck.Content = ticket.TicketFullNumber;
            // For example, a ticket of type "Dine In" with total 42.5 reads "Dine In : 42.5".
            LbSelect.Content = $"{ticket.TicketType.Name} : {ticket.TotalAmount}";
        }
        System.Windows.Media.Brush NormalColor = Theme.Neutral;
        System.Windows.Media.Brush SelectionColor = Theme.Accent;
        

        private void LbSelect_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The callback may be null, and then a click on the label does nothing.
            if (OnSelectTicket != null)
            {
                OnSelectTicket.Invoke(this._ticket);
            }
        }

        private void BtnCheck_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked and the button colour change together, so the colour always shows the
            // checked state.
            IsChecked = !IsChecked;
            if (IsChecked)
            {
                BtnCheck.ButtonColor = SelectionColor;
            }
            else
            {
                BtnCheck.ButtonColor = NormalColor;
            }
        }
    }
}
