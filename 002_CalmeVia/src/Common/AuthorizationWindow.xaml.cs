using System;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.Common
{
    public partial class AuthorizationWindow : Window
    {
        public string ManagerKey { get; set; } = "";

        public AuthorizationWindow()
        {
            InitializeComponent();
            // The keypad runs in password mode, so digits show as masked characters.
            BigKeyPad keypad = new BigKeyPad(OnOKClick, IsPassword: true);
            KeyPad.Children.Clear();
            KeyPad.Children.Add(keypad);
        }

        void OnOKClick(decimal KeyValue)
        {
            // The keypad value is truncated to a whole number, so "12.9" yields "12" and leading
            // zeros are lost.
            ManagerKey = Convert.ToInt64(KeyValue).ToString();
            DialogResult = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
