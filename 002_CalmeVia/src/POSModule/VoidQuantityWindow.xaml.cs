/*
 * Asks the cashier how many units of one order line to void, kept between 1 and the ordered
 * quantity. Ask returns the AutoAnswer value when that hook gives one, and otherwise shows this
 * window modally and returns Result. Every change of quantity goes through SetQuantity, which
 * clamps the value and updates the labels and button states. Digits typed on the keyboard build up
 * a number, arrow and plus or minus keys step, Enter confirms and Escape cancels. Result stays 0
 * unless VOID is chosen, so closing the window any other way also yields 0.
 */
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalmeVia.POSModule
{
    /// <summary>Asks how many units of an ordered line to void. Defaults to the whole line.</summary>
    public partial class VoidQuantityWindow : Window
    {
        private readonly int _ordered;
        private int _quantity;

        public VoidQuantityWindow(Order line)
        {
            InitializeComponent();
            // This dialog must not become the application's main window.
            if (Application.Current?.MainWindow == this) { Application.Current.MainWindow = null; }
            // If Quantity holds a fraction, the cast keeps only the whole part, so 2.5 becomes 2.
            _ordered = (int)line.Quantity;
            string Name = string.IsNullOrWhiteSpace(line.DisplayItemName) ? line.MenuItemName : line.DisplayItemName;
            string Portion = string.IsNullOrWhiteSpace(line.DisplayPortionName) ? line.PortionName : line.DisplayPortionName;
            // Display names win over menu names; "Burger" with portion "Large" reads "Burger -
            // Large", and with no portion just "Burger".
            TxtItem.Text = string.IsNullOrWhiteSpace(Portion) ? Name : Name + " - " + Portion;
            TxtOrdered.Text = "Ordered: " + _ordered;
            TxtAll.Text = "ALL (" + _ordered + ")";
            SetQuantity(_ordered);
            PreviewKeyDown += Window_PreviewKeyDown;
        }

        /// <summary>Lets automation and tests answer without showing the dialog.</summary>
        public static Func<Order, int?> AutoAnswer { get; set; }

        /// <summary>How many units to void; 0 when the cashier backed out.</summary>
        public int Result { get; private set; }

        /// <summary>Shows the dialog over the active window, or centred on the screen and topmost
        /// when there is none.</summary>
        public static int Ask(Order line)
        {
            var Auto = AutoAnswer?.Invoke(line);
            // A null answer falls through to the real dialog; a non-null answer is returned as
            // given, without clamping.
            if (Auto != null) { return Auto.Value; }
            var Window = new VoidQuantityWindow(line);
            // Owner is the active, visible window other than this dialog.
            var Owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(
                w => w.IsActive && w != Window && w.IsVisible);
            if (Owner != null) { Window.Owner = Owner; }
            else
            {
                Window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Window.Topmost = true;
            }
            // Blocks until a button handler or the window frame closes the dialog.
            Window.ShowDialog();
            return Window.Result;
        }

        /// <summary>
        /// Digits typed so far, kept as text so each key appends one more place.
        /// </summary>
        private string _typed = "";

        private void SetQuantity(int quantity)
        {
            // With 5 ordered, a request of 0 becomes 1 and a request of 9 becomes 5.
            _quantity = Math.Max(1, Math.Min(_ordered, quantity));
            TxtQuantity.Text = _quantity.ToString();
            BtnMinus.IsEnabled = _quantity > 1;
            BtnPlus.IsEnabled = _quantity < _ordered;
            // Always say what remains.
            int Remaining = _ordered - _quantity;
            TxtRemaining.Text = Remaining == 0 ? "The whole line will be voided" : Remaining + " will stay on the order";
            TxtVoidButton.Text = "VOID " + _quantity;
        }

        /// <summary>
        /// Each button clears the typed digits so the next key press starts a new number.
        /// </summary>
        private void BtnMinus_Click(object sender, RoutedEventArgs e) { _typed = ""; SetQuantity(_quantity - 1); }
        private void BtnPlus_Click(object sender, RoutedEventArgs e) { _typed = ""; SetQuantity(_quantity + 1); }
        private void BtnOne_Click(object sender, RoutedEventArgs e) { _typed = ""; SetQuantity(1); }
        private void BtnAll_Click(object sender, RoutedEventArgs e) { _typed = ""; SetQuantity(_ordered); }

        private void BtnVoid_Click(object sender, RoutedEventArgs e) { Result = _quantity; Close(); }
        private void BtnCancel_Click(object sender, RoutedEventArgs e) { Result = 0; Close(); }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            int Digit = -1;
            // D0 to D9 and NumPad0 to NumPad9 are consecutive Key values, so subtracting the first
            // gives the digit.
            if (e.Key >= Key.D0 && e.Key <= Key.D9) { Digit = (int)e.Key - (int)Key.D0; }
            else if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) { Digit = (int)e.Key - (int)Key.NumPad0; }
            if (Digit >= 0)
            {
                _typed += Digit;
                // With 12 ordered, typing 1 then 2 sets 12, and a further 5 makes "125", clamped
                // to 12; "0" alone is ignored but stays in the buffer, so "0" then "5" sets 5.
                if (int.TryParse(_typed, out int Typed) && Typed >= 1) { SetQuantity(Typed); }
                e.Handled = true;
                return;
            }
            // The handlers are called directly regardless of IsEnabled; SetQuantity's clamp still
            // keeps the value in range.
            if (e.Key == Key.Up || e.Key == Key.OemPlus || e.Key == Key.Add) { BtnPlus_Click(null, null); e.Handled = true; return; }
            if (e.Key == Key.Down || e.Key == Key.OemMinus || e.Key == Key.Subtract) { BtnMinus_Click(null, null); e.Handled = true; return; }
            // Backspace drops the whole typed buffer, not one digit, and leaves the shown quantity
            // as it is.
            if (e.Key == Key.Back) { _typed = ""; e.Handled = true; return; }
            if (e.Key == Key.Enter) { BtnVoid_Click(null, null); e.Handled = true; return; }
            if (e.Key == Key.Escape) { BtnCancel_Click(null, null); e.Handled = true; }
        }

        private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left button is no longer down,
            // which is caught here.
            try { DragMove(); } catch (InvalidOperationException) { }
        }
    }
}
