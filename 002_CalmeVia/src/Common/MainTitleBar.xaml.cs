/*
 * A title bar control that binds to itself and shows a title, an optional subtitle, a clock and a
 * command button. When no explicit title is set, the title is built from the product name, the
 * assembly file version and the current branch name. A DispatcherTimer refreshes the clock label
 * every second, and DateTimeVisibility starts or stops that timer. The command button opens
 * CommandWindow as a modal dialog owned by the shell window, but only for a logged-in user whose
 * role passes the MainManage authorization check.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace CalmeVia.Common
{
    /// <summary>
    /// Interaction logic for MainTitleBar.xaml
    /// </summary>
    public partial class MainTitleBar : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Events
        public new event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Dependency Properties
        private string _Title;
        public string Title
        {
            private get
            {
                // An explicit title replaces the whole built string, and in either case a
                // non-empty SubTitle is appended after " - ", so _Title "Orders" with SubTitle
                // "Table 4" reads "Orders - Table 4". A null branch shows an empty branch name.
                var mainTiles = string.IsNullOrEmpty(_Title) ? $"{StaticLibrary.ProductName} - {StaticLibrary.GetAssemblyFileVersion()} | Branch: {Global.Settings.ThisBranch?.Name ?? ""}" : _Title;
                // Show secondary title
                return mainTiles + (string.IsNullOrEmpty(SubTitle) ? "" : " - " + SubTitle);
            }
            set
            {
                _Title = value;
                OnPropertyChanged("Title");
            }
        }

        private string _SubTitle;
        public string SubTitle
        {
            private get => _SubTitle;
            set
            {
                _SubTitle = value;
                OnPropertyChanged("SubTitle");
            }
        }

        private Visibility _DateTimeVisibility;
        public Visibility DateTimeVisibility
        {
            private get => _DateTimeVisibility;
            set
            {
                _DateTimeVisibility = value;
                OnPropertyChanged("DateTimeVisibility");
                // Only Hidden stops the clock; Visible and Collapsed both keep the timer ticking.
                if (value == Visibility.Hidden) { dispatcherTimer.Stop(); } else { dispatcherTimer.Start(); }
            }
        }

        private Visibility _CommandButtonVisibility = Visibility.Collapsed;
        public Visibility CommandButtonVisibility
        {
            private get => _CommandButtonVisibility;
            set
            {
                _CommandButtonVisibility = value;
                OnPropertyChanged("CommandButtonVisibility");
            }
        }

        #endregion
        #region Implementations
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public MainTitleBar()
        {
            InitializeComponent();
            DataContext = this;

            // Filled at once so the clock is not blank during the first second, before the timer's
            // first tick.
            LbCurrentTime.Content = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            dispatcherTimer.Start();
        }
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            LbCurrentTime.Content = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
        }

        private void BtnCommandClick(object sender, RoutedEventArgs e)
        {
            // When there is no user, or the role id is below 1, this returns without showing any
            // message.
            if (Global.Settings.ThisUser == null || Global.Settings.ThisUser.UserRoleId < 1) { return; }

            bool authorized = StaticLibrary.IsAuthorized(Global.Settings.ThisUser.UserRoleId, "MainManage", true);
            if (!authorized)
            {
                MyMessageBox.MyStopMessage("Not authorized to modify ticket!!!", "");
                return;
            }

            var commandWindow = new CommandWindow()
            {
                Owner = Global.Windows.shellWindow
            };
            commandWindow.ShowDialog();
        }
        #endregion
    }
}
