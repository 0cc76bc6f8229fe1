/*
 * Lets the logged-in, non-master user set a new numeric login PIN. The new PIN is stored encrypted
 * with `Class_StringCipher`. Before saving, it is refused if the user's code followed by the new
 * PIN equals another employee's code followed by their decrypted PIN.
 */
using CalmeVia.Common;
using EvvaTra.Domain;
using Public_Lib;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace CalmeVia.UserModule
{
    public partial class ChangePinWindow : Window
    {
        /// <summary>
        /// One cipher instance both decrypts other employees' PINs for the comparison and encrypts
        /// the new PIN.
        /// </summary>
        private Class_StringCipher ObjCipher = new Class_StringCipher();
        private DataContext db = new DataContext();

        public ChangePinWindow()
        {
            InitializeComponent();
            TxtUser.Text = "";
            // A master login or a missing user disables Save; `BtnSave_Click` also repeats this
            // check.
            if (Global.Settings.ThisUser == null || Global.Settings.IsMasterLogged)
            {
                MyMessageBox.MyErrorMessage("Invalid User!!!");
                BtnSave.IsEnabled = false;
                return;
            }

            TxtUser.Text = "User: " + Global.Settings.ThisUser.Name;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the new PIN is checked for blanks; the confirm box just has to equal it.
            if (string.IsNullOrWhiteSpace(TxtNewPassword.Password))
            {
                ShowError("Please fill in all fields.");
                return;
            }

            if (TxtNewPassword.Password != TxtConfirmPassword.Password)
            {
                ShowError("New PINs do not match!");
                return;
            }

            try
            {
                if (Global.Settings.ThisUser == null || Global.Settings.IsMasterLogged) return;

                // check pins set
                var thisUser = db.EmployeesList.FirstOrDefault(emp => emp.Id == Global.Settings.ThisUser.Id);
                // Logging in uses the code followed by the PIN, so the whole string is compared.
                // Example: code "12" with PIN "345" collides with code "123" with PIN "45",
                // because both give "12345".
                string tPin = thisUser.Code + TxtNewPassword.Password;
                string thatPin = "";

                // Every other employee's PIN is decrypted in turn, and the first collision stops
                // the save and puts focus back on the new PIN.
                foreach (var emp in db.EmployeesList.Where(x => x.Id != Global.Settings.ThisUser.Id))
                {
                    thatPin = emp.Code + ObjCipher.DecryptShort(emp.LoginPIN);
                    if (tPin == thatPin)
                    {
                        MyMessageBox.MyStopMessage("Try another pin code...");
                        TxtNewPassword.Focus();
                        TxtNewPassword.SelectAll();
                        return;
                    }
                }

                thisUser.LoginPIN = ObjCipher.EncryptShort(TxtNewPassword.Password);
                db.SaveChanges();
                MyMessageBox.MyInformation(
                    $"PIN Changed successfully.\nLog in with your code {thisUser.Code} followed by the new PIN.");
                this.Close();
            }
            catch (Exception ex)
            {
                ShowError("Error: " + ex.Message);
            }
        }

        private void ShowError(string msg)
        {
            LblErrorMessage.Text = msg;
            LblErrorMessage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any run of non-digit characters is rejected, so typed PINs contain only digits.
        /// </summary>
        private void NumberOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
