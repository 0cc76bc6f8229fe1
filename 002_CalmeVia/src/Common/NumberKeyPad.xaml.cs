/*
 * A keypad control that reports each press as text through KeyPressed. Digit buttons send their
 * content as text. Control buttons send their content when it is a string and "Backspace"
 * otherwise, for example when a button shows an icon.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.Common
{
    /// <summary>
    /// Interaction logic for NumberKeyPad.xaml
    /// </summary>
    public partial class NumberKeyPad : UserControl
    {
        public event EventHandler<KeypadEventArgs> KeyPressed;
        public NumberKeyPad()
        {
            InitializeComponent();
        }

        private void NumericButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FlexButton.FlexButton;
            KeyPressed?.Invoke(this, new KeypadEventArgs(btn.Content.ToString()));
        }

        private void ControlButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as FlexButton.FlexButton;
            string val = btn.Content is string ? btn.Content.ToString() : "Backspace";
            KeyPressed?.Invoke(this, new KeypadEventArgs(val));
        }
    }
}
