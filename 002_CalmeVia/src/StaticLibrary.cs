/*
 * Shared helpers for the POS screens: splitting an amount by a tax template, formatting
 * clock-style times, manager approval and role permission checks, starting the Windows on-screen
 * keyboard, and reading version strings. IsAuthorized and Approve call each other. A missing
 * permission can be granted through a one-off manager approval, and that approval checks the
 * manager's role without opening the dialog again.
 */
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Settings;
using Public_Lib;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Objects;
using CalmeVia.Common;
using CalmeVia.Global;
using System;
using System.Linq;
using EvvaTra.MyEnums;
using System.Windows;
using System.Diagnostics;

namespace CalmeVia
{
    public static class StaticLibrary
    {
        /// <summary>
        /// Treats Amount as the net amount for Exclusive and as the gross amount for Inclusive. At
        /// a rate of 15, Exclusive 100 gives tax 15 and 115 after tax, while Inclusive 115 gives
        /// tax 115*15/115 = 15 and 100 before tax. Other tax types leave the amount fields unset.
        /// </summary>
        public static TaxObject GetTaxOfItem(TaxTemplate TaxTemplateEntity, decimal Amount)
        {
            TaxObject taxObject=new TaxObject();
            enTaxType TaxType = TaxTemplateEntity.TaxType;

            taxObject.TaxId = TaxTemplateEntity.Id;
            taxObject.TaxName = TaxTemplateEntity.Name;
            taxObject.TaxType = TaxType;
            taxObject.TaxRate = TaxTemplateEntity.TaxRate;

            if (TaxType == enTaxType.NoTax)
            {
                taxObject.AmountBeforeTax = Amount;
                taxObject.AmountAfterTax = Amount;
                taxObject.TaxAmount = 0;
            }
            else if (TaxType == enTaxType.Exclusive)
            {
                taxObject.AmountBeforeTax = Amount;
                taxObject.TaxAmount = (Amount * taxObject.TaxRate) / 100;
                taxObject.AmountAfterTax = Amount + taxObject.TaxAmount;
            }
            else if (TaxType == enTaxType.Inclusive)
            {
                taxObject.AmountAfterTax = Amount;
                taxObject.TaxAmount = Amount * taxObject.TaxRate / (taxObject.TaxRate + 100);
                taxObject.AmountBeforeTax = Amount * 100 / (taxObject.TaxRate + 100);
            }
            return taxObject;
        }


        /// <summary>
        /// Pads a part to two characters only when its string has one character. So 7, 5, 3 gives
        /// 07:05:03, while 123 or -5 stay as they are.
        /// </summary>
        public static string FormatTime(int hr, int min, int sec)
        {
            string hour = hr.ToString();
            string minutes = min.ToString();
            string seconds=sec.ToString();
            if (hour.Length == 1)
            {
                hour = "0" + hour;
            }

            if (minutes.Length == 1)
            {
                minutes = "0" + minutes;
            }

            if (seconds.Length == 1)
            {
                seconds = "0" + seconds;
            }

            return hour + ":" + minutes+":"+ seconds;
        }

        public static bool Approve(string Action)
        {
            AuthorizationWindow win = new AuthorizationWindow();
            if (win.ShowDialog() == true)
            {
                DataContext db = new DataContext();
                Class_StringCipher cipher = new Class_StringCipher();
                int UserRoleId = 0;
                string ManagerKey = win.ManagerKey;
                // An empty or "0" key is refused before any lookup, and a master key is accepted
                // without a role check.
                if (ManagerKey == "" || ManagerKey=="0") { return false; }
                if (StaticFunctions.IsMasterLoggin(ManagerKey)) { return true; }
                foreach (Employee employeeEntity in db.EmployeesList.Where(x => x.IsActive == true && x.IsUser == true))
                {
                    // The key is the employee code followed by the decrypted PIN, so code 12 and
                    // PIN 3456 give 123456. The first active user that matches supplies the role.
                    if((employeeEntity.Code+cipher.DecryptShort(employeeEntity.LoginPIN))==ManagerKey)
                    {
                        UserRoleId = employeeEntity.UserRoleId;
                        break;
                    }
                }
                // With no match the role id stays 0 and is checked as it is.
                return IsAuthorized(UserRoleId,Action,false);
            }
            return false;
        }

        public static bool IsAuthorized(int UserRoleId, string Action, bool DoApprove = true)
        {
            bool granted;
            if (UserRoleId < 1)
            {
                granted = false;
            }
            try
            {
                // Action names match regardless of case. Single throws when no row or more than
                // one row matches, and the catch turns that into a denial.
                granted = new DataContext().PermissionsList
                    .Single(x => x.UserRoleId == UserRoleId && x.Action.ToUpper() == Action.ToUpper())
                    .Value;
            }
            catch (Exception)
            {
                granted = false;
            }

            // Without the permission a manager may approve this action once.
            // Approve passes DoApprove=false so it does not prompt again.
            return granted || (DoApprove && Approve(Action));
        }


        public static void ShowOnScreenKeyboard()
        {
            try
            {
                var filepath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.System), "osk.exe");
                Process.Start(filepath);
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception that carries only the original message.
                throw new Exception(ex.Message);
            }

        }

        public static string GetAssemblyVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public static string ProductName => "CalmeVia " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major;

        public static string GetAssemblyFileVersion()
        {
            // Reads the file version resource of the assembly file, which can differ from the
            // assembly version above.
            return FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        }
    }
}
