/*
 * Shows a tick list of active menu items, minus the ids passed to exclude, narrowed by a group
 * choice and by search text matched against name, code and SeconfName. Items are loaded once into
 * _all, View is the default collection view over that list, and setting SearchText or
 * SelectedGroup refreshes it through Filter. Each PickableItem calls back into the window when its
 * tick changes so the bound CheckedCount updates. OK gathers ticked items from the whole list,
 * including those hidden by the filter, into SelectedItems and closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;
using FlexButton;

namespace CalmeVia.SetupModule
{
    /// <summary>Pick several menu items in one go, with a group filter
    /// and a search box.</summary>
    public partial class MenuItemPickerWindow : System.Windows.Window, INotifyPropertyChanged
    {
        public List<MenuItem> SelectedItems { get; private set; } = new List<MenuItem>();

        readonly List<PickableItem> _all;
        /// <summary>
        /// Sentinel placed first in Groups; Filter treats it as meaning no group restriction.
        /// </summary>
        const string AllGroups = "(all groups)";

        public MenuItemPickerWindow(IEnumerable<int> excludeMenuItemIds, string title)
        {
            // A null exclusion list is treated as empty.
            var exclude = new HashSet<int>(excludeMenuItemIds ?? Enumerable.Empty<int>());
            using (var db = new DataContext())
            {
                // IsActive and ordering run in the database; the exclusion runs in memory after
                // ToList. Include loads the group with each item so GroupName can be read after
                // the context is disposed.
                _all = db.menuItemsList.AsNoTracking()
                         .Include(x => x.menuItemGroup)
                         .Where(x => x.IsActive)
                         .OrderBy(x => x.ItemName)
                         .ToList()
                         .Where(x => !exclude.Contains(x.Id))
                         .Select(x => new PickableItem(x, this))
                         .ToList();
            }

            Groups = new List<string> { AllGroups };
            // Items with no group name add no entry here and show only under AllGroups.
            Groups.AddRange(_all.Select(x => x.GroupName).Where(x => !string.IsNullOrEmpty(x)).Distinct().OrderBy(x => x));
            // Set through the field because View does not exist yet and there is nothing to
            // refresh.
            _selectedGroup = AllGroups;

            View = CollectionViewSource.GetDefaultView(_all);
            View.Filter = Filter;
            // This is the window's binding DataContext, not the database class; it is set before
            // InitializeComponent so bindings find their source on load.
            DataContext = this;
            InitializeComponent();
            TitleBar.SubTitle = title;
        }

        public List<string> Groups { get; }
        public ICollectionView View { get; }

        /// <summary>
        /// Counts ticks across all items, not only those the filter shows.
        /// </summary>
        public int CheckedCount => _all.Count(x => x.IsChecked);

        string _searchText;
        public string SearchText { get => _searchText; set { _searchText = value; OnPropertyChanged("SearchText"); View.Refresh(); } }

        string _selectedGroup;
        public string SelectedGroup
        {
            get => _selectedGroup;
            set { _selectedGroup = value; OnPropertyChanged("SelectedGroup"); View.Refresh(); }
        }

        bool Filter(object o)
        {
            var x = (PickableItem)o;
            // The group must match exactly; then the trimmed search text is a case-insensitive
            // substring test on three fields, with null fields read as empty, so " pz " matches
            // code "PZ01".
            if (SelectedGroup != AllGroups && x.GroupName != SelectedGroup) return false;
            var q = SearchText?.Trim();
            if (string.IsNullOrEmpty(q)) return true;
            return (x.Item.ItemName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || (x.Item.ItemCode ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || (x.Item.SeconfName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal void CheckedChanged() { OnPropertyChanged("CheckedCount"); }

        void BtnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only items passing the current filter get ticked; hidden items keep their state.
            foreach (PickableItem x in View.Cast<PickableItem>()) x.IsChecked = true;
        }

        void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clears every item, including those the filter hides.
            foreach (PickableItem x in _all) x.IsChecked = false;
        }

        void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedItems = _all.Where(x => x.IsChecked).Select(x => x.Item).ToList();
            // With nothing ticked a warning is shown and the window stays open.
            if (SelectedItems.Count == 0) { Common.MyMessageBox.MyWarning("Tick the items to add.", "Select items"); return; }
            this.DialogResult = true;
        }

        void BtnCancel_Click(object sender, RoutedEventArgs e) { this.DialogResult = false; }

        void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        /// <summary>A menu item with a tick box.</summary>
        public class PickableItem : INotifyPropertyChanged
        {
            private readonly MenuItemPickerWindow _owner;
            public PickableItem(MenuItem item, MenuItemPickerWindow owner)
            {
                Item = item;
                GroupName = item.menuItemGroup?.GroupName;
                _owner = owner;
            }
            public MenuItem Item { get; }
            public string GroupName { get; }

            bool _isChecked;
            public bool IsChecked
            {
                get => _isChecked;
                set
                {
                    // Leaving early on an unchanged value avoids a change event and an owner
                    // callback, for example when Select all meets an item already ticked.
                    if (_isChecked == value) return;
                    _isChecked = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
                    _owner.CheckedChanged();
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
