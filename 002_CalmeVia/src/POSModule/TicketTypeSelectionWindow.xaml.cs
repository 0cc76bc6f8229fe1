/*
 * Modal chooser that lists the ticket types of a ticket's revenue center as buttons. A tap returns
 * that type in SelectedType with a true result, and the other button closes the window with false
 * and leaves SelectedType null. The revenue center is found in StaticData.revenueCenters by the
 * ticket's RevenueCenterId.
 */
using FlexButton;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TicketTypeSelectionWindow.xaml
    /// </summary>
    public partial class TicketTypeSelectionWindow : Window
    {
      
        public TicketType SelectedType { get; set; }

        public TicketTypeSelectionWindow(EvvaTra.Domain.Models.Ticket.Ticket ticket)
        {
            InitializeComponent();
            SelectedType = null;
            LoadTicketTypes(ticket);
        }

        private void LoadTicketTypes(EvvaTra.Domain.Models.Ticket.Ticket ticket)
        {
            GridTicketTypes.Children.Clear();
            if (ticket==null)
            {
                DialogResult = false;
            }
            // When the id is unset (below 1) but the center object is loaded, the id is copied
            // from that object, so the lookup works either way. For example, id 0 with a center of
            // id 3 looks up 3.
            if (ticket.RevenueCenterId < 1 && ticket.RevenueCenter != null)
                ticket.RevenueCenterId = ticket.RevenueCenter.Id;
            EvvaTra.Domain.Models.Settings.RevenueCenter RCenter = StaticData.revenueCenters.FirstOrDefault(x => x.Id == ticket.RevenueCenterId);
            // An unknown center id shows no buttons; a known center without types throws an
            // exception that names the center.
            if (RCenter != null)
            {
                if (RCenter.TicketTypes == null || RCenter.TicketTypes.Count<1)
                    throw new Exception("No ticket type linked with revenue center "+ RCenter.Name);
                foreach (TicketType type in RCenter.TicketTypes)
                {
                    FlexButton.FlexButton button = new FlexButton.FlexButton()
                    {
                        Content = type.Name,
                        ButtonColor = Common.Theme.Accent,
                        Tag = type,
                        Margin=new Thickness(10)

                    };
                    GridTicketTypes.Children.Add(button);
                    button.Click += TypeButton_Click;
                }

            }
        }

        private void TypeButton_Click(object sender, RoutedEventArgs e)
        {
            FlexButton.FlexButton button = sender as FlexButton.FlexButton;
            if (button != null)
            {
                TicketType type = button.Tag as TicketType;
                if (type != null)
                {
                    SelectedType = type;
                    DialogResult = true;
                }
            }
        }
        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
