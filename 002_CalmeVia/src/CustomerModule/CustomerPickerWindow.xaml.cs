using EvvaTra.Domain.Models.Clients;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeVia.CustomerModule
{
    /// <summary>
    /// The customer list, search and editor as a dialog. With chooseNewCustomer = true a newly
    /// added customer is handed back to the caller right away.
    /// </summary>
    public partial class CustomerPickerWindow : Window
    {
        public CustomerPickerViewModel ViewModel { get; }

        public CustomerPickerWindow(Action<Client> onChosen, bool chooseNewCustomer = false)
        {
            InitializeComponent();

            ViewModel = new CustomerPickerViewModel(chooseNewCustomer);
            // Setting DialogResult closes the dialog; onChosen runs after that.
            ViewModel.CustomerChosen += client =>
            {
                DialogResult = true;
                onChosen?.Invoke(client);
            };
            this.DataContext = ViewModel;
            KeyboardControl.OnKeyPressAction = OnKeyboardKeyPress;

            // Tracked with handledEventsToo so any text box that gets focus becomes the on-screen
            // keyboard's target.
            void RememberFocus(object s, KeyboardFocusChangedEventArgs e)
            {
                if (e.NewFocus is TextBox box)
                    _keyboardTarget = box;
            }
            this.AddHandler(Keyboard.GotKeyboardFocusEvent, (KeyboardFocusChangedEventHandler)RememberFocus, true);

            this.Loaded += (s, e) => TxtSearch.Focus();

            // When "New Customer" puts a blank form in place, move the terminal keyboard to the most useful
            // empty field without disturbing a customer currently being edited.
            ViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(CustomerPickerViewModel.Editing) || !ViewModel.IsEditingNew)
                    return;

                // Deferred to Input priority so the new form's fields are bound and focusable
                // before focus moves.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // An empty phone number is entered first; otherwise the name.
                    var editableField = string.IsNullOrEmpty(ViewModel.Editing?.ContactNumber)
                        ? TxtPhone : TxtName;
                    editableField.Focus();
                    _keyboardTarget = editableField;
                }), System.Windows.Threading.DispatcherPriority.Input);
            };
        }

        TextBox _keyboardTarget;

        void OnKeyboardKeyPress(string key, bool capsLock)
        {
            // Before any text box has had focus, keys go to the search box.
            var box = _keyboardTarget ?? TxtSearch;
            var text = box.Text ?? "";

            switch (key)
            {
                case "CLEAR": text = ""; break;
                case "SPACE": text += " "; break;
                case "BACK SPACE":
                    if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    break;
                default:
                    // Any other key is appended as typed, upper or lower case by caps lock.
                    text += capsLock ? key.ToUpper() : key.ToLower();
                    break;
            }

            box.Text = text;
            // Caret moved to the end and focus restored, since tapping the on-screen keys can take
            // focus away from the box.
            box.CaretIndex = text.Length;
            box.Focus();
        }

        private void GridCustomers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel.Selected != null)
                ViewModel.Choose();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
