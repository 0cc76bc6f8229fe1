/*
 * Records cash movements for the logged-in user on the business date `Global.Settings.DOB`. Each
 * window does one of three things: cash in, cash out or a deposit of cash in hand. `Initialize`
 * finds the user's open clock-in row for that date with a raw SQL query and loads the current cash
 * balance. `BtnConfirm_Click` then writes a `CashBook` row whose `Value` carries the sign of the
 * movement. Once the balance reaches zero, or a deposit is made, the clock-in row is flagged fully
 * deposited through the tracked `EmployeeClockInsList` set.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using CalmeVia.Common;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.MyEnums;

namespace CalmeVia.UserModule
{
    /// <summary>
    /// Interaction logic for CashInOutWindow.xaml
    /// </summary>
    public partial class CashInOutWindow : Window
    {
        /// <summary>
        /// Each window holds its own DataContext. ClockIn comes from a raw query and is not
        /// tracked: changes to it go through the row loaded from EmployeeClockInsList.
        /// </summary>
        private ActionEmployee actionEmployee = new ActionEmployee();
        private EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();

        private enCashFlow _CashFlow;
        private decimal CurrentBalance;
        private bool _IsDeposit;
        private bool IsFullyDeposited;
        private EmployeeClockIn ClockIn;

        /// <summary>
        /// Opens a plain cash-in or cash-out window; deposit mode is off. `Initialize` must follow
        /// `InitializeComponent` because it writes to the window's controls.
        /// </summary>
        public CashInOutWindow(enCashFlow CashFlow)
        {
            InitializeComponent();
            _CashFlow = CashFlow;
            _IsDeposit = false;
            Initialize();
            NumberKeypad.KeyPressed += Keypad_KeyPressed;
        }

        /// <summary>
        /// Always uses the `CashOut` flow. Passing true turns it into a deposit window, which
        /// `Deposit` books as a `CashOut` row noted "Deposit".
        /// </summary>
        public CashInOutWindow(bool IsDeposit)
        {
            InitializeComponent();
            _CashFlow = enCashFlow.CashOut;
            _IsDeposit = IsDeposit;
            Initialize();
            NumberKeypad.KeyPressed += Keypad_KeyPressed;
        }

        private void Initialize()
        {
            TxtEmpName.Text = "";
            if (_IsDeposit)
            {
                TitleBar.SubTitle = "Deposit";
                TxtConfirmText.Text = "CONFIRM DEPOSIT";
            }
            else
            {
                if (_CashFlow == enCashFlow.CashIn)
                {
                    TitleBar.SubTitle = "Cash In";
                    TxtConfirmText.Text = "CONFIRM CASH-IN";
                }
                else
                {
                    TitleBar.SubTitle = "Cash Out";
                    TxtConfirmText.Text = "CONFIRM CASH-OUT";
                }
            }
            // With no logged-in user this returns before any query, so `ClockIn` stays null and
            // Confirm stops at its clock-in check.
            if (Global.Settings.ThisUser == null)
            {
                MyMessageBox.MyErrorMessage("Invalid User!!!");
                return;
            }
            // An open shift is a row for this employee whose `DOB` falls on the same calendar date
            // and whose `ClockOut` is still null. If several match, `FirstOrDefault` takes the
            // first one.
            string query = "SELECT * FROM TblEmployeeClockIns " +
                           "WHERE EmployeeId=@EmployeeId " +
                           "AND Convert(Date,DOB)=@DOB AND ClockOut IS NULL";
            ClockIn = db.Database.SqlQuery<EmployeeClockIn>(query,
                new SqlParameter("@EmployeeId", Global.Settings.ThisUser.Id),
                new SqlParameter("@DOB", Global.Settings.DOB.Date)).FirstOrDefault();
            // Falls back to false when there is no open clock-in.
            IsFullyDeposited = ClockIn?.IsFullyDeposited ?? false;
            // Confirm is disabled without an open clock-in, and `BtnConfirm_Click` checks
            // `ClockIn` again on its own.
            BtnConfirm.IsEnabled = ClockIn != null;
            CurrentBalance = actionEmployee.GetEmployeeCashBalance(Global.Settings.ThisUser.Id, Global.Settings.DOB);
            TxtEmpName.Text = Global.Settings.ThisUser.Name ?? "";
            TxtEmpDetails.Text = "CODE: " + Global.Settings.ThisUser.Code + "  •  Current: " + CurrentBalance.ToString("N2");
            if (ClockIn == null)
            {
                // Replaces the code-and-balance text, so a user who is not clocked in sees only
                // this message.
                TxtEmpDetails.Text = "Not clocked in for " + Global.Settings.DOB.ToString("dd-MMM-yyyy");
            }
        }

        /// <summary>
        /// Builds the amount from keypad keys. "Clear" resets to "0"; Backspace never leaves the field
        /// empty; a second "." is ignored.
        /// </summary>
        private void Keypad_KeyPressed(object sender, KeypadEventArgs e)
        {
            if (e.Value == "Clear")
            {
                TxtAmount.Text = "0";
                return;
            }
            if (e.Value == "Backspace")
            {
                // "0" is left as it is; "12" becomes "1"; "5" becomes "" and is then reset to "0"
                // below.
                if (TxtAmount.Text.Length > 0 && TxtAmount.Text != "0")
                {
                    TxtAmount.Text = TxtAmount.Text.Substring(0, TxtAmount.Text.Length - 1);
                }
                if (TxtAmount.Text.Length == 0)
                {
                    TxtAmount.Text = "0";
                    return;
                }
            }
            else if (e.Value == ".")
            {
                // If the text already has a dot, the key falls through and nothing changes, so
                // "1.5" followed by "." stays "1.5".
                if (!TxtAmount.Text.Contains(".")) { TxtAmount.Text += "."; return; }
            }
            else
            {
                // Replaces a leading zero instead of appending: "0" then "5" gives "5", not "05".
                // "0." and "0.0" are left alone so "0." then "5" gives "0.5".
                if (TxtAmount.Text == "0")
                {
                    TxtAmount.Text = e.Value;
                    return;
                }
                TxtAmount.Text += e.Value;
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region "TxtAmount Event"

        /// <summary>
        /// Lets only digits and "." through from typing; this does not stop several dots, and
        /// confirm then refuses the amount.
        /// </summary>
        private void Amount_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of characters other than digits and dots, and setting
            // `Handled` to true drops that input.
            Regex regex = new Regex("[^0-9.]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void Amount_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a WPF text box does not report it through
            // `PreviewTextInput`.
            if ((e.Key == Key.Space))
            {

                e.Handled = true;

            }
        }

        private void TxtAmount_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything on focus lets the next keystroke replace the amount instead of
            // appending to it.
            TxtAmount.SelectAll();
        }

        #endregion

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            if (ClockIn == null)
            {
                MyMessageBox.MyStopMessage("You are not clocked in for this business date. Clock in first.");
                return;
            }
            if (_IsDeposit)
            {
                if (MyMessageBox.MyQuestion("Confirm Cash Deposit?") == System.Windows.Forms.DialogResult.No)
                    return;
                // The balance is the one loaded in `Initialize` or by an earlier confirm, not a
                // fresh read.
                if (this.CurrentBalance == 0)
                {
                    MyMessageBox.MyStopMessage("You have no balance to be deposited...");
                    return;
                }

                // `TryParse` turns text such as "1.2.3" into this message instead of an exception.
                if (!decimal.TryParse(this.TxtAmount.Text, out decimal depoAmt))
                {
                    MyMessageBox.MyStopMessage("Enter a valid amount.");
                    return;
                }
                // A zero or negative amount returns without a message, and the balance refresh at
                // the end of the method is skipped.
                if (depoAmt <= 0) return;

                // Example: with a balance of 150, entering 100 asks for manager approval, while
                // entering 150 or 200 deposits at once.
                if (depoAmt < this.CurrentBalance)
                {
                    if (MyMessageBox.MyQuestion("Depositing amount is not matching with cash in hand.\nRequest for manager approval?") == System.Windows.Forms.DialogResult.Yes)
                    {
                        // If approval is refused, nothing is saved and the window stays open, but
                        // the balance refresh below still runs.
                        if (StaticLibrary.IsAuthorized(Global.Settings.ThisUser.UserRoleId, "ApproveDeposit", true))
                        {
                           Deposit(depoAmt);
                        }
                        else
                        {
                            MyMessageBox.MyStopMessage("Not anutherized");
                        }
                    }
                }
                else
                {
                    Deposit(depoAmt);
                }
            }
            else
            {
                if (_CashFlow == enCashFlow.CashIn)
                {
                    if (MyMessageBox.MyQuestion("Confirm Cash In?") == System.Windows.Forms.DialogResult.No)
                        return;
                }
                else
                {
                    if (MyMessageBox.MyQuestion("Confirm Cash Out?") == System.Windows.Forms.DialogResult.No)
                        return;
                }

                try
                {
                    // Unparsable text throws here; the catch shows the message and the window
                    // stays open.
                    decimal amt = decimal.Parse(this.TxtAmount.Text);
                    // The first payment mode of type `Cash` is the one every cash row points at.
                    EvvaTra.Domain.Models.Settings.PaymentMode cashPaymentMode = db.PaymentModesList.Where(x => x.paymentModeType == enPaymentModeType.Cash).FirstOrDefault();

                    // A zero amount saves nothing and leaves the window open.
                    if (amt != 0)
                    {
                        CashBook cash = new CashBook();
                        cash.CashFlow = _CashFlow;
                        cash.IsOpeningBank = false;
                        cash.UserId = Global.Settings.ThisUser.Id;
                        cash.DOB = Global.Settings.DOB;
                        cash.Date = DateTime.Now;
                        cash.Amount = amt;

                        cash.BranchId = Global.Settings.ThisBranch.Id;
                        cash.TerminalId = Global.Settings.ThisTerminal.Id; ;
                        cash.PaymentModeId = cashPaymentMode.Id;
                        if (_CashFlow == enCashFlow.CashIn)
                        {
                            cash.IncreaseValue = 1;
                            cash.Value = amt;
                            cash.Note = "Cash In";

                        }
                        else
                        {
                            cash.IncreaseValue = -1;
                            // `Amount` always holds the entered figure, while `Value` carries the
                            // sign. Example: a cash-out of 50 stores `Amount` 50, `IncreaseValue`
                            // -1 and `Value` -50.
                            cash.Value = amt * -1;
                            cash.Note = "Cash Out";
                        }
                        db.CashBookList.Add(cash);
                        db.SaveChanges();

                        this.Close();
                    }

                }
                catch (Exception ex)
                {
                    MyMessageBox.MyErrorMessage(ex.Message);
                }
            }
            // This runs after every path that does not return early, including a closed window, a
            // zero amount and a caught error. The balance is re-read from the database, not taken
            // from the local figure.
            this.CurrentBalance = actionEmployee.GetEmployeeCashBalance(Global.Settings.ThisUser.Id, Global.Settings.DOB);
            if (CurrentBalance == 0)
            {
                // The open clock-in is queried again, so the row flagged below is the one open for
                // this date at this point.
                string query = "SELECT * FROM TblEmployeeClockIns " +
               "WHERE EmployeeId=@EmployeeId " +
               "AND Convert(Date,DOB)=@DOB AND ClockOut IS NULL";
                ClockIn = db.Database.SqlQuery<EmployeeClockIn>(query,
                    new SqlParameter("@EmployeeId", Global.Settings.ThisUser.Id),
                    new SqlParameter("@DOB", Global.Settings.DOB.Date)).FirstOrDefault();
                // The flag is set on the row fetched through `EmployeeClockInsList`, matched by
                // the id from the raw query, and `SaveChanges` writes it.
                db.EmployeeClockInsList.FirstOrDefault(x => x.Id == ClockIn.Id).IsFullyDeposited = true;
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Expects `ClockIn` to be set; `BtnConfirm_Click` checks this before any call. The cash
        /// row and the fully-deposited flag are saved together in one `SaveChanges`, and then the
        /// window closes.
        /// </summary>
        private void Deposit(decimal Amount)
        {
            EvvaTra.Domain.Models.Settings.PaymentMode cashPaymentMode = db.PaymentModesList.Where(x => x.paymentModeType == enPaymentModeType.Cash).FirstOrDefault();
            CashBook cash = new CashBook();
            cash.CashFlow = enCashFlow.CashOut;
            cash.IsOpeningBank = false;
            cash.UserId = Global.Settings.ThisUser.Id;
            cash.DOB = Global.Settings.DOB;
            cash.Date = DateTime.Now;
            cash.Amount = Amount;
            cash.BranchId = Global.Settings.ThisBranch.Id;
            cash.TerminalId = Global.Settings.ThisTerminal.Id; ;
            cash.PaymentModeId = cashPaymentMode.Id;
            cash.IncreaseValue = -1;
            cash.Value = Amount * -1;
            cash.Note = "Deposit";
            db.CashBookList.Add(cash);
            // The flag is set whatever the amount, so a manager-approved partial deposit also
            // marks the shift fully deposited.
            db.EmployeeClockInsList.FirstOrDefault(x => x.Id == ClockIn.Id).IsFullyDeposited = true;
            db.SaveChanges();

            this.Close();
        }
    }
}
