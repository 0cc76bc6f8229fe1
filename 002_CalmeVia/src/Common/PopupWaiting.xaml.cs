/*
 * A waiting window kept out of the taskbar that shows a heading and a status message. The heading
 * is written straight to TxtHead, while the message goes through the bound StatusMessage property.
 * UpdateMessage changes both, or only the message in its one-argument form.
 */
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace CalmeVia.Common
{
    /// <summary>
    /// Interaction logic for PopupWaiting.xaml
    /// </summary>
    public partial class PopupWaiting : Window, INotifyPropertyChanged
    {
        private string _statusMessage;

        public PopupWaiting(string Head, string Message)
        {
            InitializeComponent();
            DataContext = this;
            ShowInTaskbar = false;
            UpdateMessage(Head, Message);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            // CallerMemberName supplies "StatusMessage" as the property name.
            set { _statusMessage = value; OnPropertyChanged(); }
        }

        public void UpdateMessage(string Head, string Message)
        {
            TxtHead.Text = Head;
            StatusMessage = Message;
        }

        public void UpdateMessage(string Message)
        {
            StatusMessage = Message;

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
