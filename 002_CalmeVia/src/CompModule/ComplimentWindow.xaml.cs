/*
 * Shows one button per entry in StaticData.compliments, each carrying its Compliment in Tag.
 * Tapping a button passes that compliment to the ticket view model's ApplyCompliment and closes
 * the window. The close button shuts the window without applying anything.
 */
using CalmeVia.Common;
using CalmeVia.POSModule;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.CompsPromo;
using System.Windows;

namespace CalmeVia.CompModule
{
    /// <summary>
    /// Interaction logic for ComplimentWindow.xaml
    /// </summary>
    public partial class ComplimentWindow : Window
    {
        TicketViewModel _viewModel;
        public ComplimentWindow(TicketViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            this._viewModel = viewModel;
            LoadComps();
        }
        private void LoadComps()
        {
            // The grid is cleared first so it holds only the buttons built in this pass.
            this.GridComps.Children.Clear();
            foreach (var c in StaticData.compliments)
            {
                var button = new FlexButton.FlexButton
                {
                    Content = c.Name,
                    ButtonColor = Theme.Item,
                    Tag = c,
                    Margin = new Thickness(10)
                };
                // A size of zero or less keeps the button's default font size.
                if (c.FontSize > 0) 
                {
                    button.FontSize = c.FontSize;
                }
                this.GridComps.Children.Add(button);
                button.Click += CompButton_Click;
            }
        }

        private void CompButton_Click(object sender, RoutedEventArgs e)
        {

            var button = sender as FlexButton.FlexButton;
            // The compliment comes back from Tag, where LoadComps stored it.
            var comp = button.Tag as Compliment;
            _viewModel.ApplyCompliment(comp);
            this.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
