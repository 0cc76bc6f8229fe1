using System;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.Common
{
    public partial class AuthorizationWindow : Window
    {
        public string ManagerKey { get; set; } = "";
        private BigKeyPad keypad;

        public AuthorizationWindow()
        {
            InitializeComponent();
            // The keypad runs in password mode, so digits show as masked characters.
            keypad = new BigKeyPad(OnOKClick, IsPassword: true);
            KeyPad.Children.Clear();
            KeyPad.Children.Add(keypad);
        }

        void OnOKClick(decimal KeyValue)
        {
            // The key is the text as typed, so a code or PIN starting with 0 keeps its zeros.
            ManagerKey = keypad.KeyValueString ?? "";
            DialogResult = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
