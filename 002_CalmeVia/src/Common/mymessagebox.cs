/*
 * Wraps the styled dialogue in shortcut methods that supply a default title and icon per message
 * kind, and turns the Yes/No answer into a Windows Forms DialogResult. A default title is used
 * only when the given one is exactly empty; a null title passes through and the dialogue shows its
 * own fallback.
 */
using System.Windows;
using System.Windows.Forms;

namespace CalmeVia.Common
{
    public static class MyMessageBox
    {
        /// <summary>
        /// Any answer but Yes, including Escape or closing the window, becomes No.
        /// </summary>
        public static DialogResult MyQuestion (string question, string title = "")
        {
            var result = ExMessageBox.Show(question, title == "" ? "Question" : title, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes ? DialogResult.Yes : DialogResult.No;
        }

        public static void MyErrorMessage (string errorMessage,string title="")
        {
            // Logged before showing, unlike MyStopMessage, which shows the same icon without
            // logging.
            Logger.Error(errorMessage);
            ExMessageBox.Show(errorMessage, title == "" ? "Error" : title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void MyInformation (string Message,string title = "")
        {
            ExMessageBox.Show(Message, title == "" ? "Information" : title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void MyWarning(string Message, string title = "")
        {
            ExMessageBox.Show(Message, title == "" ? "Warning" : title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void MyExclamation(string Message, string title = "")
        {
            ExMessageBox.Show(Message, title == "" ? "Attention" : title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void MyStopMessage (string Message, string title = "")
        {
            ExMessageBox.Show(Message, title == "" ? "Not possible" : title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
