/*
 * Main window that hosts the login control and the entity layout control in two grids, whose
 * visibility is switched by the shared ShellViewModel. After a login it checks a cloud sync stamp
 * in the database and reloads the global data only when the stamp has changed since it was last
 * seen. It then fills the user label, loads the layouts and shows the licence alert. Ctrl+F is
 * forwarded to the layout's item search.
 */
using CalmeVia.Common;
using Public_Lib;
using CalmeVia.POSModule;
using CalmeVia.UserModule;
using CalmeVia.Global;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalmeVia
{
    /// <summary>
    /// Interaction logic for ShellWindow.xaml
    /// </summary>
    public partial class ShellWindow : Window
    {
        private ShellViewModel viewModel;
        private EntityLayoutWindow entityLayoutWindow;
        /// <summary>
        /// Static, so the last seen stamp lasts across logins and window instances. Null means no
        /// check has run yet.
        /// </summary>
        private static string cloudMastersSeen;

        public ShellWindow()
        {
            InitializeComponent();
            viewModel = new ShellViewModel();
            this.DataContext = viewModel;
            // Publishes this window through Global.Windows so that other code can reach the shell.
            Global.Windows.shellWindow = this;
            GridLoginWindow.Children.Clear();
            // The login control gets this window's view model and calls ExecuteOnSuccessfullLogin
            // back after a successful login.
            LoginWindow loginWindow = new LoginWindow(viewModel, ExecuteOnSuccessfullLogin);
            GridLoginWindow.Children.Add(loginWindow);

            GridMainWindow.Children.Clear();
            entityLayoutWindow = new EntityLayoutWindow(viewModel);
            GridMainWindow.Children.Add(entityLayoutWindow);

            // Ctrl+F opens the item search.
            this.PreviewKeyDown += ShellWindow_PreviewKeyDown;
        }

        private void ShellWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Needs Control alone, so Ctrl+Shift+F does not trigger the search.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.F && entityLayoutWindow != null)
            {
                entityLayoutWindow.TriggerItemSearch();
            }
        }

        void ExecuteOnSuccessfullLogin()
        {
            // Pick up any master data changes published through the cloud.
            ReloadIfCloudChangedMasters();

            // Refresh the header user name now that the user is known.
            if (Settings.ThisUser != null)
                entityLayoutWindow.StatusBtnUser.Content = "User: " + Settings.ThisUser.Name;

            // Layouts load after the possible reload above, so they use the refreshed global data.
            entityLayoutWindow.LoadEntityLayouts();
            Licensing.LicenceManager.ShowLoginAlert(this);
        }

        // Reloads the global data when the MasterChangedUtc stamp in
        // TblCloudSyncState differs from the one seen before.
        private static void ReloadIfCloudChangedMasters()
        {
            try
            {
                string current;
                using (var context = new EvvaTra.Domain.DataContext())
                {
                    // Returns NULL when the sync table does not exist, so a database without cloud
                    // sync does not throw here.
                    current = context.Database.SqlQuery<string>(
                        "IF OBJECT_ID(N'dbo.TblCloudSyncState', N'U') IS NOT NULL " +
                        "SELECT [Value] FROM dbo.TblCloudSyncState WHERE [Key] = 'MasterChangedUtc' " +
                        "ELSE SELECT CAST(NULL AS nvarchar(max))").FirstOrDefault();
                }

                // The first check only records a baseline and does no reload. A null stamp is
                // stored as an empty string, so the field is no longer null after this.
                if (cloudMastersSeen == null)
                {
                    cloudMastersSeen = current ?? "";
                    return;
                }

                // Example: with a stored stamp of A, a current stamp of A or an empty one does
                // nothing, while a current stamp of B stores B and reloads.
                if (string.IsNullOrEmpty(current) || current == cloudMastersSeen)
                    return;

                cloudMastersSeen = current;
                Common.App.ReloadGlobalData();
            }
            catch (Exception)
            {
                // Cloud link may be off; keep what is loaded.
            }
        }
    }
}
