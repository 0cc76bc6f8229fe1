/*
 * Seeds a database with its minimum starting records: an "Admin" console role with full rights, an
 * "Admin" user role, and one employee who may sign in to the console. ActionApp derives from
 * DataContext, so it works directly on the inherited role and employee collections and on
 * SaveChanges. OptimizeDB is the only public entry point. It calls FillDefaultDatabaseRecords,
 * which fills the role tables first and saves them, then adds the employee that points at those
 * roles; OptimizeDB then saves again so the employee is stored. Each step runs only when its table
 * has nothing suitable, so calling OptimizeDB repeatedly adds nothing after the first run.
 */
using EvvaTra.Domain.Models.Employees;
using EvvaTra.MyEnums;
using Public_Lib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvaTra.Domain.Actions
{
    /// <summary>
    /// Deriving from DataContext lets the seeding code use ConsoleUserRolesList, UserRolesList,
    /// EmployeesList and SaveChanges as its own members. The context's lifetime therefore belongs
    /// to whoever creates the ActionApp.
    /// </summary>
    public class ActionApp : DataContext
    {
        /// <summary>
        /// Each instance gets its own Class_StringCipher. Here it is used only to turn the seeded
        /// employee's starting PIN into the stored LoginPIN form.
        /// </summary>
        Class_StringCipher cipher = new Class_StringCipher();

        /// <summary>
        /// Lists 26 pages across the Masters, Accounts, Purchases, InventoryMasters, PointOfSales,
        /// Ledgers and Reports modules, with View, Add, Modify, Remove and Print all set to true.
        /// It becomes the permission set of the seeded "Admin" console role. A page missing from
        /// this list gets no entry in that role.
        /// </summary>
        List<ConsolePermission> FullPermissions = new List<ConsolePermission>
        {
            #region FullPermissions

            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Employee,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Clients,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Allowances,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.TaxTemplate,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Company,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.UserRole,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.PrintTemplate,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Quantity,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Price,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Area,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.PaymentTerms,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Accounts, ConsoleAppPage = enConsoleAppPage.Account,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Accounts, ConsoleAppPage = enConsoleAppPage.AccountCategory,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Accounts, ConsoleAppPage = enConsoleAppPage.AccountStatement,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Purchases, ConsoleAppPage = enConsoleAppPage.PurchaseInvoice,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.InventoryMasters, ConsoleAppPage = enConsoleAppPage.InventoryItem,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.InventoryMasters, ConsoleAppPage = enConsoleAppPage.InventoryItemGroup,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.InventoryMasters, ConsoleAppPage = enConsoleAppPage.Firm,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.POSInvoice,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.NonFiscalRetail,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.NonFiscalCredit,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.POSCashMovement,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Ledgers, ConsoleAppPage = enConsoleAppPage.Ledger,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Ledgers, ConsoleAppPage = enConsoleAppPage.Ledger_Reconcile,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Reports, ConsoleAppPage = enConsoleAppPage.POSReports,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Reports, ConsoleAppPage = enConsoleAppPage.SalesReports,ViewPermission=true,AddPermission=true,ModifyPermission=true,RemovePermission=true,PrintPermission=true },

            #endregion
        };
        /// <summary>
        /// Covers the same 26 module and page pairs in the same order as FullPermissions, but only
        /// ViewPermission is true and the other four flags are false. A page added to one list has
        /// to be added to the other to keep them matching.
        /// </summary>
        List<ConsolePermission> ViewPermissions = new List<ConsolePermission>
        {
            #region ViewPermissions

            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Employee,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Clients,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Allowances,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.TaxTemplate,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Company,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.UserRole,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.PrintTemplate,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Quantity,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Price,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.Area,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Masters, ConsoleAppPage = enConsoleAppPage.PaymentTerms,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Accounts, ConsoleAppPage = enConsoleAppPage.Account,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Accounts, ConsoleAppPage = enConsoleAppPage.AccountCategory,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Accounts, ConsoleAppPage = enConsoleAppPage.AccountStatement,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Purchases, ConsoleAppPage = enConsoleAppPage.PurchaseInvoice,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.InventoryMasters, ConsoleAppPage = enConsoleAppPage.InventoryItem,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false},
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.InventoryMasters, ConsoleAppPage = enConsoleAppPage.InventoryItemGroup,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.InventoryMasters, ConsoleAppPage = enConsoleAppPage.Firm,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.POSInvoice,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.NonFiscalRetail,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.NonFiscalCredit,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.PointOfSales, ConsoleAppPage = enConsoleAppPage.POSCashMovement,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Ledgers, ConsoleAppPage = enConsoleAppPage.Ledger,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Ledgers, ConsoleAppPage = enConsoleAppPage.Ledger_Reconcile,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Reports, ConsoleAppPage = enConsoleAppPage.POSReports,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },
            new ConsolePermission{ ConsoleAppModule = enConsoleAppModule.Reports, ConsoleAppPage = enConsoleAppPage.SalesReports,ViewPermission=true,AddPermission=false,ModifyPermission=false,RemovePermission=false,PrintPermission=false },

            #endregion
        };


        /// <summary>
        /// Public entry for seeding. It is safe to call on every start-up because each seeding step
        /// first checks whether its records already exist.
        /// </summary>
        public void OptimizeDB()
        {
            // Any failure from the seeding or from either save ends up at the single catch below.
            try
            {
                // Adds the missing default roles and saves them, then queues the default employee
                // if none has console access.
                FillDefaultDatabaseRecords();
                // This save is needed for the employee queued at the end of
                // FillDefaultDatabaseRecords. Without it, that employee would stay unsaved,
                // because the earlier save inside the method runs before the employee is added.
                SaveChanges();
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the original message text.
                // The original exception type and inner exception are not attached, so callers
                // cannot catch on a more specific type.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// The order matters. Roles are seeded and saved first, then the employee step reads those
        /// roles back to get the Id values it links to.
        /// </summary>
        void FillDefaultDatabaseRecords()
        {
            #region FillDefaultDatabaseRecords

            #region User Roles
            // Count() < 1 means the table is empty. If any console role already exists, even one
            // not named "Admin", nothing is added here.
            if (ConsoleUserRolesList.Count() < 1)
            {
                // The role is named "Admin" because the employee step below looks up its console
                // role by exactly that name.
                ConsoleUserRolesList.Add(new ConsoleUserRole { Name = "Admin", ConsolePermissions = FullPermissions, IsActive = true });
            }
            // This check is separate from the console role check. Each table is seeded on its own,
            // so one can be filled while the other is already populated.
            if (UserRolesList.Count() < 1)
            {
                // The web-side role is created with Permissions set to null, unlike the console
                // role, which gets the full list.
                UserRolesList.Add(new UserRole { Name = "Admin", Permissions = null, IsActive = true });
            }

            // Saves the roles before the employee step reads them back with FirstOrDefault and
            // takes their Id values to link the new employee.
            SaveChanges();
            #endregion
            #region Employees
            // Seeding here depends on whether any employee has AllowConsoleAccess, not on whether
            // a "WebAdmin" record exists. For example, with 3 employees and none allowed on the
            // console, one more is added. With even 1 allowed, nothing is added.
            if (EmployeesList.FirstOrDefault(x=>x.AllowConsoleAccess)==null)
            {
                // Takes the first user role of any name, which need not be the "Admin" role seeded
                // above. If UserRolesList is empty at this point, UserRole is null and reading
                // UserRole.Id below throws.
                var UserRole = UserRolesList.FirstOrDefault();
                // Matches by the exact name "Admin". If console roles exist but none has that
                // name, this returns null and ConsoleUserRole.Id below throws. OptimizeDB then
                // rethrows that as a plain Exception.
                var ConsoleUserRole = ConsoleUserRolesList.FirstOrDefault(x => x.Name == "Admin");
                // Default account with console access. Its starting PIN is random and known to no
                // one, so the account is used only after a PIN is set for it in Setup. The PIN is
                // stored in the form produced by cipher.EncryptShort, so any check against
                // LoginPIN must compare values in that same form.
                EmployeesList.Add(new Employee
                {
                    IsActive = true,AllowConsoleAccess=true, Name = "WebAdmin", Address = "NA", Code = "WA",
                    UserRoleId = UserRole.Id,ConsoleUserRoleId=ConsoleUserRole.Id,IsUser=true,
                    LoginPIN=cipher.EncryptShort(Guid.NewGuid().ToString("N")),
                });
            }
            #endregion
            #endregion
        }
    }
}
