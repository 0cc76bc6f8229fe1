/*
 * Modal list of the tickets on one table, where the user opens one ticket, starts a new one or
 * merges the ticked ones. The window does no ticket work itself. The caller passes three
 * callbacks, and each button sets a true result, then hands the table or the ticket list to the
 * matching callback. Each ticket is shown as a TicketBar that reports a tap back through
 * OnSelectTicket and exposes a tick box that CheckedTickets reads.
 */
using CalmeVia.CustomControls;
using EvvaTra.Domain.Models.Settings;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TicketSelectWindow.xaml
    /// </summary>
    public partial class TicketSelectWindow : Window
    {
        EvvaTra.Domain.Models.Settings.Entity _Table;
        /// <summary>
        /// These are callbacks from the caller; this window passes 0 for the int argument on every
        /// call.
        /// </summary>
        Action<EvvaTra.Domain.Models.Settings.Entity, int> _CreateNewTicket;
        Action<List< EvvaTra.Domain.Models.Ticket.Ticket>> _MergCheckedTickets;
        Action<EvvaTra.Domain.Models.Settings.Entity, int, EvvaTra.Domain.Models.Ticket.Ticket> _OpenSelectedTicket;

        public EvvaTra.Domain.Models.Ticket.Ticket SelectedTicket { get; set; }

        public TicketSelectWindow(EvvaTra.Domain.Models.Settings.Entity Table, List<EvvaTra.Domain.Models.Ticket.Ticket> tickets, Action<EvvaTra.Domain.Models.Settings.Entity, int, EvvaTra.Domain.Models.Ticket.Ticket> openSelectedTicket, Action<EvvaTra.Domain.Models.Settings.Entity, int> CreateNewTicket, Action<List<EvvaTra.Domain.Models.Ticket.Ticket>> MergCheckedTickets)
        {
            InitializeComponent();
            _Table = Table;
            _CreateNewTicket = CreateNewTicket;
            _MergCheckedTickets = MergCheckedTickets;
            _OpenSelectedTicket = openSelectedTicket;
            foreach (EvvaTra.Domain.Models.Ticket.Ticket ticket in tickets)
            {
                // Each bar gets OnSelectTicket, so a tap on it opens that ticket.
                GridTickets.Children.Add(new TicketBar(ticket, OnSelectTicket));

            }
        }

        /// <summary>
        /// Walks the bars in display order and collects the tickets whose box is ticked; it returns
        /// an empty list when none are ticked.
        /// </summary>
        public List<EvvaTra.Domain.Models.Ticket.Ticket> CheckedTickets
        {
            get
            {
                if (GridTickets.Children == null)
                {
                    return null;
                }
                List<EvvaTra.Domain.Models.Ticket.Ticket> selectedTickets = new List<EvvaTra.Domain.Models.Ticket.Ticket>();
                
                foreach (var item in GridTickets.Children)
                {
                    // The exact type check means other children of the grid are ignored.
                    if (item.GetType()==typeof(TicketBar))
                    {
                        TicketBar ticketBar = (TicketBar)item;
                        if(ticketBar!=null && ticketBar.IsChecked)
                        {
                            selectedTickets.Add(ticketBar._ticket);
                        }
                    }
                }
                return selectedTickets;
            }
        }

        private void MergeSelectedTickets()
        {
            // The create and merge callbacks are optional; when one is null, its button only
            // closes the window.
            if (_MergCheckedTickets != null)
            {
                _MergCheckedTickets(CheckedTickets);
            }
        }
        private void CreateNewTicket()
        {
            if (_CreateNewTicket != null)
            {
                _CreateNewTicket(_Table, 0);
            }
        }

        private void OnSelectTicket(EvvaTra.Domain.Models.Ticket.Ticket ticket)
        {
            // The result is set before the callback runs, so the dialog is already marked to close
            // when the ticket is opened.
            DialogResult = true;
            SelectedTicket = ticket;
            _OpenSelectedTicket(_Table, 0, SelectedTicket);
        }

        private void FlexButtonNewTicket_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            CreateNewTicket();
        }
        private void FlexButtonMerge_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            MergeSelectedTickets();
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
