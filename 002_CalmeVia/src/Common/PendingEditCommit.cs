using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace CalmeVia.Common
{
    /// <summary>
    /// Keypad buttons that are not focusable leave focus, and the uncommitted text,
    /// on whichever TextBox the keypad acts on, so code reading that property's
    /// binding source sees a stale value. Focusable buttons flush the edit through
    /// LostFocus as a side effect; this pushes the pending text to its binding
    /// source explicitly. Works for templated TextBoxes too (walks up the
    /// template parents looking for a dirty binding expression).
    /// </summary>
    public static class PendingEditCommit
    {
        /// <summary>
        /// Guards against attaching the class handler twice; RegisterClassHandler has no removal,
        /// so a second call would run every commit twice per click.
        /// </summary>
        private static bool _registered;

        public static void Register()
        {
            if (_registered)
            {
                return;
            }
            _registered = true;

            // The final true makes the handler run even for clicks another handler already marked
            // Handled.
            EventManager.RegisterClassHandler(typeof(ButtonBase), ButtonBase.ClickEvent,
                new RoutedEventHandler(OnButtonClick), true);
        }

        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            var button = sender as ButtonBase;
            // Only non-focusable buttons need this, because clicking them leaves focus where it
            // was.
            if (button == null || button.Focusable)
            {
                return; // focusable buttons flush the edit via LostFocus
            }

            var window = Window.GetWindow(button);
            if (window == null)
            {
                return;
            }

            // Keyboard focus may sit in another window, such as a popup keypad; in that case fall
            // back to this window's logical focus.
            var focused = Keyboard.FocusedElement as DependencyObject;
            if (focused == null || Window.GetWindow(focused) != window)
            {
                focused = FocusManager.GetFocusedElement(window) as DependencyObject;
            }
            if (focused == null)
            {
                return;
            }

            Commit(focused);
        }

        /// <summary>Flushes any dirty edit binding on the element or its template ancestors.</summary>
        public static void Commit(DependencyObject focused)
        {
            // Walks the TemplatedParent chain so a TextBox inside a control template also flushes
            // the binding of the control that owns it.
            for (var current = focused; current != null; current = (current as FrameworkElement)?.TemplatedParent)
            {
                if (current is TextBox)
                {
                    Update(current, TextBox.TextProperty);
                }
                else if (current is ComboBox)
                {
                    Update(current, ComboBox.TextProperty); // editable combos
                }
                else if (current is DatePicker)
                {
                    Update(current, DatePicker.TextProperty);
                }
            }
        }

        /// <summary>
        /// Leaves bindings that are not dirty alone, so a click with no edit pending never writes
        /// to the source.
        /// </summary>
        private static void Update(DependencyObject d, DependencyProperty property)
        {
            var expression = BindingOperations.GetBindingExpressionBase(d, property);
            if (expression != null && expression.IsDirty)
            {
                expression.UpdateSource();
            }
        }
    }
}
