/*
 * Edits the categories (tabs) of one chosen screen menu on top of a generic master view model,
 * whose hooks are overridden here. LoadLookups fills the menu and image pick lists, Query narrows
 * the categories to SelectedMenuId, and each selection change re-reads that category's item
 * buttons. Category records go through the base class's shared Db context. Adding, removing and
 * setting up buttons each open their own short-lived DataContext and then reload Buttons. Move
 * renumbers SortOrder for every listed category and saves at once, and it refuses while other
 * edits are pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using CalmeVia.Common;
using CalmeVia.ProductModule;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Screen-menu categories (tabs) with the item buttons each one holds.
    /// Categories belong to a screen menu, which is chosen in the list header.
    /// This page shows the item buttons of the chosen category and lets the operator
    /// add more menu items, drop a button, or open a button's setup popup.
    /// </summary>
    public class MenuCategoriesViewModel : MasterViewModel<ScreenMenuCategory>
    {
        /// <summary>
        /// Zero means no screen menu is chosen, and Query then matches only categories with
        /// ScreenMenuId 0.
        /// </summary>
        private int _selectedMenuId;
        /// <summary>
        /// True while LoadLookups runs, so that setting SelectedMenuId there does not start a
        /// nested Load.
        /// </summary>
        private bool _loadingLookups;
        private List<ScreenMenu> _menus = new List<ScreenMenu>();
        private List<string> _images = new List<string>();
        private ObservableCollection<ScreenMenuItem> _buttons = new ObservableCollection<ScreenMenuItem>();

        public MenuCategoriesViewModel()
        {
            // Move(-1) shifts the category one place up the list and Move(1) one place down.
            MoveUpCommand = new ActionCommand(_ => Move(-1));
            MoveDownCommand = new ActionCommand(_ => Move(1));
            AddButtonsCommand = new ActionCommand(_ => AddButtons());
            // The command parameter is cast with 'as', so any non-button parameter arrives as null
            // and is ignored by the null check.
            RemoveButtonCommand = new ActionCommand(p => RemoveButton(p as ScreenMenuItem));
            SetupButtonCommand = new ActionCommand(p => SetupButton(p as ScreenMenuItem));
        }

        public override string Title
        {
            get { return "Menu Categories"; }
        }

        protected override string ItemTypeName
        {
            get { return "category"; }
        }

        public System.Windows.Input.ICommand MoveUpCommand { get; private set; }
        public System.Windows.Input.ICommand MoveDownCommand { get; private set; }
        public System.Windows.Input.ICommand AddButtonsCommand { get; private set; }
        public System.Windows.Input.ICommand RemoveButtonCommand { get; private set; }
        public System.Windows.Input.ICommand SetupButtonCommand { get; private set; }

        public List<ScreenMenu> Menus
        {
            get { return _menus; }
            private set { _menus = value; OnPropertyChanged("Menus"); }
        }

        public int SelectedMenuId
        {
            get { return _selectedMenuId; }
            set
            {
                // Writing the same id again, as a binding may do, neither raises change nor
                // reloads.
                if (_selectedMenuId == value) return;
                _selectedMenuId = value;
                OnPropertyChanged("SelectedMenuId");
                if (!_loadingLookups)
                {
                    // Switching menus invalidates both the current category and any
                    // unsaved edit, so re-select rather than keeping a stale record.
                    Load(null);
                }
            }
        }

        public List<string> Images
        {
            get { return _images; }
            private set { _images = value; OnPropertyChanged("Images"); }
        }

        public ObservableCollection<ScreenMenuItem> Buttons
        {
            get { return _buttons; }
            // In this class Buttons is only ever replaced, never changed in place, so raising
            // ButtonsHeader here keeps the count text current.
            private set { _buttons = value; OnPropertyChanged("Buttons"); OnPropertyChanged("ButtonsHeader"); }
        }

        public string ButtonsHeader
        {
            get { return string.Format("Item buttons ({0})", Buttons.Count); }
        }

        protected override void LoadLookups(DataContext db)
        {
            _loadingLookups = true;
            try
            {
                Menus = db.ScreenMenusList.OrderBy(x => x.Name).ToList();
                // Keeps the previous menu when it still exists. Otherwise, as on first load with
                // id 0 or after that menu was deleted, it takes the first menu by name, or 0 when
                // there are none.
                if (!Menus.Any(x => x.Id == SelectedMenuId))
                {
                    SelectedMenuId = Menus.FirstOrDefault() == null ? 0 : Menus.First().Id;
                }
                // Raised even when the id did not change, since Menus now holds new objects that a
                // bound selector must match again.
                OnPropertyChanged("SelectedMenuId");

                // The leading empty entry is the "no image" choice. BeforeSave turns an empty
                // ImagePath into null.
                var images = new List<string> { "" };
                if (Global.Data.BmpList != null)
                {
                    // Tags are turned into strings, null or empty ones are dropped, and the rest
                    // are sorted. Duplicate tags are kept.
                    images.AddRange(Global.Data.BmpList.Select(x => x.Tag == null ? null : x.Tag.ToString())
                        .Where(x => !string.IsNullOrEmpty(x)).OrderBy(x => x));
                }
                Images = images;
            }
            finally
            {
                _loadingLookups = false;
            }
        }

        protected override IQueryable<ScreenMenuCategory> Query(DataContext db)
        {
            // Only the categories of the chosen screen menu.
            var menuId = SelectedMenuId;
            return db.ScreenMenuCategoriesList
                .Where(x => x.ScreenMenuId == menuId)
                .OrderBy(x => x.SortOrder)
                .ThenBy(x => x.Name);
        }

        protected override int GetId(ScreenMenuCategory item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(ScreenMenuCategory item)
        {
            return item.Name;
        }

        protected override ScreenMenuCategory CreateNew()
        {
            var menuId = SelectedMenuId;
            // Casting to int? makes Max return null on a menu with no categories instead of
            // throwing. The ?? -1 then gives the first category SortOrder 0, while an existing
            // maximum of 3 gives 4.
            var nextOrder = Db.ScreenMenuCategoriesList
                .Where(x => x.ScreenMenuId == menuId)
                .Select(x => (int?)x.SortOrder)
                .Max() ?? -1;

            return new ScreenMenuCategory
            {
                ScreenMenuId = menuId,
                SortOrder = nextOrder + 1,
                ColumnCount = 4,
                WrapText = true,
                MainButtonStyle = enFlatStyle.Standard,
                MainButtonBackColor = "YellowGreen",
                MainButtonActiveBackColor = "WhiteSmoke",
                MainButtonForeColor = "Black",
                MainButtonActiveForeColor = "Black",
                MainButtonHeight = 60,
                MainFontSize = 15,
                MenuItemButtonStyle = enFlatStyle.Standard,
                MenuItemButtonBackColor = "Ivory",
                MenuItemButtonForeColor = "Black",
                MenuItemButtonHeight = 60,
                MenuItemFontSize = 15,
                NumeratorType = 2
            };
        }

        protected override void OnSelectedItemChanged()
        {
            ReloadButtons();
        }

        /// <summary>The item buttons belonging to the chosen category.</summary>
        private void ReloadButtons()
        {
            var item = SelectedItem;
            // An Id below 1 marks a category that is not yet stored, so it can own no buttons yet.
            if (item == null || item.Id < 1)
            {
                Buttons = new ObservableCollection<ScreenMenuItem>();
                return;
            }

            using (var db = new DataContext())
            {
                var id = item.Id;
                // AsNoTracking fits here because the rows are only shown and the context is
                // disposed right away. Edits later re-fetch a button by its Id.
                Buttons = new ObservableCollection<ScreenMenuItem>(
                    db.ScreenMenuItemsList.AsNoTracking()
                        .Where(x => x.ScreenMenuCategoryId == id)
                        .OrderBy(x => x.Name).ToList());
            }
        }

        /// <summary>
        /// Returns the first failing rule's message, or null when all pass. Item buttons need a
        /// height of at least 20, while a category button height of 0 is accepted.
        /// </summary>
        protected override string Validate(ScreenMenuCategory item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            if (item.ScreenMenuId < 1) return "Select a screen menu first.";
            if (item.ColumnCount < 1 || item.ColumnCount > 12) return "Item columns must be between 1 and 12.";
            if (item.MenuItemButtonHeight < 20 || item.MenuItemButtonHeight > 300) return "Item button height must be between 20 and 300.";
            if (item.MainButtonHeight < 0 || item.MainButtonHeight > 300) return "Category button height must be between 0 and 300.";
            if (item.MainFontSize < 0 || item.MainFontSize > 72 || item.MenuItemFontSize < 0 || item.MenuItemFontSize > 72) return "Font sizes must be between 0 and 72.";
            return null;
        }

        protected override void BeforeSave(ScreenMenuCategory item, bool isNew)
        {
            // Validate has already rejected a blank name, so Trim runs on a non-null value. It
            // runs first so that ButtonText falls back to the trimmed name.
            item.Name = item.Name.Trim();
            item.ButtonText = SetupRules.OrDefault(item.ButtonText, item.Name);
            // Each fallback uses a value settled just above it: LocalButtonText uses ButtonText,
            // and the active colours use the normal colours. These lines must keep this order.
            item.LocalButtonText = SetupRules.OrDefault(item.LocalButtonText, item.ButtonText);

            item.MainButtonBackColor = SetupRules.OrDefault(item.MainButtonBackColor, "YellowGreen");
            item.MainButtonActiveBackColor = SetupRules.OrDefault(item.MainButtonActiveBackColor, item.MainButtonBackColor);
            item.MainButtonForeColor = SetupRules.OrDefault(item.MainButtonForeColor, "Black");
            item.MainButtonActiveForeColor = SetupRules.OrDefault(item.MainButtonActiveForeColor, item.MainButtonForeColor);
            item.MenuItemButtonBackColor = SetupRules.OrDefault(item.MenuItemButtonBackColor, "Ivory");
            item.MenuItemButtonForeColor = SetupRules.OrDefault(item.MenuItemButtonForeColor, "Black");

            if (string.IsNullOrEmpty(item.ImagePath)) item.ImagePath = null;
        }

        protected override string GetDeleteWarning(ScreenMenuCategory item)
        {
            // The count comes from the loaded Buttons of the selected category.
            return Buttons.Count > 0
                ? string.Format("Its {0} item button(s) are removed too (the menu items themselves are kept).", Buttons.Count)
                : null;
        }

        protected override void BeforeDelete(ScreenMenuCategory item)
        {
            var categoryId = item.Id;
            // Buttons are loaded with their portions so that the portion rows can be removed
            // first. Both removals are queued on the shared Db context, not a separate one.
            foreach (var button in Db.ScreenMenuItemsList.Include(x => x.screenMenuItemPortions)
                .Where(x => x.ScreenMenuCategoryId == categoryId).ToList())
            {
                Db.ScreenMenuItemPortionsList.RemoveRange(button.screenMenuItemPortions.ToList());
                Db.ScreenMenuItemsList.Remove(button);
            }
        }

        protected override void AfterDelete(int deletedId)
        {
            // Clears any screen menu's DefaultCategoryId that points at the deleted category.
            // deletedId is passed as the @p0 parameter.
            Db.Database.ExecuteSqlCommand("UPDATE TblScreenMenu SET DefaultCategoryId=NULL WHERE DefaultCategoryId=@p0", deletedId);
        }

        /// <summary>Swaps the category with its neighbour. Each move is its own save
        /// so unrelated unsaved edits are not dragged in along with it.</summary>
        private void Move(int direction)
        {
            var item = SelectedItem;
            // A category that is not yet stored has no place in the saved order, so it cannot be
            // moved.
            if (item == null || IsNew) return;

            if (HasPendingChanges())
            {
                MyMessageBox.MyWarning("Save or cancel your changes before changing the order.", "Sort categories");
                return;
            }

            // Example: with A, B and C at orders 0, 1 and 2, moving C up gives index 2 and target
            // 1, so the list becomes A, C, B. The loop then writes 0, 1, 2, which also closes any
            // gaps in the old numbering.
            var ordered = Items.ToList();
            var index = ordered.IndexOf(item);
            var target = index + direction;
            // Moving the first item up or the last item down falls outside the list and does
            // nothing.
            if (index < 0 || target < 0 || target >= ordered.Count) return;

            ordered.RemoveAt(index);
            ordered.Insert(target, item);
            for (var i = 0; i < ordered.Count; i++) ordered[i].SortOrder = i;

            try
            {
                Db.SaveChanges();
                Load(item.Id);
                StatusMessage = "Order saved";
            }
            catch (Exception e)
            {
                Logger.Error(e, "Saving category order failed");
                MyMessageBox.MyErrorMessage("Could not save the order:\n" + GetInnermostMessage(e));
                // Reloading here as well makes the list show the order as stored, not the
                // renumbered values that failed to save.
                Load(item.Id);
            }
        }

        private bool CanEditButtons()
        {
            // Without a selection it returns false silently. An unsaved category gets a warning
            // instead, because buttons need its Id.
            if (SelectedItem == null) return false;
            if (IsNew || SelectedItem.Id < 1)
            {
                MyMessageBox.MyWarning("Save the category first, then add item buttons.", "Item buttons");
                return false;
            }
            return true;
        }

        /// <summary>Assigns more menu items to this category's tab. Existing buttons
        /// stay in place, and the new ones take the category's item button style.</summary>
        private void AddButtons()
        {
            if (!CanEditButtons()) return;

            var category = SelectedItem;
            // The MenuItemIds already on the tab are handed to the picker.
            var existing = Buttons.Select(x => x.MenuItemId).ToList();
            var owner = SetupRules.ActiveWindow();
            var picker = new MenuItemPickerWindow(existing, "Add items to '" + category.Name + "'")
            {
                Owner = owner
            };
            // ShowDialog returns bool?, so comparing it with true covers both cancel (false) and
            // null.
            if (picker.ShowDialog() != true || picker.SelectedItems.Count == 0) return;

            try
            {
                using (var db = new DataContext())
                {
                    foreach (var menuItem in picker.SelectedItems)
                    {
                        // Each new button copies the category's item style, colours and font size,
                        // with AutoSelect on and Quantity 1.
                        db.ScreenMenuItemsList.Add(new ScreenMenuItem
                        {
                            Name = menuItem.ItemName,
                            ButtonText = menuItem.ItemName,
                            LocalButtonText = menuItem.SeconfName,
                            MenuItemId = menuItem.Id,
                            ScreenMenuCategoryId = category.Id,
                            ButtonStyle = category.MenuItemButtonStyle,
                            ButtonBackColor = category.MenuItemButtonBackColor,
                            ButtonForeColor = category.MenuItemButtonForeColor,
                            FontSize = category.MenuItemFontSize,
                            AutoSelect = true,
                            Quantity = 1
                        });
                    }
                    db.SaveChanges();
                }

                Logger.Info(string.Format("Menu Categories: added {0} button(s) to '{1}'", picker.SelectedItems.Count, category.Name));
                StatusMessage = string.Format("{0} item(s) added", picker.SelectedItems.Count);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Adding item buttons failed");
                MyMessageBox.MyErrorMessage("Could not add the items:\n" + GetInnermostMessage(e));
            }

            // Runs after both success and failure, so the list reflects what was actually stored.
            ReloadButtons();
        }

        /// <summary>Drops one menu item from this category's tab (the menu item
        /// stays in the item list).</summary>
        private void RemoveButton(ScreenMenuItem button)
        {
            if (button == null || !CanEditButtons()) return;

            if (ExMessageBox.Show("Remove '" + button.Name + "' from this category?\n(The menu item itself is kept.)",
                    "Remove button", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            try
            {
                using (var db = new DataContext())
                {
                    // The button passed in is an untracked copy, so it is fetched again by Id in
                    // this context. If the row is already gone, nothing is saved and the status
                    // message still shows.
                    var doomed = db.ScreenMenuItemsList.Include(x => x.screenMenuItemPortions)
                        .FirstOrDefault(x => x.Id == button.Id);
                    if (doomed != null)
                    {
                        // Portion rows are taken out first.
                        db.ScreenMenuItemPortionsList.RemoveRange(doomed.screenMenuItemPortions.ToList());
                        db.ScreenMenuItemsList.Remove(doomed);
                        db.SaveChanges();
                    }
                }
                StatusMessage = "'" + button.Name + "' removed";
            }
            catch (Exception e)
            {
                Logger.Error(e, "Removing item button failed");
                MyMessageBox.MyErrorMessage("Could not remove the button:\n" + GetInnermostMessage(e));
            }

            ReloadButtons();
        }

        /// <summary>Opens the item setup popup for the chosen button.</summary>
        private void SetupButton(ScreenMenuItem button)
        {
            if (button == null || !CanEditButtons()) return;
            // The popup gets both the menu item id and the button id. Buttons is read again once
            // it closes, so any change it saved is shown.
            new ScreenMenuItemSetupWindow(button.MenuItemId, button.Id) { Owner = SetupRules.ActiveWindow() }.ShowDialog();
            ReloadButtons();
        }
    }
}
