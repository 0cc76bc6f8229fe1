/*
 * Acts as an on-screen keyboard. Each key press sends the pressed button's content text and the
 * current caps-lock flag to OnKeyPressAction, and the caps-lock button flips that flag and changes
 * its own colour. The key text is passed on unchanged, so any upper-casing is left to whoever sets
 * the callback.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CalmeVia.Common;
using FastButton;

namespace CalmeVia.CustomControls
{
    /// <summary>
    /// Interaction logic for InfKeyboardFull.xaml
    /// </summary>
    public partial class InfKeyboardFull : UserControl
    {
        /// <summary>
        /// Receives the key text and the caps-lock state; while it is unset, key presses are
        /// ignored.
        /// </summary>
        public Action<string, bool> OnKeyPressAction;
        private bool CapsLockPressed;

        public InfKeyboardFull()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            FastButton.FastButton fastButton = sender as FastButton.FastButton;

            if (fastButton is not null)
            {
                string value = fastButton.Content.ToString();

                if (OnKeyPressAction is not null)
                    OnKeyPressAction(value, CapsLockPressed);
            }
        }
        private void ButtonCapsLock_Click(object sender, RoutedEventArgs e)
        {
            CapsLockPressed = !CapsLockPressed;
            if (CapsLockPressed)
                BtnCapsLock.ButtonColor = Theme.Warning;
            else
                BtnCapsLock.ButtonColor = Theme.Neutral;
        }
    }
}
