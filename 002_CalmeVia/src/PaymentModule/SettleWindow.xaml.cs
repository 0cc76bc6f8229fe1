/*
 * Runs the settle dialog for a ticket. It fills its panels with child controls that all share one
 * TicketViewModel, builds one payment button per configured payment mode, and turns each button
 * press into a Payment on the ticket using the tendered amount. After each press it checks the
 * remaining balance and closes with success once the ticket is covered. The cancel button closes
 * it with failure.
 */
using EvvaTra.Domain.Actions;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalmeVia.Common;
using CalmeVia.POSModule;
using CalmeVia.Global;
using MaterialDesignThemes.Wpf;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;

namespace CalmeVia.PaymentModule
{
    /// <summary>
    /// Interaction logic for SettleWindow.xaml
    /// </summary>
    public partial class SettleWindow : Window
    {
        TicketViewModel _TicketviewModel;

        public SettleWindow(TicketViewModel TicketviewModel)
        {
            InitializeComponent();
            _TicketviewModel = TicketviewModel;
            Initialize();
        }

        private void Initialize()
        {
            // Every child control is built on this same view model instance, which is how the
            // amount typed on the keypad reaches MakePayment.
            this.DataContext = _TicketviewModel;

            TicketTitleBar.Children.Clear();
            TicketTitleBar.Children.Add(new TicketTitleControl(_TicketviewModel));

            GridOrdersList.Children.Clear();
            GridOrdersList.Children.Add(new OrdersListControl(_TicketviewModel));

            GridTicketTotal.Children.Clear();
            GridTicketTotal.Children.Add(new TicketTotalControl(_TicketviewModel));

            GridTenderValue.Children.Clear();
            GridTenderValue.Children.Add(new TenderedValueControl(_TicketviewModel));

            GridKeyPad.Children.Clear();
            GridKeyPad.Children.Add(new NumberPadControl(_TicketviewModel));

            GridBalanceDue.Children.Clear();
            GridBalanceDue.Children.Add(new ReturningAmountControl(_TicketviewModel));

            LoadPaymentModes();
        }

        private void LoadPaymentModes()
        {
            GridPayMode.Children.Clear();
            // With no payment modes loaded, the grid stays empty and no pay buttons appear.
            if (StaticData.paymentModes != null)
            {
                foreach (var pm in StaticData.paymentModes)
                {
                    // IsLocalLanguage picks LocalName over Name for the button caption.
                    var name = Settings.IsLocalLanguage ? pm.LocalName : pm.Name;
                    // The mode is kept in Tag so PayModeButton_Click can recover it, and cash gets
                    // the stronger accent colour.
                    var btn = new FlexButton.FlexButton
                    {
                        Content = PaymentTile(name, pm.paymentModeType),
                        ButtonColor = pm.paymentModeType == enPaymentModeType.Cash
                            ? Theme.AccentStrong
                            : Theme.Accent,
                        Height = 84,
                        Tag = pm
                    };
                    btn.Click += PayModeButton_Click;
                    GridPayMode.Children.Add(btn);
                }
            }
        }

        private static System.Windows.UIElement PaymentTile(string name, enPaymentModeType type)
        {
            // Debit and credit cards share one icon, and any type not listed falls back to the
            // wallet icon.
            PackIconKind icon = type switch
            {
                enPaymentModeType.Cash => PackIconKind.Cash,
                enPaymentModeType.Wallet => PackIconKind.Cellphone,
                enPaymentModeType.DebitCard or enPaymentModeType.CreditCard => PackIconKind.CreditCard,
                enPaymentModeType.BankTransfer => PackIconKind.Bank,
                _ => PackIconKind.Wallet
            };
            var panel = new StackPanel();
            panel.Children.Add(new PackIcon
            {
                Kind = icon,
                Width = 28,
                Height = 28,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
            });
            panel.Children.Add(new TextBlock
            {
                Text = name,
                FontSize = 16,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                TextAlignment = System.Windows.TextAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0)
            });
            return panel;
        }

        private void PayModeButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FlexButton.FlexButton;
            // The cast relies on LoadPaymentModes having stored a PaymentMode in every pay
            // button's Tag.
            var pm = (EvvaTra.Domain.Models.Settings.PaymentMode)btn.Tag;
            MakePayment(pm);
        }

        public void MakePayment(EvvaTra.Domain.Models.Settings.PaymentMode paymentMode)
        {
            // An unparseable label yields zero, which skips adding a payment but still refreshes
            // the screen and runs the close check.
            decimal.TryParse(_TicketviewModel.TenderedAmountLabel, out var tenderedAmount);

            if (tenderedAmount != 0.00m)
            {
                decimal amount;
                // The recorded Amount is capped at the remaining balance, while TenderedAmount
                // keeps what was handed over; for example, a remaining balance of 40 and a tender
                // of 50 record Amount 40 and TenderedAmount 50.
                if (tenderedAmount > _TicketviewModel.TicketModel.RemainingAmount)
                {
                    amount = _TicketviewModel.TicketModel.RemainingAmount;
                }
                else
                {
                    amount = tenderedAmount;
                }

                // DOB is copied from the ticket, while Date is the local clock at the moment of
                // payment.
                Payment payment = new Payment
                {
                    Amount = amount,
                    TenderedAmount = tenderedAmount,
                    DOB = _TicketviewModel.TicketModel.DOB,
                    PaymentModeId = paymentMode.Id,
                    UserId = Settings.ThisUser.Id,
                    TerminalId = Settings.ThisTerminal.Id,
                    PaymentType = enPaymentType.Receipt,
                    Date = DateTime.Now
                };

                _TicketviewModel.TicketModel.Payments.Add(payment);
            };

            _TicketviewModel.RefreshScreen();

            if (_TicketviewModel.TicketModel.RemainingAmount <= 0)
            {
                // Recorded amounts are summed across every payment on the ticket, not just this
                // one.
                var totalRecorded = _TicketviewModel.TicketModel.Payments.Sum(x => x.Amount);
                // The window closes with success only when the balance is covered and the total
                // recorded does not exceed TotalWithTax. Otherwise it stays open.
                if (totalRecorded <= _TicketviewModel.TicketModel.TotalWithTax)
                    DialogResult = true;
            }
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult closes it and reports
            // false to the caller.
            DialogResult = false;
        }
    }
}
