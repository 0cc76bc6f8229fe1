/*
 * Runs the PIN-pad login screen: pad buttons add digits to a masked PIN, and the login button
 * first tests it as a master login, then compares it with each active user employee's code
 * followed by their decrypted PIN. A matched employee must also be authorized for MainPOS. A
 * non-master user then needs an open clock-in within the DobWindow range of the business date, or
 * must complete ClockInWindow. Only then do the success callback and RefreshLogin run; otherwise
 * the global user is cleared. An empty or failed attempt turns the PIN box border to the danger
 * brush and makes the box blink.
 */
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using Public_Lib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;

namespace CalmeVia.UserModule
{
    public partial class LoginWindow : UserControl
    {
        /// <summary>
        /// Drives the blink: each 200 ms tick toggles the PIN box, and on the 11th tick the timer
        /// stops and the box is left visible.
        /// </summary>
        readonly DispatcherTimer timer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 200) };
        private static string PinPlaceholder => "ENTER PIN";
        /// <summary>
        /// Decrypts the stored employee PINs before they are compared.
        /// </summary>
        private Class_StringCipher ObjCipher = new Class_StringCipher();
        int BlinkCount = 0;
        /// <summary>
        /// Used only by ClockIn; Login and MasterUser create their own contexts.
        /// </summary>
        DataContext db = new DataContext();
        /// <summary>
        /// Copied from PinValue on every set; Login reads this property rather than _pinValue.
        /// </summary>
        public string PasswordString { get; set; }
        private ShellViewModel _viewModel;
        Action _OnSuccessfullLogin;

        public LoginWindow(ShellViewModel viewModel, Action onSuccessfullLogin)
        {
            InitializeComponent();
            this.DataContext = viewModel;
            _viewModel = viewModel;
            timer.Tick += Timer_Tick;
            // Global.Settings.ThisBranch and ThisTerminal must already be set when this control is
            // built.
            StatusBtnBranchName.Content = "Branch: " + Global.Settings.ThisBranch.Name;
            StatusBtnTerminalName.Content = "Terminal: " + Global.Settings.ThisTerminal.Name;
            StatusBtnDOB.Content = "DOB: " + Global.Settings.DOB.ToString("dd-MM-yyy");
            _OnSuccessfullLogin = onSuccessfullLogin;

            if (Global.Data.BmpList != null)
            {
                // Takes the first preloaded image whose Tag is a logo name ending in bmp, jpg or
                // jpeg; if none matches, the logo source is left as it is.
                System.Windows.Controls.Image img = Global.Data.BmpList
                    .FirstOrDefault(x => x.Tag.ToString() == "logo.bmp" || x.Tag.ToString() == "logo.jpg" || x.Tag.ToString() == "logo.jpeg");
                if (img != null)
                {
                    ImgAppLogo.Source = img.Source;
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            PinTextBox.Visibility = PinTextBox.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
            BlinkCount++;
            if (BlinkCount > 10)
            {
                timer.Stop();
                BlinkCount = 0;
                PinTextBox.Visibility = Visibility.Visible;
            }
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow.Open(Window.GetWindow(this) ?? Global.Windows.shellWindow);
        }

        private void FlexButtonMin_Click(object sender, RoutedEventArgs e)
        {
            if (Global.Windows.shellWindow != null)
                Global.Windows.shellWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Holds the digits actually typed; the text box only ever shows a mask or the placeholder.
        /// </summary>
        private string _pinValue = string.Empty;

        /// <summary>
        /// Every set refreshes the masked text and PasswordString, so assigning an empty string
        /// also brings back the placeholder.
        /// </summary>
        public string PinValue
        {
            get => _pinValue;
            set
            {
                _pinValue = value;
                UpdatePinTextBox(_pinValue);
                PasswordString = _pinValue;

            }
        }

        /// <summary>
        /// An empty value shows the placeholder, and any other value is masked one character per
        /// digit, e.g. 1234 shows as four ¤ characters.
        /// </summary>
        private void UpdatePinTextBox(string pinValue)
        {
            if (pinValue == "")
                PinTextBox.Text = PinPlaceholder;
            else if (pinValue == PinPlaceholder)
                PinTextBox.Text = pinValue;
            else
                PinTextBox.Text = "".PadLeft(pinValue.Length, '¤');
        }

        /// <summary>
        /// Removes the placeholder if it got into the value, then allows another digit only while
        /// the PIN has fewer than 19 characters.
        /// </summary>
        private bool CheckPinValue()
        {
            if (_pinValue == PinPlaceholder)
                PinValue = "";

            return _pinValue.Length < 19;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PinTextBox.BorderBrush = Theme.Border;
            // The button's Content is the text appended, so each pad button's caption must be its
            // digit.
            string buttonValue = (sender as FlexButton.FlexButton).Content.ToString();
            if (CheckPinValue())
                PinValue += buttonValue;
        }

        private void ButtonLogin_Click(object sender, RoutedEventArgs e)
        {
            // An empty PIN never reaches Login; it only flags the box and starts the blink.
            if (string.IsNullOrEmpty(PasswordString))
            {
                PinTextBox.BorderBrush = Theme.Danger;
                timer.Start();
                return;
            }
            if (Login())
            {
                // The pad is cleared as soon as the credentials match, before clock-in, so it is
                // empty even if clock-in is cancelled.
                PinValue = "";
                if (ClockIn())
                {
                    _OnSuccessfullLogin?.Invoke();
                    _viewModel.RefreshLogin();
                }
                else
                {
                    // Clock-in was cancelled, so the user Login matched is dropped and the login
                    // screen stays.
                    Global.Settings.ThisUser = null;
                    Global.Settings.CurrentUserName = "";
                }
            }
            else
            {
                PinTextBox.BorderBrush = Theme.Danger;
                PinValue = "";
                timer.Start();
            }
        }

        private bool Login()
        {
            try
            {
                // The master check comes first and skips the employee search and the role check,
                // and ClockIn later skips it too. In both paths language id 1 means not local.
                if (StaticFunctions.IsMasterLoggin(PasswordString))
                {
                    Global.Settings.ThisUser = MasterUser();
                    Global.Settings.IsMasterLogged = true;
                    Global.Settings.CurrentUserName = "Master";
                    Global.Settings.IsLocalLanguage = _viewModel.SelectedLanguageId == 1 ? false : true;
                    return true;
                }

                // Global state is reset before the search, so a failed attempt never leaves an
                // earlier user logged in.
                string loginKey = PasswordString.Trim();
                Global.Settings.ThisUser = null;
                Global.Settings.IsMasterLogged = false;
                Global.Settings.CurrentUserName = "";
                Global.Settings.IsLocalLanguage = _viewModel.SelectedLanguageId == 1 ? false : true;
                

                EvvaTra.Domain.DataContext _db = new EvvaTra.Domain.DataContext();
                // Active user employees are checked in turn, skipping those with no PIN or an
                // empty decrypted PIN. The key is Code followed by the PIN, e.g. code 7 with PIN
                // 1234 needs 71234 typed.
                foreach (EvvaTra.Domain.Models.Employees.Employee emp in _db.EmployeesList.Where(x => x.IsActive == true && x.IsUser == true))
                {
                    if (emp.LoginPIN == null)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(ObjCipher.DecryptShort(emp.LoginPIN)))
                    {
                        continue;
                    }
                    if (emp.LoginPIN == null)
                        return false;

                    // The first employee whose code and PIN match is taken, and the loop ends
                    // there.
                    if (emp.Code + ObjCipher.DecryptShort( emp.LoginPIN) == loginKey)
                    {
                        // A matched employee without MainPOS authorization gets a message and the
                        // whole login fails; no further employees are tried.
                        if (!Global.Settings.IsMasterLogged && !StaticLibrary.IsAuthorized(emp.UserRoleId, "MainPOS", true))
                        {
                            ExMessageBox.Show("Sorry " + emp.Name + ".\nYou are not authorized!!!");
                            return false;
                        }
                        Global.Settings.CurrentUserName = emp.Name;
                        Global.Settings.ThisUser = emp;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including from decryption or database access, counts as a failed
                // login and clears the global user.
                Global.Settings.ThisUser = null;
                Global.Settings.IsMasterLogged = false;
                Global.Settings.CurrentUserName = "";
                return false;
            }
            return false;
        }

        private EvvaTra.Domain.Models.Employees.Employee MasterUser()
        {
            // The master user copies Id, role id and code from the first active user ordered by
            // role id then Id, with name and role replaced by a Master role at System report
            // level. If there is no such employee, the ids are 0 and Code is null.
            DataContext _db = new DataContext();
            EvvaTra.Domain.Models.Employees.Employee emp = _db.EmployeesList.Where(x => x.IsActive == true && x.IsUser == true).OrderBy(x => x.UserRoleId).ThenBy(x => x.Id).FirstOrDefault();
            return new EvvaTra.Domain.Models.Employees.Employee
            {
                Id = emp?.Id ?? 0,
                UserRoleId = emp?.UserRoleId ?? 0,
                Code = emp?.Code,
                Name = "Master",
                IsUser = true,
                IsActive = true,
                UserRole = new EvvaTra.Domain.Models.Employees.UserRole
                {
                    Id = emp?.UserRoleId ?? 0,
                    Name = "Master",
                    ReportLevel = EvvaTra.MyEnums.enReportLevel.System,
                    IsActive = true
                }
            };
        }

        private bool ClockIn()
        {
            // Master logins are not tied to a clock-in.
            if (Global.Settings.IsMasterLogged)
                return true;


            // A clock-in whose DOB lies between DobWindow.From and To for the business date and
            // that has no ClockOut counts as open, and then no dialog is shown.
            DateTime dobFrom = DobWindow.From(Global.Settings.DOB);
            DateTime dobTo = DobWindow.To(Global.Settings.DOB);

            if (db.EmployeeClockInsList.Where(x => x.EmployeeId == Global.Settings.ThisUser.Id && x.DOB >= dobFrom
                                                 && x.DOB <= dobTo && x.ClockOut == null).Count() < 1)
            {
                // Without an open clock-in the user must complete ClockInWindow; a false or null
                // dialog result makes the login fail.
                ClockInWindow win = new ClockInWindow(Global.Settings.ThisUser);
                if (win.ShowDialog() == true)
                    return true;
            }
            else
            {
                return true;
            }
            return false;

        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing resets the border and, through PinValue, brings back the placeholder.
            PinTextBox.BorderBrush = Theme.Border;
            PinValue = "";
        }
    }
}
