/*
 * Clocks an employee in for the current business date and can record an opening cash float. If the
 * employee already has an open clock-in in the date range, the dialog just returns true. Otherwise
 * the next shift number is the highest closed shift that day plus one. It adds an
 * `EmployeeClockIn` row and, for a nonzero float, a `CashBook` "Starting Bank" row with the same
 * shift number, then saves both in one `SaveChanges`.
 */
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Settings;
using System;
using System.Linq;
using System.Windows;

namespace CalmeVia.UserModule
{
    public partial class ClockInWindow : Window
    {
        private Employee __employee;
        private BigKeyPad bigKeyPad;

        public ClockInWindow(Employee employee)
        {
            InitializeComponent();

            bigKeyPad = new BigKeyPad(null, false, true, "OK");
            GridKeyPad.Children.Clear();
            GridKeyPad.Children.Add(bigKeyPad);

            __employee = employee;
            // Reads `UserRole.Name`, so the employee passed in must have its role loaded.
            LbEmpDetails.Content = "Code: " + __employee.Code + "\nEmployee: " + __employee.Name +
                                   "\nRole: " + __employee.UserRole.Name;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        private void BtnClockIn_Click(object sender, RoutedEventArgs e)
        {
            // The amount entered on the keypad is the opening float; zero means no starting-bank
            // row is written.
            decimal amt = bigKeyPad.KeyValue;
            var db = new DataContext();
            var dobFrom = DobWindow.From(Global.Settings.DOB);
            var dobTo = DobWindow.To(Global.Settings.DOB);

            // An existing open shift counts as a successful clock-in, so nothing new is written.
            if (db.EmployeeClockInsList.Where(x => x.EmployeeId == __employee.Id && x.DOB >= dobFrom && x.DOB <= dobTo && x.ClockOut == null).Count() > 0)
            {
                DialogResult = true;
                return;
            }
            var cash = db.PaymentModesList.Where(x => x.paymentModeType == EvvaTra.MyEnums.enPaymentModeType.Cash).FirstOrDefault();
            int nextshift;
            var closedShifts = db.EmployeeClockInsList.Where(x => x.EmployeeId == __employee.Id && x.DOB >= dobFrom && x.DOB <= dobTo && x.ClockOut != null);
            // `closedShifts` is a query and is never null in practice; with no closed shifts that
            // day, numbering starts at 1.
            if (closedShifts == null || closedShifts.Count() < 1)
            {
                nextshift = 1;
            }
            else
            {
                // Example: with closed shifts 1 and 2, the new shift is 3.
                nextshift = closedShifts.Max(x => x.ShiftId)+1;
            }
            // The opening float is booked as cash in with `IsOpeningBank` set and a positive
            // `Value`, tied to the new shift.
            if (amt != 0)
                db.CashBookList.Add(new CashBook()
                {
                    CashFlow = EvvaTra.MyEnums.enCashFlow.CashIn,
                    IsOpeningBank = true,
                    UserId = __employee.Id,
                    ShiftId = nextshift,
                    DOB = Global.Settings.DOB,
                    Date = DateTime.Now,
                    IncreaseValue = 1,
                    Amount = amt,
                    Value = amt,
                    BranchId = Global.Settings.ThisBranch.Id,
                    TerminalId = Global.Settings.ThisTerminal.Id,
                    PaymentModeId = cash.Id,
                    Note = "Starting Bank"
                });
            db.EmployeeClockInsList.Add(new EmployeeClockIn()
            {
                EmployeeId = __employee.Id,
                ShiftId = nextshift,
                BranchId = Global.Settings.ThisBranch.Id,
                DOB = Global.Settings.DOB,
                ClockIn = DateTime.Now,
                IsFullyDeposited = false
            });
            db.SaveChanges();
            DialogResult = true;
        }
    }
}
