/*
 * Lets the user find an active menu item by name or code and hands the chosen item to a
 * caller-supplied callback. The constructor loads the item list once from the database. SearchText
 * is bound to the search box and rebuilds FilteredItems on every change. The window raises
 * PropertyChanged itself because it is its own DataContext. Keyboard handlers move focus between
 * the search box and the list, and BtnSelect_Click invokes the callback and closes the dialog.
 */
using System;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using EvvaTra.Domain;
using CalmeVia.Common;


namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for SearchItemWindow.xaml
    /// </summary>
    public partial class SearchItemWindow : Window, INotifyPropertyChanged
    {
        private Action<EvvaTra.Domain.Models.Menu.MenuItem> OnSelectItem;

        private string _searchText;
        private ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem> _items;
        private ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem> _filteredItems;
        private EvvaTra.Domain.Models.Menu.MenuItem _selectedItem;
        private DataContext db = new DataContext();

        public SearchItemWindow(Action<EvvaTra.Domain.Models.Menu.MenuItem> _OnSelectItem)
        {
            InitializeComponent();

            OnSelectItem = _OnSelectItem;
            this.DataContext = this;

            // Active items are loaded with their portions, then materialized with ToList so the
            // branch rule runs in memory on each loaded item. The remaining items are sorted by
            // name.
            Items = new ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem>(
                db.menuItemsList.Include(x => x.menuItemPortions)
                    .Where(x => x.IsActive)
                    .ToList()
                    .Where(PortionRules.BranchAllowsItem)
                    .OrderBy(x => x.ItemName));

            // FilteredItems starts as a copy of the full list, so an empty search shows
            // everything.
            FilteredItems = new ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem>(Items);

            TxtSearchKey.Focus();
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Filtering runs on every assignment, so each change pushed by the search box
                // binding rebuilds the visible list.
                FilterItems();
            }
        }

        public ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem> FilteredItems
        {
            get => _filteredItems;
            set
            {
                _filteredItems = value;
                OnPropertyChanged(nameof(FilteredItems));
            }
        }

        public EvvaTra.Domain.Models.Menu.MenuItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        private void FilterItems()
        {
            // Blank or whitespace-only text restores the full list.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                FilteredItems = new ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem>(Items);
                return;
            }

            // Matching is a case-insensitive substring test on name or code, with nulls treated as
            // empty, so "piz" keeps an item named "Pizza" or coded "PIZ01". A new collection is
            // assigned rather than edited, so the setter's notification makes the list rebind.
            FilteredItems = new ObservableCollection<EvvaTra.Domain.Models.Menu.MenuItem>(
                Items.Where(i =>
                    (i.ItemName ?? "").ToLower().Contains(SearchText.ToLower()) ||
                    (i.ItemCode ?? "").ToLower().Contains(SearchText.ToLower())
                )
            );
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled while the callback runs and re-enabled in finally. A
                // failing callback is logged, and the dialog still closes with a true result, also
                // when no item is selected.
                BtnSave.IsEnabled = false;
                if (SelectedItem != null)
                {
                    OnSelectItem?.Invoke(SelectedItem);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Selecting searched item failed");
            }
            finally
            {
                BtnSave.IsEnabled = true;
            }

            this.DialogResult = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void MainTitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void TxtSearchKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && ItemsListBox.Items.Count > 0)
            {
                ItemsListBox.SelectedIndex = 0;
                ItemsListBox.Focus();

                // The item container may not exist yet, and then only the list itself gets focus.
                if (ItemsListBox.ItemContainerGenerator.ContainerFromIndex(0) is ListBoxItem first)
                    first.Focus();

                e.Handled = true;
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F and Escape both scroll back to the first item and return focus to the search
            // box with its text selected, so Escape does not close this window.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.F)
            {
                if (ItemsListBox.Items.Count > 0)
                    ItemsListBox.ScrollIntoView(ItemsListBox.Items[0]);

                FocusSearch();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                if (ItemsListBox.Items.Count > 0)
                    ItemsListBox.ScrollIntoView(ItemsListBox.Items[0]);

                FocusSearch();
                e.Handled = true;
            }
        }
        private void FocusSearch()
        {
            TxtSearchKey.Focus();
            TxtSearchKey.SelectAll();  
        }

        private void ItemsListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter selects the current item through the button handler, which ignores its
                // arguments, so null is passed for both.
                BtnSelect_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Up && ItemsListBox.SelectedIndex == 0)
            {
                // Up on the first item returns to the search box, the reverse of Down in
                // TxtSearchKey_PreviewKeyDown.
                FocusSearch();
                e.Handled = true;
            }
        }
    }
}
