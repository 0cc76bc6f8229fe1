/*
 * Shows a two-choice dialog that records whether the user chose to save or to save and print, then
 * closes with a true DialogResult; the caller reads DialogAction after ShowDialog returns.
 */
using EvvaTra.MyEnums;
using System.Windows;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for ConfirmPrintWindow.xaml
    /// </summary>
    public partial class ConfirmPrintWindow : Window
    {
        /// <summary>
        /// defaultConstructor
        /// </summary>
        public ConfirmPrintWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// enDialogAction property
        /// </summary>
        public enDialogAction DialogAction { get; set; }

        private void BtnSaveClick(object sender, RoutedEventArgs e)
        {
            DialogAction = enDialogAction.Save;
            // Setting DialogResult before Close makes ShowDialog return true, so callers can tell
            // a choice from closing the window by other means.
            DialogResult = true;
            this.Close();
        }

        private void BtnSavePrintClick(object sender, RoutedEventArgs e)
        {
            DialogAction = enDialogAction.SaveAndPrint;
            DialogResult = true;
            this.Close();
        }


    }
}
