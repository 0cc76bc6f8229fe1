/*
 * On-screen keypad that builds a number from button presses. Each digit click appends the button's
 * caption to a text buffer, reparses it into a decimal and refreshes the bound display, which
 * shows mask characters instead when used for passwords. OK hands the decimal to the callback
 * supplied by the owner, and the owner can also read the raw text.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.Common
{
    /// <summary>
    /// Interaction logic for BigKeyPad.xaml
    /// </summary>
    public partial class BigKeyPad : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Parsed form of KeyValueString. It stays 0 when the text does not parse, and leading
        /// zeros are lost, so "007" gives 7.
        /// </summary>
        public decimal KeyValue { get; set; }
        public String KeyValueString { get; set; }
        private Action<decimal> _BtnOK_Action;
        private bool _IsPassword;
        private string _TextString;
        public string TextString
        {
            private get { return _TextString; }
            set { _TextString = value; OnPropertyChanged("TextString"); }
        }

        public BigKeyPad(Action<decimal> BtnOK_Action, bool IsPassword = false, bool HideOK = false, string OKCaption="OK")
        {
            InitializeComponent();
            this.DataContext = this;
            _BtnOK_Action = BtnOK_Action;
            _IsPassword = IsPassword;
            BtnOK.Content = OKCaption;
            if (HideOK) BtnOK.Visibility = Visibility.Collapsed;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var ButtonClicked = (sender as FlexButton.FlexButton).Content.ToString();
            // Starts out null; appending to null yields just the caption, so the first press gives
            // e.g. "5".
            KeyValueString += ButtonClicked;
            decimal.TryParse(KeyValueString, out decimal TheKeyValue);
            KeyValue = TheKeyValue;
            if (_IsPassword)
            {
                // One mask character per typed character, so the display shows how many digits
                // were entered but not which.
                TextString = "".PadLeft(KeyValueString.Length, '¤');
            }
            else
            {
                TextString = KeyValueString;
            }
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            TextString = "";
            KeyValueString = "";
            KeyValue = 0;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _BtnOK_Action(KeyValue);
        }
    }
}
