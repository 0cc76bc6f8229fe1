/*
 * Makes a PasswordBox's text available as the attached property Password, which binds two-way by
 * default. A coerce callback hooks the box's PasswordChanged event each time a value reaches the
 * property. Typed text then flows out through Box_PasswordChanged, and bound values flow in
 * through OnPasswordChanged. The private IsUpdating flag marks a change that started from typing,
 * so writing it to the bound value does not write the same text back into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Lets a PasswordBox be bound to a property - WPF blocks normal binding for security reasons.
    /// </summary>
    public static class PasswordBinding
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBinding),
            new FrameworkPropertyMetadata(string.Empty,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnPasswordChanged, HookUp));

        private static readonly DependencyProperty IsUpdatingProperty =
            DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBinding));

        public static string GetPassword(DependencyObject d) { return (string)d.GetValue(PasswordProperty); }
        public static void SetPassword(DependencyObject d, string value) { d.SetValue(PasswordProperty, value); }

        /// <summary>
        /// Runs as the coerce callback, so it runs when a value is set on the property. It
        /// unsubscribes before subscribing so that repeated sets leave exactly one handler; the
        /// value is returned unchanged.
        /// </summary>
        private static object HookUp(DependencyObject d, object value)
        {
            var box = d as PasswordBox;
            if (box != null)
            {
                box.PasswordChanged -= Box_PasswordChanged;
                box.PasswordChanged += Box_PasswordChanged;
            }
            return value;
        }

        /// <summary>The bound value changed - push it into the box.</summary>
        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
            if (box == null) { return; }

            // The handler is detached while the box is written, so setting box.Password does not
            // fire Box_PasswordChanged and send the value straight back.
            box.PasswordChanged -= Box_PasswordChanged;
            if (!(bool)box.GetValue(IsUpdatingProperty))
            {
                // A null bound value is shown as an empty box.
                box.Password = (string)e.NewValue ?? "";
            }
            box.PasswordChanged += Box_PasswordChanged;
        }

        /// <summary>The user typed - push the box back into the bound value.</summary>
        private static void Box_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            // The flag stays true only while SetPassword runs, which makes OnPasswordChanged skip
            // rewriting the box the user is typing in.
            box.SetValue(IsUpdatingProperty, true);
            SetPassword(box, box.Password);
            box.SetValue(IsUpdatingProperty, false);
        }
    }
}
