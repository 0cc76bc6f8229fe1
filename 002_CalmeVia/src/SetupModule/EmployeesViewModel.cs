/*
 * Backs the employee setup screen on top of the generic master view model. It supplies the
 * employee query, search, defaults, validation and save and delete hooks. The login PIN is never
 * edited on the entity directly: the screen binds to NewPin, and Validate checks it against the
 * stored encrypted PINs of this and the other users. BeforeSave then encrypts it into LoginPIN and
 * clears it, so validation has to run before BeforeSave. Roles is filled by LoadLookups and must
 * be loaded before CreateNew picks a default role.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CalmeVia.Global;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.MyEnums;
using Public_Lib;

namespace CalmeVia.SetupModule
{
    public class EmployeesViewModel : MasterViewModel<Employee>
    {
        /// <summary>
        /// One cipher instance both encrypts a new PIN in BeforeSave and decrypts stored PINs
        /// during validation.
        /// </summary>
        private readonly Class_StringCipher _cipher = new Class_StringCipher();
        /// <summary>
        /// Clear-text PIN typed on screen, where empty means keep the current stored PIN; it is
        /// reset when the selection changes and after each save.
        /// </summary>
        private string _newPin;

        public Array EmployeeTypes { get; } = Enum.GetValues(typeof(enEmployeeType));
        public List<UserRole> Roles { get; private set; }

        public override string Title => "Employees";
        protected override string ItemTypeName => "employee";

        public string NewPin
        {
            get { return _newPin; }
            set { _newPin = value; OnPropertyChanged("NewPin"); }
        }

        public string PinHint
        {
            get
            {
                if (SelectedItem == null)
                    return "";
                if (IsNew || string.IsNullOrEmpty(SelectedItem.LoginPIN))
                    return "Login PIN (digits) - required for users";
                return "New login PIN (leave empty to keep the current one)";
            }
        }

        /// <summary>
        /// Sorted by name, so the first role here becomes the default role of a new employee in
        /// CreateNew.
        /// </summary>
        protected override void LoadLookups(EvvaTra.Domain.DataContext db)
        {
            Roles = db.UserRolesList.OrderBy(x => x.Name).ToList();
            OnPropertyChanged("Roles");
        }

        protected override IQueryable<Employee> Query(EvvaTra.Domain.DataContext db)
        {
            return db.EmployeesList.Include(x => x.UserRole).OrderBy(x => x.Code);
        }

        protected override int GetId(Employee item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(Employee item)
        {
            return item.Name;
        }

        protected override bool MatchesSearch(Employee item, string text)
        {
            // Case-insensitive substring match on name, code or contact number; null fields count
            // as empty, and an empty search text matches every employee because IndexOf of an
            // empty string returns 0.
            return (item.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.Code ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.ContactNumber ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override Employee CreateNew()
        {
            // The next code is one above the highest numeric code, and non-numeric codes count as
            // 0; codes are parsed in memory because int.TryParse cannot run inside the database
            // query. Example: codes "7", "A12" and "15" give 7, 0 and 15, so the new code is "16";
            // an empty table gives "1".
            int nextCode = Db.EmployeesList.Select(x => x.Code).ToList().Select(c =>
            {
                int n;
                return int.TryParse(c, out n) ? n : 0;
            }).DefaultIfEmpty(0).Max() + 1;

            // New employees default to active users with the first role by name, or role id 0 when
            // no role exists, which Validate then rejects.
            return new Employee
            {
                Code = nextCode.ToString(),
                IsActive = true,
                IsUser = true,
                EmployeeType = enEmployeeType.Default,
                UserRoleId = Roles.FirstOrDefault() == null ? 0 : Roles.FirstOrDefault().Id
            };
        }

        protected override void OnSelectedItemChanged()
        {
            // Drops any PIN typed for the previously selected employee so it cannot be saved onto
            // the new selection.
            NewPin = "";
            OnPropertyChanged("PinHint");
        }

        protected override string Validate(Employee item)
        {
            if (string.IsNullOrWhiteSpace(item.Code)) return "Enter an employee code.";
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";

            // The trimmed values are compared because BeforeSave stores code and name trimmed.
            string code = item.Code.Trim();
            string name = item.Name.Trim();
            if (Db.EmployeesList.Any(x => x.Id != item.Id && x.Code == code))
                return "Another employee already uses this code.";
            if (Db.EmployeesList.Any(x => x.Id != item.Id && x.Name == name))
                return "Another employee already uses this name.";
            if (item.UserRoleId < 1)
                return "Select a user role (add one in User Roles).";

            // Only digits are accepted; a PIN with any other character is refused before any
            // length check.
            string newPin = (NewPin ?? "").Trim();
            if (newPin.Length > 0 && !newPin.All(char.IsDigit))
                return "The PIN can only contain digits (it is typed on the login keypad).";

            // The login PIN is unique as "Code + PIN" across users: the code and the PIN
            // are joined without a separator, so the whole login has to identify one user.
            if (item.IsUser)
            {
                // A stored PIN that cannot be decrypted counts as no PIN, so the user then has to
                // enter a new one.
                bool hasCurrentPin = !string.IsNullOrEmpty(item.LoginPIN) && !string.IsNullOrEmpty(SafeDecrypt(item.LoginPIN));

                if (newPin.Length == 0)
                {
                    if (IsNew || !hasCurrentPin)
                        return "Enter a login PIN for this user.";
                }
                // The length rule applies only to a newly typed PIN; a kept stored PIN is not
                // checked again.
                if (newPin.Length > 0 && newPin.Length < 3)
                    return "Use a PIN of at least 3 digits.";

                string finalPin = newPin.Length > 0 ? newPin : SafeDecrypt(item.LoginPIN);
                // Example: code "12" with PIN "345" gives "12345", the same key as code "123" with
                // PIN "45", so the second of these users to be saved is refused.
                string loginKey = code + finalPin;
                // Each other user's PIN is decrypted in memory, since the encrypted values cannot
                // be compared inside the query.
                foreach (Employee other in Db.EmployeesList.Where(x => x.Id != item.Id && x.IsUser).ToList())
                {
                    if (other.Code + SafeDecrypt(other.LoginPIN) == loginKey)
                        return "This Code + PIN combination is already the login of another user. Choose another PIN.";
                }
            }

            // You cannot deactivate yourself.
            if (!IsNew && item.Id == Settings.ThisUser?.Id && !item.IsActive)
                return "You cannot deactivate the user you are logged in as.";

            return null;
        }

        /// <summary>
        /// Returns the clear PIN, or empty for null or empty input, a null result or any exception
        /// from the cipher, so a stored value that cannot be decrypted reads as no PIN instead of
        /// failing validation.
        /// </summary>
        private string SafeDecrypt(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted))
                return "";
            try
            {
                return _cipher.DecryptShort(encrypted) ?? "";
            }
            catch
            {
                return "";
            }
        }

        protected override void BeforeSave(Employee item, bool isNew)
        {
            // Relies on Validate having refused a blank code or name; Trim would throw on null.
            item.Code = item.Code.Trim();
            item.Name = item.Name.Trim();

            string newPin = (NewPin ?? "").Trim();
            // Only a typed PIN replaces LoginPIN; with an empty NewPin the stored encrypted value
            // stays as it is.
            if (newPin.Length > 0)
                item.LoginPIN = _cipher.EncryptShort(newPin); // never stored in clear text

            NewPin = "";
        }

        protected override void BeforeDelete(Employee item)
        {
            // Refused through SetupRuleException, as are deletions of employees that have history.
            if (item.Id == Settings.ThisUser?.Id)
                throw new SetupRuleException("You cannot delete the user you are logged in as.");

            // Payments, cash movements, clock-ins and deliveries are the employee's history:
            // a real deletion would leave them pointing at nothing, so it is refused.
            int employeeId = item.Id;
            // A single row in any of these four tables that refers to the employee blocks the
            // deletion.
            if (Db.PaymentsList.Any(x => x.UserId == employeeId)
                || Db.CashBookList.Any(x => x.UserId == employeeId)
                || Db.EmployeeClockInsList.Any(x => x.EmployeeId == employeeId)
                || Db.TicketsList.Any(x => x.DriverId == employeeId))
            {
                throw new SetupRuleException("'" + item.Name + "' has payments, clock-ins or deliveries in the history. Untick 'Active' instead of deleting.");
            }

            // The branch assignments go with the employee.
            item.Branchs.Clear();
        }
    }
}
