/*
 * Shows a modal picker of already-priced portions for one menu item and reports the chosen one.
 * LoadPortions fills the list and a grid of tiles built by PortionTile. A tile click or a number
 * key from 1 to 9 goes through Choose, which records the choice in SelectedChoice and
 * SelectedPortion and closes the window with a true result. Escape and the close button close it
 * with false and leave both properties null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CalmeVia.Common;

namespace CalmeVia.POSModule
{
    public partial class PortionSelectionWindow : Window
    {
        public PortionSelectionWindow(EvvaTra.Domain.Models.Menu.MenuItem menuItem, IEnumerable<PricedPortion> choices)
        {
            InitializeComponent();
            SelectedPortion = null;
            LoadPortions(menuItem, choices);
        }

        /// <summary>
        /// Stays null until Choose runs, so a false dialog result leaves it null.
        /// </summary>
        public EvvaTra.Domain.Models.Menu.MenuItemPortion SelectedPortion { get; set; }
        public PricedPortion SelectedChoice { get; private set; }

        // Portions in tile order; tile n answers to number key n
        private readonly List<PricedPortion> portions = new List<PricedPortion>();

        private void LoadPortions(EvvaTra.Domain.Models.Menu.MenuItem menuItem, IEnumerable<PricedPortion> choices)
        {
            GridPortions.Children.Clear();
            portions.Clear();

            if (menuItem != null)
            {
                // The second-language name is shown only when local language is on and that name
                // is non-empty; otherwise the regular item name is shown.
                TxtItemName.Text = (Global.Settings.IsLocalLanguage && !string.IsNullOrEmpty(menuItem.SeconfName))
                    ? menuItem.SeconfName
                    : menuItem.ItemName;
            }

            // Choices arrive already priced; this window only renders them.
            portions.AddRange(choices ?? Enumerable.Empty<PricedPortion>());

            int n = portions.Count;
            // Column count follows tile count: up to 4 tiles sit in one row, and zero tiles still
            // get 1 column. Five or 6 tiles use 3 columns, and more use 4, so 7 tiles give 4
            // columns over two rows.
            GridPortions.Columns = n <= 4 ? Math.Max(1, n) : (n <= 6 ? 3 : 4);
            TxtNoPortions.Visibility = n == 0 ? Visibility.Visible : Visibility.Collapsed;

            for (int i = 0; i < n; i++)
            {
                PricedPortion choice = portions[i];
                // Each tile carries its PricedPortion in Tag, which the click handler reads back.
                FlexButton.FlexButton btn = new FlexButton.FlexButton
                {
                    Content = PortionTile(choice, i + 1),
                    ButtonColor = Common.Theme.Item,
                    Tag = choice,
                    Height = 130,
                    Margin = new Thickness(6),
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    Padding = new Thickness(10, 8, 10, 8)
                };
                btn.Click += PortionButton_Click;
                GridPortions.Children.Add(btn);
            }
        }

        /// <summary>Big portion name + price, with a small position-number badge.</summary>
        private static UIElement PortionTile(PricedPortion choice, int number)
        {
            EvvaTra.Domain.Models.Menu.MenuItemPortion p = choice.Portion;
            string name = (Global.Settings.IsLocalLanguage && !string.IsNullOrEmpty(p.PortionAltName))
                ? p.PortionAltName
                : p.PortionName;

            Grid grid = new Grid();
            // Badges only go up to 9 because only keys 1 to 9 act as shortcuts; tile 10 and later
            // have no badge and can only be clicked.
            if (number <= 9)
            {
                grid.Children.Add(new TextBlock
                {
                    Text = number.ToString(),
                    FontSize = 12,
                    FontWeight = FontWeights.Bold,
                    Opacity = 0.6,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(2, 0, 0, 0)
                });
            }

            StackPanel stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
            stack.Children.Add(new TextBlock
            {
                Text = name,
                FontSize = 22,
                FontWeight = FontWeights.SemiBold,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            });
            stack.Children.Add(new TextBlock
            {
                Text = choice.Price.ToString("N2"),
                FontSize = 17,
                Opacity = 0.8,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 6, 0, 0)
            });
            grid.Children.Add(stack);
            return grid;
        }

        private void PortionButton_Click(object sender, RoutedEventArgs e)
        {
            Choose((sender as FlexButton.FlexButton)?.Tag as PricedPortion);
        }

        private void Choose(PricedPortion choice)
        {
            // A null choice, such as a click from a button without a PricedPortion tag, is ignored
            // and the window stays open.
            if (choice == null) return;
            SelectedChoice = choice;
            SelectedPortion = choice.Portion;
            DialogResult = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape cancels and is marked handled so nothing else reacts to it.
                DialogResult = false;
                e.Handled = true;
                return;
            }

            // Keyboard shortcut: 1-9 selects the matching tile (main row or numpad).
            int index = (e.Key >= Key.D1 && e.Key <= Key.D9)
                ? (int)e.Key - (int)Key.D1 + 1
                : ((e.Key >= Key.NumPad1 && e.Key <= Key.NumPad9) ? (int)e.Key - (int)Key.NumPad1 + 1 : 0);
            // The key maps to a 1-based tile number, so NumPad3 gives 3 and selects portions[2].
            // Other keys give 0, and numbers past the tile count are left unhandled.
            if (index > 0 && index <= portions.Count)
            {
                Choose(portions[index - 1]);
                e.Handled = true;
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


    }
}
