/*
 * Keypad for entering the tendered amount, which is held only as the view model's
 * TenderedAmountLabel string. Digit keys append to it, the preset buttons overwrite it with the
 * whole balance or a half or third of it, and denomination buttons add to its parsed value. Labels
 * that fail to parse count as zero.
 */
using System.Windows;
using System.Windows.Controls;
using CalmeVia.CustomControls;
using CalmeVia.POSModule;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;

namespace CalmeVia.PaymentModule
{
    /// <summary>
    /// Interaction logic for NumberPadControl.xaml
    /// </summary>
    public partial class NumberPadControl : UserControl
    {
        TicketViewModel MyViewModel;

        public NumberPadControl(TicketViewModel viewModel)
        {
            InitializeComponent();
            MyViewModel = viewModel;
        }

        private void KeyButton_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as FlexButton.FlexButton;
            if (b is not null && b.Content is not null)
            {
                string key = b.Content.ToString().Trim();
                if (string.IsNullOrEmpty(key)) return;

                // A label of exactly "0.00" counts as empty, so the first key replaces it: "0.00"
                // then "5" gives "5", and "5" then "0" gives "50".
                if (MyViewModel.TenderedAmountLabel == "0.00")
                    MyViewModel.TenderedAmountLabel = key;
                else
                    MyViewModel.TenderedAmountLabel += key;
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Resets to the placeholder value that KeyButton_Click treats as empty.
            MyViewModel.TenderedAmountLabel = "0.00";
        }

        private void TenderAllButton_Click(object sender, RoutedEventArgs e)
        {
            MyViewModel.TenderedAmountLabel = MyViewModel.BalanceDueLabel;
        }

        private void Tender1By2Button_Click(object sender, RoutedEventArgs e)
        {
            decimal.TryParse(MyViewModel.BalanceDueLabel, out var balanceDue);
            // In a culture with comma grouping, a balance of 2500 gives "1,250.00" and a balance
            // of 125.50 gives "62.75".
            MyViewModel.TenderedAmountLabel = (balanceDue / 2).ToString("#,#0.00");
        }

        private void Tender1By3Button_Click(object sender, RoutedEventArgs e)
        {
            decimal.TryParse(MyViewModel.BalanceDueLabel, out var balanceDue);
            MyViewModel.TenderedAmountLabel = (balanceDue / 3).ToString("#,#0.00");
        }

        private void TenderMoneyButton_Click(object sender, RoutedEventArgs e)
        {
            var b = sender as FlexButton.FlexButton;
            if (b is not null && b.Content is not null)
            {
                string key = b.Content.ToString().Trim();
                if (string.IsNullOrEmpty(key)) return;

                // Denominations add on, so "10.00" plus a 20 button gives "30.00".
                decimal.TryParse(MyViewModel.TenderedAmountLabel, out var currentAmount);
                decimal.TryParse(key, out var denomination);

                decimal result = currentAmount + denomination;
                MyViewModel.TenderedAmountLabel = result.ToString("#,#0.00");
            }
        }

        private void ClearAllPaymentsButton_Click(object sender, RoutedEventArgs e)
        {
            // Payments are cleared only when the ticket's Id is 0; otherwise the click does
            // nothing, not even a refresh.
            if (MyViewModel.TicketModel.Id == 0)
            {
                MyViewModel.TicketModel.Payments.Clear();
                MyViewModel.RefreshScreen();
            }
        }
    }
}
