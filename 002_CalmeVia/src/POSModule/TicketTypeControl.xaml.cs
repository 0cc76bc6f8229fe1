/*
 * Row of buttons, one per ticket type of a revenue center, used to set the type of the ticket held
 * by a TicketViewModel. LoadTicketTypes builds the buttons and stores each type in its button's
 * Tag. A click writes that type and its id onto the view model's ticket and highlights only that
 * button. SetTicketType repaints the highlight to match a type chosen elsewhere, without touching
 * the ticket.
 */
using FlexButton;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TicketTypeControl.xaml
    /// </summary>
    public partial class TicketTypeControl : UserControl
    {
        TicketViewModel _viewModel;
        /// <summary>
        /// After a click, exactly one button carries the selected colour.
        /// </summary>
        Brush RegularBackGround = Common.Theme.Neutral;
        Brush SelectedBackGround = Common.Theme.Accent;

        EvvaTra.Domain.Models.Ticket.Ticket ticket;

        public TicketTypeControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            _viewModel = viewModel;
        }

        public void LoadTicketTypes(RevenueCenter RCenter)
        {
            // Clearing first lets a new revenue center replace the old buttons; a null center or
            // type list leaves the row empty.
            GridTicketTypes.Children.Clear();
            if (RCenter == null)
                return;
            if(RCenter.TicketTypes==null)
            {
                return;
            }
            foreach (TicketType type in RCenter.TicketTypes)
            {
                // Null entries in the type list get no button.
                if (type != null)
                {
                    FlexButton.FlexButton button = new FlexButton.FlexButton()
                    {
                        Content = type.Name,
                        ButtonColor = RegularBackGround,
                        Tag = type,
                    };
                    button.Click += TypeButton_Click;
                    GridTicketTypes.Children.Add(button);
                }
            }
        }


        private void TypeButton_Click(object sender, RoutedEventArgs e)
        {
            // Every button is reset before the clicked one is highlighted.
            foreach (var item in GridTicketTypes.Children)
            {
                (item as FlexButton.FlexButton).ButtonColor = RegularBackGround;

            }
            FlexButton.FlexButton button = sender as FlexButton.FlexButton;
            EvvaTra.Domain.Models.Ticket.TicketType ticketType = button.Tag as EvvaTra.Domain.Models.Ticket.TicketType;
            if (ticketType == null)
                return;
            // Both the type object and its id are written, so the two agree on the ticket.
            ticket = _viewModel.TicketModel;
            ticket.TicketType = ticketType;
            ticket.TicketTypeId = ticketType.Id;
            _viewModel.TicketModel = ticket;
            button.ButtonColor = SelectedBackGround;


        }

        public void SetTicketType(EvvaTra.Domain.Models.Ticket.TicketType ticketType)
        {
            foreach (var item in GridTicketTypes.Children)
            {
                FlexButton.FlexButton button = item as FlexButton.FlexButton;
                EvvaTra.Domain.Models.Ticket.TicketType existing = button.Tag as EvvaTra.Domain.Models.Ticket.TicketType;
                if (existing == null)
                    return;
                // Matching is by Id rather than by reference, so a type object loaded separately
                // still selects its button.
                if (existing.Id == ticketType.Id)
                    button.ButtonColor = SelectedBackGround;
                else
                    button.ButtonColor = RegularBackGround;

            }
        }
    }
}
