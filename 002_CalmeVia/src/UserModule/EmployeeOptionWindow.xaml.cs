/*
 * Shows the logged-in employee's code, name, role, clock-in time and cash balance for the current
 * business date (Global.Settings.DOB), and offers PIN change, cash in, cash out, deposit and
 * clock-out. Each cash dialog opens modally, and the balance is read again from actionEmployee
 * once it closes, so the label shows what the dialog recorded. Clock-out finds the open clock-in
 * row for the date and refuses unless that row is fully deposited. On success it clears the global
 * user state, asks the ShellViewModel passed in to refresh the login, and closes this window.
 */
using EvvaTra.Domain;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

namespace CalmeVia.UserModule
{
    /// <summary>
    /// Interaction logic for EmployeeOptionWindow.xaml
    /// </summary>
    public partial class EmployeeOptionWindow : Window
    {
        /// <summary>
        /// Balance for the current user and date; it is read at start-up and again after each cash
        /// dialog.
        /// </summary>
        decimal CurrentBalance;
        /// <summary>
        /// Context used both for the initial clock-in lookup and for loading, changing and saving
        /// the row at clock-out.
        /// </summary>
        DataContext db = new DataContext();
        EvvaTra.Domain.Actions.ActionEmployee actionEmployee = new EvvaTra.Domain.Actions.ActionEmployee();
        /// <summary>
        /// Used only to refresh the shell's login state after a clock-out succeeds.
        /// </summary>
        ShellViewModel _shellViewModel;

        public EmployeeOptionWindow(ShellViewModel shellViewModel)
        {
            InitializeComponent();
            _shellViewModel = shellViewModel;
            Initialize();
        }

        private void Initialize()
        {
            // The labels are blanked first, so an early return for a missing user leaves them
            // empty.
            TxtUserName.Text = "";
            TxtUserRoleName.Text = "";
            TxtEmpId.Text = "";
            TxtLastLogin.Text = "";

            if (Global.Settings.ThisUser == null)
            {
                Common.MyMessageBox.MyErrorMessage("Invalid User");
                return;
            }

            // The balance is read here but shown only at the end in N2 format, e.g. 1234.5 shows
            // as 1,234.50 in a culture with comma grouping.
            CurrentBalance = actionEmployee.GetEmployeeCashBalance(Global.Settings.ThisUser.Id,Global.Settings.DOB);
            TxtEmpId.Text = "Employee Code: " + Global.Settings.ThisUser.Code;
            TxtUserName.Text = "Employee Name: " + Global.Settings.ThisUser.Name;

            if (Global.Settings.ThisUser.UserRole != null)
            {
                TxtUserRoleName.Text = "Role: " + Global.Settings.ThisUser.UserRole.Name;
            }

            // Compares year, month and day instead of whole DateTime values, so a DOB stored with
            // a time part still matches the business date. The latest DOB that day is used, and
            // with no row the clock-in label stays empty.
            EvvaTra.Domain.Models.Employees.EmployeeClockIn LastClockIn = db.EmployeeClockInsList
                .Where(x => x.EmployeeId == Global.Settings.ThisUser.Id
                && x.DOB.Year == Global.Settings.DOB.Year
                && x.DOB.Month == Global.Settings.DOB.Month
                && x.DOB.Day == Global.Settings.DOB.Day).OrderByDescending(x => x.DOB).FirstOrDefault();
            if (LastClockIn != null)
            {
                TxtLastLogin.Text = "Clocked In : " + LastClockIn.ClockIn.ToString("dd-MMM-yyyy hh:mm tt");
            }

            TxtCurrentBalance.Text = "Current Balance: " + CurrentBalance.ToString("N2");
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and returns false from ShowDialog.
            this.DialogResult = false;
        }

        private void BtnChangePin_Click(object sender, RoutedEventArgs e)
        {
            new ChangePinWindow()
            {
                 Owner = Global.Windows.shellWindow
            }.ShowDialog();
        }

        private void BtnCashIn_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the balance read below includes
            // whatever it recorded.
            new CashInOutWindow(EvvaTra.MyEnums.enCashFlow.CashIn)
            {
                Owner = Global.Windows.shellWindow
            }.ShowDialog();
            CurrentBalance = actionEmployee.GetEmployeeCashBalance(Global.Settings.ThisUser.Id, Global.Settings.DOB);
            TxtCurrentBalance.Text = "Current Balance: " + CurrentBalance.ToString("N2");
        }

        private void BtnCashOut_Click(object sender, RoutedEventArgs e)
        {
            new CashInOutWindow(EvvaTra.MyEnums.enCashFlow.CashOut)
            {
                Owner = Global.Windows.shellWindow
            }.ShowDialog();
            CurrentBalance = actionEmployee.GetEmployeeCashBalance(Global.Settings.ThisUser.Id, Global.Settings.DOB);
            TxtCurrentBalance.Text = "Current Balance: " + CurrentBalance.ToString("N2");
        }

        private void BtnClockOut_Click(object sender, RoutedEventArgs e)
        {
            // Compares only the date part of DOB and requires ClockOut IS NULL, so it finds the
            // clock-in still open on the business date.
            string sqlText = "";
            sqlText = "SELECT * FROM TblEmployeeClockIns " +
                                     "WHERE EmployeeId=@EmployeeId " +
                                     "AND Convert(Date,DOB)=@DOB AND ClockOut IS NULL";
            EvvaTra.Domain.Models.Employees.EmployeeClockIn ClockIn =
                db.Database.SqlQuery<EvvaTra.Domain.Models.Employees.EmployeeClockIn>(sqlText,
                    new SqlParameter("@EmployeeId", Global.Settings.ThisUser.Id),
                    new SqlParameter("@DOB", Global.Settings.DOB.Date)).FirstOrDefault();
            if (ClockIn == null)
            {
                Common.MyMessageBox.MyStopMessage("You are not clocked in for this business date.");
                return;
            }
            if (ClockIn.IsFullyDeposited)
            {
                if (Common.MyMessageBox.MyQuestion("Clock-Out?") == System.Windows.Forms.DialogResult.Yes)
                {
                    // Rows returned by Database.SqlQuery are not tracked by the context, so the
                    // row is loaded again by Id before ClockOut is set and saved.
                    db.EmployeeClockInsList.Where(x => x.Id == ClockIn.Id).FirstOrDefault().ClockOut = DateTime.Now;
                    db.SaveChanges();
                    // The global session is cleared only after the save, and the shell is then
                    // told to refresh.
                    Global.Settings.ThisUser = null;
                    Global.Settings.IsMasterLogged = false;
                    Global.Settings.CurrentUserName = "";
                    _shellViewModel.RefreshLogin();
                    Close();
                }
            }
            else
            {
                Common.MyMessageBox.MyStopMessage("Not allowed to clock-out\nDeposit the cash in hand before clock-out.");
            }
        }

        private void BtnDeposit_Click(object sender, RoutedEventArgs e)
        {
            // The bool overload of CashInOutWindow is used for a deposit; the balance is refreshed
            // afterwards, as in the cash-in and cash-out handlers.
            new CashInOutWindow(true)
            {
                Owner = Global.Windows.shellWindow
            }.ShowDialog();
            CurrentBalance = actionEmployee.GetEmployeeCashBalance(Global.Settings.ThisUser.Id, Global.Settings.DOB);
            TxtCurrentBalance.Text = "Current Balance: " + CurrentBalance.ToString("N2");
        }
    }
}
