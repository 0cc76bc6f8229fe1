/*
 * A text console window: pressing Enter records the typed command in a history list and dispatches
 * it, and the result is appended to OutputBox. ProcessCommand matches commands case-insensitively.
 * It either answers in place or hands off to helpers that read or reopen the latest business date
 * or ask to confirm a restart or shutdown. One DataContext lives as long as the window, so the
 * date that openlastdob reads is the same tracked entity it saves.
 */
using EvvaTra.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CalmeVia.Common
{
    public partial class CommandWindow : Window
    {

        /// <summary>
        /// This context is kept for the window's life: ConfirmOpenLastDOB edits an entity loaded
        /// through it and saves through the same context.
        /// </summary>
        DataContext db = new DataContext();
        /// <summary>
        /// Each non-empty trimmed command is appended in the order typed, duplicates included.
        /// </summary>
        private List<string> commandHistory = new List<string>();
        public CommandWindow()
        {
            InitializeComponent();
        }
        private void CommandInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Blank or whitespace input is neither recorded nor run, but the box is still
                // cleared and the key is still marked handled.
                string inputCmd = CommandInput.Text.Trim();
                if (!string.IsNullOrEmpty(inputCmd))
                {
                    commandHistory.Add(inputCmd);
                    ProcessCommand(inputCmd);
                }
                CommandInput.Clear();
                e.Handled = true;
            }
        }

        private void ProcessCommand(string command)
        {
            // This is the reply for any text not matched below, e.g. "foo" prints "Unknown
            // command: foo".
            string response = "Unknown command: " + command;

            // Lower-casing makes "HELP" and "help" the same command, while the echoed line keeps
            // the casing as typed.
            switch (command.ToLower())
            {
                // Cases that return write their own output or none; only the cases that break
                // reach the shared echo at the end.
                case "currentdob":
                    GetCurrentDOB(command);
                    return;

                case "openlastdob":
                    ConfirmOpenLastDOB(command);
                    return;

                case "help":
                    response = "Available commands: help, clear, exit, date, time, restart, shutdown, currentdob, openlastdob";
                    break;




                // This clears and returns at once, so the clear command itself is not echoed.
                case "clear":
                    OutputBox.Items.Clear();
                    return;

                case "exit":
                    this.Close();
                    return;

                case "restart":
                    ConfirmRestart();
                    return;
                case "shutdown":
                    ConfirmExit();
                    return;

                case "date":
                    response = "Current Date: " + DateTime.Now.ToShortDateString();
                    break;

                case "time":
                    response = "Current Time: " + DateTime.Now.ToLongTimeString();
                    break;
            }

            // The command is echoed before its reply, then the list scrolls to the newest item so
            // the reply is in view.
            OutputBox.Items.Add("> " + command);
            OutputBox.Items.Add(response);
            OutputBox.ScrollIntoView(OutputBox.Items[OutputBox.Items.Count - 1]);
        }

        private void GetCurrentDOB(string cmd)
        {
            // The latest business date across all branches and terminals. If the table is empty
            // this gives null, and no date is reported.
            var DOB = db.BusinessDatesList.OrderByDescending(x => x.DOB).FirstOrDefault();

            string response = DOB == null
                ? "CurrentDOB: No business date found"
                : $"CurrentDOB: {DOB.DOB:dd-MMM-yyyy}, Status: {(DOB.IsClosed ? "Closed" : "Opened")}";

            OutputBox.Items.Add("> " + cmd);
            OutputBox.Items.Add(response);
            OutputBox.ScrollIntoView(OutputBox.Items[OutputBox.Items.Count - 1]);
        }

        private void ConfirmOpenLastDOB(string cmd)
        {
            var DOB = db.BusinessDatesList.OrderByDescending(x => x.DOB).FirstOrDefault();
            // If no business date exists, DOB is null and nothing is reopened.
            if (DOB == null)
            {
                OutputBox.Items.Add("> " + cmd);
                OutputBox.Items.Add("LastDOB: No business date found");
                return;
            }
            // Only a closed date is reopened; an open one is reported without a prompt.
            if (!DOB.IsClosed)
            {
                string alreadyOpenedResponse =
                    $"LastDOB: {DOB.DOB:dd-MMM-yyyy}, Already Opened";

                OutputBox.Items.Add("> " + cmd);
                OutputBox.Items.Add(alreadyOpenedResponse);
                return;
            }
            var result = ExMessageBox.Show(
                $"LastDOB is {DOB.DOB:dd-MMM-yyyy}.\nReopen?",
                "Confirm",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // Reopening resets both the closed flag and the close time before saving.
                    DOB.IsClosed = false;
                    DOB.CloseDateTime = null;

                    // An exception from the save is written to the output, and the window stays
                    // open.
                    db.SaveChanges();

                    string response =
                        $"LastDOB: {DOB.DOB:dd-MMM-yyyy}, Opened";

                    OutputBox.Items.Add("> " + cmd);
                    OutputBox.Items.Add(response);
                }
                catch (Exception ex)
                {
                    OutputBox.Items.Add("> " + cmd);
                    OutputBox.Items.Add(ex.Message);
                }
            }
            else
            {
                OutputBox.Items.Add("Open Last DOB Canceled.");
            }
        }

        private void ConfirmRestart()
        {
            var result = ExMessageBox.Show(
                "Are you sure you want to restart CalmeVia?",
                "Confirm Restart",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question
            );

            if (result == MessageBoxResult.Yes)
            {
                // Starts the program again once this copy has exited, and shuts this one down.
                SetupModule.ToolsViewModel.RestartApplication();
            }
            else
            {
                OutputBox.Items.Add("Restart canceled.");
            }
        }


        private void ConfirmExit()
        {
            var result = ExMessageBox.Show(
                          "Are you sure you want to Exit CalmeVia?",
                          "Confirm Exit",
                          MessageBoxButton.YesNo,
                          MessageBoxImage.Question
                      );

            if (result == MessageBoxResult.Yes)
            {
                // This ends the whole application, whereas exit closes only this window.
                Application.Current.Shutdown();
            }
            else
            {
                OutputBox.Items.Add("Exit canceled.");
            }
        }
    }
}
