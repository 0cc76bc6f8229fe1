/*
 * Five-button quantity pad that keeps one number selected and highlights its button. Each click
 * handler goes through CheckButton, which reads the clicked button's caption as the number and
 * assigns SelectedNumber. The setter then repaints all five buttons.
 */
using System;

using System.Windows;
using System.Windows.Controls;

using System.Data.Entity;

using CalmeVia.Common;


namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for SmallKeyPadControl.xaml
    /// </summary>
    public partial class SmallKeyPadControl : UserControl
    {
        private int _SelectedNumber;
        /// <summary>
        /// Assigning this property is what updates the highlight, so writing the field directly
        /// would leave the colors unchanged.
        /// </summary>
        public int SelectedNumber
        {
            get => _SelectedNumber;
            set
            {
                _SelectedNumber = value;

                // Every button is reset to the neutral color first, so at most one stays
                // highlighted; a value outside 1 to 5 leaves none highlighted.
                BtnOne.ButtonColor = Common.Theme.Neutral;
                BtnTwo.ButtonColor = Common.Theme.Neutral;
                BtnThree.ButtonColor = Common.Theme.Neutral;
                BtnFour.ButtonColor = Common.Theme.Neutral;
                BtnFive.ButtonColor = Common.Theme.Neutral;

                switch (value)
                {
                    case 1:
                        BtnOne.ButtonColor = Common.Theme.Accent;
                        break;
                    case 2:
                        BtnTwo.ButtonColor = Common.Theme.Accent;
                        break;
                    case 3:
                        BtnThree.ButtonColor = Common.Theme.Accent;
                        break;
                    case 4:
                        BtnFour.ButtonColor = Common.Theme.Accent;
                        break;
                    case 5:
                        BtnFive.ButtonColor = Common.Theme.Accent;
                        break;
                }
            }
        }

        public SmallKeyPadControl()
        {
            InitializeComponent();
            this.DataContext = this;
            // The first item added takes this quantity, so the pad starts at 1.
            SelectedNumber = 1;
        }

        private void CheckButton(object sender)
        {
            FlexButton.FlexButton s = sender as FlexButton.FlexButton;
            // The caption is the number, so the button showing 3 sets SelectedNumber to 3.
            SelectedNumber = Convert.ToInt16(s.Content);
        }

        #region Events
        /// <summary>
        /// All five handlers do the same thing, and the number comes from the button content, not
        /// from which handler ran.
        /// </summary>
        private void BtnOne_Click(object sender, RoutedEventArgs e)
        {
            CheckButton(sender);
        }
        private void BtnTwo_Click(object sender, RoutedEventArgs e)
        {
            CheckButton(sender);
        }
        private void BtnThree_Click(object sender, RoutedEventArgs e)
        {
            CheckButton(sender);
        }
        private void BtnFour_Click(object sender, RoutedEventArgs e)
        {
            CheckButton(sender);
        }
        private void BtnFive_Click(object sender, RoutedEventArgs e)
        {
            CheckButton(sender);
        }
        #endregion
    }
}
