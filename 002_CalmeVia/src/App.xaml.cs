/*
 * Starts the WPF application. It hooks up exception logging, registers input helpers and uses a
 * named mutex to refuse a second running copy. It then moves a splash screen through config
 * migration, database checks, settings load and licence setup before it opens ShellWindow. All
 * these steps share one try, so a failure in any of them is logged, shown to the user and shuts
 * the application down. The mutex is held while the process runs and is released in OnExit.
 */
using System;
using System.Windows;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using CalmeVia.Common;
using CalmeVia.Global;
using Logger = CalmeVia.Common.Logger;

namespace CalmeVia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field so that the named mutex stays owned for as long as the process
        /// runs.
        /// </summary>
        private static System.Threading.Mutex _mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Registered first so that failures in every later startup step reach the logger.
            RegisterGlobalExceptionHandlers();
            CalmeVia.Common.TouchKeyboard.Register();
            CalmeVia.Common.PendingEditCommit.Register();
            Logger.Info("Application starting");

            var appName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            bool createdNew;
            // The mutex is named after the assembly, so another running instance that already
            // holds that name makes createdNew false.
            _mutex = new System.Threading.Mutex(true, appName, out createdNew);
            if (!createdNew)
            {
                ExMessageBox.Show("CalmeVia is already running on this computer.", "CalmeVia", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Ends the process at once with code 0 and skips the rest of startup.
                Environment.Exit(0);
            }

            // Paint a splash and run startup in steps before showing POS.
            var splash = new LoadingScreen();
            splash.Show();
            splash.SetStatus("Starting...", 5);

            try
            {
                // Migrate a legacy configuration before the database is used.
                var migrated = LegacyConfigMigration.Run();
                // A non-null return is a message to show the user, and startup carries on after
                // it.
                if (migrated != null)
                    ExMessageBox.Show(migrated, "CalmeVia", MessageBoxButton.OK, MessageBoxImage.Warning);

                splash.SetStatus("Checking the database...", 20);
                DatabaseStartup.Run();

                splash.SetStatus("Loading settings and menu...", 55);
                Common.App.InitializeApp();

                splash.SetStatus("Checking the licence...", 80);
                // Throws if ThisBranch or ThisTerminal is still null, and that exception lands in
                // the catch below.
                Licensing.LicenceManager.Initialize(
                    Settings.ThisBranch.Id,
                    Settings.ThisTerminal.Id);

                splash.SetStatus("Opening CalmeVia...", 85);
                ShellWindow _shellWindow = new ShellWindow();
                _shellWindow.Show();

                splash.SetStatus("Ready", 100);
                splash.Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Startup failed");
                ExMessageBox.Show(ex.Message, "CalmeVia could not start", MessageBoxButton.OK, MessageBoxImage.Error);
                // Shutdown lets OnExit run, which releases the mutex taken above.
                Application.Current.Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Info("Application exiting");
            _mutex?.ReleaseMutex();
            base.OnExit(e);
        }

        private void RegisterGlobalExceptionHandlers()
        {
            DispatcherUnhandledException += (s, args) =>
            {
                Logger.Error(args.Exception, "Unhandled UI exception");
                ExMessageBox.Show(
                    "An unexpected error occurred:\n" + args.Exception.Message
                    + "\n\nDetails were saved to the log folder:\n" + Logger.LogDirectory,
                    "CalmeVia", MessageBoxButton.OK, MessageBoxImage.Error);
                // Marking the exception handled keeps the application running after a UI-thread
                // exception.
                args.Handled = true;
            };

            AppDomain.CurrentDomain.UnhandledException += (s, args) =>
            {
                // Only logs the error. An ExceptionObject that is not an Exception is passed to
                // the logger as null.
                Logger.Error(args.ExceptionObject as Exception,
                    "Unhandled background exception (terminating=" + args.IsTerminating + ")");
            };

            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, args) =>
            {
                Logger.Error(args.Exception, "Unobserved task exception");
                // Marks the exception observed so that the runtime does not escalate it.
                args.SetObserved();
            };
        }
    }
}
