/*
 * Maintains menu items for a POS setup screen: each item is edited together with its portions, and
 * the item's POS buttons are managed separately. LoadLookups fills the choice lists and the
 * eligible groups that CreateNew, AddPortion and SelectedPortion draw on. When an item is
 * selected, its portions are copied into Portions, and that list, not item.menuItemPortions,
 * drives validation, trimming and the normal price at save. Portion edits stay pending until the
 * item is saved. Button adds, removals and setup instead open their own DataContext and save
 * straight away, so they only work on an item that already has an Id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CalmeVia.Common;
using CalmeVia.ProductModule;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Inventory;
using EvvaTra.Domain.Models.Ticket;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Edits menu items together with their portions. Modifier groups and eligible item
    /// groups are set per portion, and the item's POS buttons are listed and managed
    /// per menu category.
    /// </summary>
    public class MenuItemsViewModel : MasterViewModel<MenuItem>
    {
        /// <summary>Eligible group that a new portion joins by default.</summary>
        public const string AllItemsGroupName = "AllItems";

        /// <summary>
        /// Product groups sorted by name; they also feed GroupFilterChoices.
        /// </summary>
        public List<MenuItemGroup> Groups { get; private set; } = new List<MenuItemGroup>();

        public List<TaxTemplate> Taxes { get; private set; } = new List<TaxTemplate>();

        /// <summary>
        /// Each list starts with a placeholder entry: Id null means no group filter, Id 0 means no
        /// modifier group or no menu category. Id 0 is never treated as a real record.
        /// </summary>
        public List<CategoryChoice> GroupFilterChoices { get; private set; } = new List<CategoryChoice>();
        public List<CategoryChoice> ModifierGroupChoices { get; private set; } = new List<CategoryChoice>();
        public List<CategoryChoice> CategoryChoices { get; private set; } = new List<CategoryChoice>();

        /// <summary>
        /// Eligible item groups loaded by LoadLookups. New portions join the AllItems group from
        /// this list, and SelectedPortion builds one EligibleChoice per group.
        /// </summary>
        private List<EligibleItemGroup> _eligibleGroups = new List<EligibleItemGroup>();
        private ObservableCollection<MenuItemPortion> _portions = new ObservableCollection<MenuItemPortion>();
        private MenuItemPortion _selectedPortion;
        private ObservableCollection<ItemButtonRow> _buttons = new ObservableCollection<ItemButtonRow>();
        /// <summary>
        /// Category that AddButton targets. 0 matches the "(do not add to a menu)" placeholder, and
        /// AddButton rejects it.
        /// </summary>
        private int _addToCategoryId;

        public List<ModifierSlot> ModifierSlots { get; private set; } = new List<ModifierSlot>();
        public List<EligibleChoice> EligibleChoices { get; private set; } = new List<EligibleChoice>();

        private int? _groupFilterId;
        public int? GroupFilterId
        {
            get { return _groupFilterId; }
            // PassesFilter reads this value, so the list is refreshed right after it changes.
            // CreateNew also uses it as the default product group.
            set
            {
                _groupFilterId = value;
                OnPropertyChanged("GroupFilterId");
                RefreshList();
            }
        }

        private int _newItemCategoryId;
        /// <summary>
        /// Category chosen on the item tab for a new item. AfterSave adds a button there once the
        /// item has an Id; 0 means no button.
        /// </summary>
        public int NewItemCategoryId
        {
            get { return _newItemCategoryId; }
            set
            {
                _newItemCategoryId = value;
                OnPropertyChanged("NewItemCategoryId");
            }
        }

        public MenuItemsViewModel()
        {
            AddPortionCommand = new ActionCommand(_ => AddPortion());
            RemovePortionCommand = new ActionCommand(p => RemovePortion(p as MenuItemPortion));
            CopyModifiersToAllCommand = new ActionCommand(_ => CopyModifiersToAll());
            CopyEligibleToAllCommand = new ActionCommand(_ => CopyEligibleToAll());
            AddButtonCommand = new ActionCommand(_ => AddButton());
            RemoveButtonCommand = new ActionCommand(p => RemoveButton(p as ItemButtonRow));
            SetupButtonCommand = new ActionCommand(p => SetupButton(p as ItemButtonRow));
        }

        public override string Title { get { return "Menu Items"; } }

        protected override string ItemTypeName { get { return "menu item"; } }

        public ICommand AddPortionCommand { get; }
        public ICommand RemovePortionCommand { get; }
        public ICommand CopyModifiersToAllCommand { get; }
        public ICommand CopyEligibleToAllCommand { get; }
        public ICommand AddButtonCommand { get; }
        public ICommand RemoveButtonCommand { get; }
        public ICommand SetupButtonCommand { get; }

        protected override void LoadLookups(DataContext db)
        {
            Groups = db.menuItemGroupsList.OrderBy(x => x.GroupName).ToList();
            Taxes = db.TaxTemplatesList.OrderBy(x => x.Name).ToList();

            // The null entry comes first, so the filter can be set back to showing every group.
            GroupFilterChoices = new List<CategoryChoice> { new CategoryChoice { Id = null, Name = "All product groups" } };
            GroupFilterChoices.AddRange(Groups.Select(x => new CategoryChoice { Id = x.Id, Name = x.GroupName }));

            ModifierGroupChoices = new List<CategoryChoice> { new CategoryChoice { Id = 0, Name = "(none)" } };
            // Modifier groups are fetched with ToList before the projection, so the label "Number
            // - Name" is built in memory and not in the database query.
            ModifierGroupChoices.AddRange(db.ModifierGroupsList.OrderBy(x => x.Name).ToList()
                .Select(x => new CategoryChoice { Id = x.Id, Name = x.Number + " - " + x.Name }));

            _eligibleGroups = db.EligibleItemGroupsList.OrderBy(x => x.Name).ToList();

            var menus = db.ScreenMenusList.ToDictionary(x => x.Id, x => x.Name);
            CategoryChoices = new List<CategoryChoice> { new CategoryChoice { Id = 0, Name = "(do not add to a menu)" } };
            // Categories are sorted by menu name, then SortOrder, then name. A category whose menu
            // is missing sorts under "" and is shown as "? > name". Example label: "Bar  >
            // Drinks".
            CategoryChoices.AddRange(db.ScreenMenuCategoriesList.ToList().OrderBy(x => menus.TryGetValue(x.ScreenMenuId, out var menuName) ? menuName : "")
                .ThenBy(x => x.SortOrder).ThenBy(x => x.Name)
                .Select(x => new CategoryChoice { Id = x.Id, Name = (menus.TryGetValue(x.ScreenMenuId, out var menuName) ? menuName : "?") + "  >  " + x.Name }));

            // The lists are replaced rather than changed in place, so each property is raised for
            // bindings to pick up the new instances.
            OnPropertyChanged("Groups");
            OnPropertyChanged("Taxes");
            OnPropertyChanged("GroupFilterChoices");
            OnPropertyChanged("ModifierGroupChoices");
            OnPropertyChanged("CategoryChoices");
        }

        protected override IQueryable<MenuItem> Query(DataContext db)
        {
            // Portions are loaded together with their eligible groups, because MatchesSearch reads
            // portion barcodes and the portion editor reads the group links.
            return db.menuItemsList.Include(x => x.menuItemGroup)
                .Include(x => x.menuItemPortions.Select(p => p.EligibleItemGroups))
                .OrderBy(x => x.ItemCode);
        }

        protected override int GetId(MenuItem item) { return item.Id; }
        protected override string GetDisplayName(MenuItem item) { return item.ItemName; }

        protected override bool PassesFilter(MenuItem item)
        {
            // With a filter set, only items of that group pass; a null filter lets every item
            // through.
            if (GroupFilterId.HasValue) return item.MenuItemGroupId == GroupFilterId.Value;
            return true;
        }

        protected override bool MatchesSearch(MenuItem item, string text)
        {
            // Case-insensitive substring search over code, name, second name and every portion
            // barcode. For example, "cola" matches the name "Coca-Cola".
            return Contains(item.ItemCode, text) || Contains(item.ItemName, text) || Contains(item.SeconfName, text)
                // barcodes live on the portions
                || item.menuItemPortions.Any(p => Contains(p.Barcode, text));
        }

        private static bool Contains(string value, string text)
        {
            // Null fields never match, so items without a second name or barcode are skipped
            // without error.
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override MenuItem CreateNew()
        {
            // The next code is the highest numeric ItemCode plus one, and codes that are not
            // numbers count as 0. Codes "12", "A7" and "30" give 31. An empty table gives 0 + 1 =
            // 1.
            int next = Db.menuItemsList.Select(x => x.ItemCode).ToList().Select(s =>
            {
                int n;
                return int.TryParse(s, out n) ? n : 0;
            }).DefaultIfEmpty(0).Max() + 1;

            // The default tax is the template used by the most items. With no items the key is 0,
            // which matches no template, so the first template by name is taken. With no templates
            // at all it stays 0, and Validate then asks for a tax template.
            int taxId = Db.menuItemsList.GroupBy(x => x.TaxTemplateId).OrderByDescending(g => g.Count())
                .Select(g => g.Key).FirstOrDefault();
            if (!Taxes.Any(x => x.Id == taxId))
                taxId = Taxes.FirstOrDefault()?.Id ?? 0;

            var item = new MenuItem
            {
                ItemCode = next.ToString(),
                MenuItemGroupId = GroupFilterId ?? 0,
                TaxTemplateId = taxId,
                IsActive = true
            };

            // Every item needs one portion; "Normal" is the default portion name.
            var portion = new MenuItemPortion { PortionName = "Normal", PortionAltName = "", Multiplier = 1 };
            // The default portion joins AllItems only if that group exists; otherwise it starts
            // with no eligible groups.
            var all = _eligibleGroups.FirstOrDefault(x => x.Name == AllItemsGroupName);
            if (all != null) portion.EligibleItemGroups.Add(all);
            item.menuItemPortions.Add(portion);
            // Clears any category left over from the previous new item, so AfterSave adds a button
            // only when one is picked for this item.
            NewItemCategoryId = 0;

            return item;
        }

        public ObservableCollection<MenuItemPortion> Portions
        {
            get { return _portions; }
            // Raising the count properties here keeps the header and the one/several flags in step
            // when the whole list is replaced.
            private set
            {
                _portions = value;
                OnPropertyChanged("Portions");
                OnPortionCountChanged();
            }
        }

        public string PortionsHeader { get { return string.Format("PORTIONS ({0})", Portions.Count); } }

        public bool HasOnePortion { get { return Portions.Count == 1; } }

        public bool HasSeveralPortions { get { return Portions.Count > 1; } }

        /// <summary>
        /// Portions.Add and Remove only notify the collection itself. Callers that change the count
        /// must call this so the derived properties refresh.
        /// </summary>
        private void OnPortionCountChanged()
        {
            OnPropertyChanged("PortionsHeader");
            OnPropertyChanged("HasOnePortion");
            OnPropertyChanged("HasSeveralPortions");
        }

        public MenuItemPortion SelectedPortion
        {
            get { return _selectedPortion; }
            set
            {
                // The modifier slots and eligible choices are rebuilt for the new portion, so the
                // editors always show the selected portion's values. Null gives empty lists.
                _selectedPortion = value;
                OnPropertyChanged("SelectedPortion");
                ModifierSlots = value == null
                    ? new List<ModifierSlot>()
                    : Enumerable.Range(1, 9).Select(n => new ModifierSlot(value, n)).ToList();
                EligibleChoices = value == null
                    ? new List<EligibleChoice>()
                    : _eligibleGroups.Select(g => new EligibleChoice(g, value)).ToList();
                OnPropertyChanged("ModifierSlots");
                OnPropertyChanged("EligibleChoices");
            }
        }

        public ObservableCollection<ItemButtonRow> Buttons
        {
            get { return _buttons; }
            // ButtonsHeader depends on the count, so it is raised along with the list.
            private set
            {
                _buttons = value;
                OnPropertyChanged("Buttons");
                OnPropertyChanged("ButtonsHeader");
            }
        }

        public string ButtonsHeader { get { return string.Format("ON MENU ({0})", Buttons.Count); } }

        public int AddToCategoryId
        {
            get { return _addToCategoryId; }
            set
            {
                _addToCategoryId = value;
                OnPropertyChanged("AddToCategoryId");
            }
        }

        protected override void OnSelectedItemChanged()
        {
            var item = SelectedItem;
            // Saved portions come first in Id order, and unsaved ones (Id 0) sort last. Ids 5, 0,
            // 3 give 3, 5, 0. BeforeSave takes the normal price from the first entry, so it is the
            // oldest saved portion.
            var ordered = item != null
                ? item.menuItemPortions.OrderBy(x => x.Id == 0 ? int.MaxValue : x.Id)
                : null;
            Portions = new ObservableCollection<MenuItemPortion>(ordered ?? Enumerable.Empty<MenuItemPortion>());
            SelectedPortion = Portions.FirstOrDefault();
            // The category choice is reset so a category picked for one item is not reused for the
            // next.
            AddToCategoryId = 0;
            ReloadButtons();
        }

        private void AddPortion()
        {
            var item = SelectedItem;
            if (item == null) return;

            // The first listed portion acts as the template. The new portion copies its price, all
            // nine modifier slots and its eligible groups, but gets a blank name that Validate
            // makes the user fill in.
            var template = Portions.FirstOrDefault();
            var portion = new MenuItemPortion
            {
                PortionName = Portions.Count == 0 ? "Normal" : "",
                PortionAltName = "",
                Multiplier = 1,
                Price = template?.Price ?? 0m
            };

            if (template != null)
            {
                for (int slot = 1; slot <= 9; slot++)
                    ModifierSlot.Set(portion, slot, ModifierSlot.Get(template, slot));
                foreach (var group in template.EligibleItemGroups)
                    portion.EligibleItemGroups.Add(group);
            }
            else
            {
                var all = _eligibleGroups.FirstOrDefault(x => x.Name == AllItemsGroupName);
                if (all != null) portion.EligibleItemGroups.Add(all);
            }

            // The portion is added to the entity collection, which is what gets saved, and to
            // Portions, which is what the screen shows; the two are separate collections.
            item.menuItemPortions.Add(portion);
            Portions.Add(portion);
            OnPortionCountChanged();
            SelectedPortion = portion;
        }

        /// <summary>
        /// Returns a reason phrase that completes a sentence, or null when the portion may be
        /// removed. Sales history is checked first: order lines, order modifiers, and modifiers
        /// that point to the portion through their group item. After that come modifier group
        /// memberships.
        /// </summary>
        private string PortionInUse(MenuItemPortion portion)
        {
            int id = portion.Id;
            if (Db.OrdersList.Any(x => x.MenuItemPortionId == id)
                || Db.OrderModifiersList.Any(x => x.MenuItemPortionId == id || x.ModifierGroupItem.MenuItemPortionId == id))
                return "has been sold before (it is part of the sales history)";

            var modifierGroups = Db.ModifierGroupItemsList.Where(x => x.MenuItemPortionId == id)
                .Select(x => x.ModifierGroup.Name).Distinct().ToList();
            if (modifierGroups.Count > 0)
                return "is a modifier in: " + string.Join(", ", modifierGroups) + " (remove it there first)";

            return null;
        }

        private void RemovePortion(MenuItemPortion portion)
        {
            var item = SelectedItem;
            if (item == null || portion == null) return;

            // At least one portion must remain, because Validate rejects an empty list and
            // BeforeSave reads the first portion's price.
            if (Portions.Count <= 1)
            {
                MyMessageBox.MyWarning("An item needs at least one portion.", "Remove portion");
                return;
            }

            // Only saved portions (Id above 0) can be referenced elsewhere, so unsaved ones skip
            // the usage check.
            if (portion.Id > 0)
            {
                string reason = PortionInUse(portion);
                if (reason != null)
                {
                    MyMessageBox.MyWarning("Portion '" + portion.PortionName + "' " + reason
                        + ", so it cannot be removed.\nRename it or change its price instead.", "Remove portion");
                    return;
                }
            }

            Portions.Remove(portion);
            OnPortionCountChanged();
            item.menuItemPortions.Remove(portion);

            // A tracked, saved portion is marked for deletion along with its menu button rows,
            // ingredient rows and eligible-group links. An unsaved portion is detached instead, so
            // the later save does not insert it.
            if (portion.Id > 0 && Db.Entry(portion).State != EntityState.Detached)
            {
                int id = portion.Id;
                Db.ScreenMenuItemPortionsList.RemoveRange(Db.ScreenMenuItemPortionsList.Where(x => x.MenuItemPortionId == id).ToList());
                Db.MenuItemIngredientsList.RemoveRange(Db.MenuItemIngredientsList.Where(x => x.MenuItemPortionId == id).ToList());
                portion.EligibleItemGroups.Clear();
                Db.menuItemPortionsList.Remove(portion);
            }
            else
            {
                portion.EligibleItemGroups.Clear();
                Db.Entry(portion).State = EntityState.Detached;
            }

            // If the removed portion was selected, selection moves to the first remaining one so
            // the slot editors show a portion that still exists.
            if (SelectedPortion == portion)
                SelectedPortion = Portions.FirstOrDefault();
        }

        private void CopyModifiersToAll()
        {
            var from = SelectedPortion;
            if (from == null) return;

            // All nine slots on every other portion are overwritten with the selected portion's
            // values, including empty ones. Nothing is written until the item is saved.
            foreach (var portion in Portions.Where(x => x != from))
            {
                for (int slot = 1; slot <= 9; slot++)
                    ModifierSlot.Set(portion, slot, ModifierSlot.Get(from, slot));
            }
            StatusMessage = "Modifier groups copied to all portions (press SAVE to keep)";
        }

        private void CopyEligibleToAll()
        {
            var from = SelectedPortion;
            if (from == null) return;

            foreach (var portion in Portions.Where(x => x != from))
            {
                // The target's groups are cleared first, so the result is an exact copy of the
                // source's groups, not a merge.
                portion.EligibleItemGroups.Clear();
                foreach (var group in from.EligibleItemGroups)
                    portion.EligibleItemGroups.Add(group);
            }
            StatusMessage = "Eligible groups copied to all portions (press SAVE to keep)";
        }

        /// <summary>
        /// Checks run in order and the first failure's message is returned; null means the item may
        /// be saved. Item fields are checked first, then database uniqueness, then each portion.
        /// </summary>
        protected override string Validate(MenuItem item)
        {
            if (string.IsNullOrWhiteSpace(item.ItemCode)) return "Enter an item code.";
            if (item.ItemCode.Trim().Length > 100) return "The item code can have at most 100 characters.";
            if (string.IsNullOrWhiteSpace(item.ItemName)) return "Enter the item name.";
            if (item.MenuItemGroupId < 1) return "Select a product group.";
            if (item.TaxTemplateId < 1) return "Select a tax template.";

            string code = item.ItemCode.Trim();
            string name = item.ItemName.Trim();
            int id = item.Id;

            // Uniqueness excludes the item's own Id. A new item has Id 0, so it is compared with
            // every stored item.
            string codeOwner = Db.menuItemsList.Where(x => x.Id != id && x.ItemCode == code)
                .Select(x => x.ItemName).FirstOrDefault();
            if (codeOwner != null)
                return "Code " + code + " is already used by '" + codeOwner + "'.";

            if (Db.menuItemsList.Any(x => x.Id != id && x.ItemName == name))
                return "Another item is already called '" + name + "'.";

            if (Portions.Count == 0) return "Add at least one portion.";

            // Both sets ignore case, and names are trimmed before they are added: "Large" and "
            // large" count as duplicates. A price of zero is allowed; only negative prices are
            // rejected.
            var portionNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var barcodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var portion in Portions)
            {
                if (string.IsNullOrWhiteSpace(portion.PortionName))
                    return "Every portion needs a name (e.g. Normal, Small, Large).";
                if (!portionNames.Add(portion.PortionName.Trim()))
                    return "Portion '" + portion.PortionName.Trim() + "' is listed twice.";
                if (portion.Price < 0m)
                    return "The price of '" + portion.PortionName + "' cannot be negative.";

                if (!string.IsNullOrWhiteSpace(portion.Barcode))
                {
                    string barcode = portion.Barcode.Trim();
                    if (!barcodes.Add(barcode))
                        return "Barcode " + barcode + " is used by two portions.";

                    int portionId = portion.Id;
                    // A barcode may repeat only within the same item's own stored portions. Any
                    // portion of another item with the same barcode blocks the save.
                    var other = Db.menuItemPortionsList.Include(x => x.menuItem)
                        .FirstOrDefault(x => x.Barcode == barcode && x.MenuItemId != id && x.Id != portionId);
                    if (other != null)
                        return "Barcode " + barcode + " already belongs to '" + other.DisplayName + "'.";
                }
            }
            return null;
        }

        protected override void BeforeSave(MenuItem item, bool isNew)
        {
            // The values that Validate compared in trimmed form are stored trimmed as well.
            item.ItemCode = item.ItemCode.Trim();
            item.ItemName = item.ItemName.Trim();
            item.SeconfName = SetupRules.OrDefault(item.SeconfName, item.ItemName);

            foreach (var portion in Portions)
            {
                portion.PortionName = portion.PortionName.Trim();
                portion.PortionAltName = SetupRules.OrDefault(portion.PortionAltName, portion.PortionName);
                // A blank barcode is stored as "", never as whitespace or a mix of empty values.
                portion.Barcode = string.IsNullOrWhiteSpace(portion.Barcode) ? "" : portion.Barcode.Trim();
                // A multiplier of zero or less is replaced by 1.
                if (portion.Multiplier <= 0f) portion.Multiplier = 1;
            }

            // The item's normal price comes from the first portion as currently ordered in
            // Portions.
            item.NormalPortionPrice = Portions.First().Price;
        }

        protected override void AfterSave(MenuItem item, bool isNew)
        {
            // This only runs for a newly created item that has a chosen category. The button needs
            // the item's Id, which exists only after saving.
            if (!isNew || NewItemCategoryId < 1) return;

            string error = AddButtonTo(item, NewItemCategoryId);
            // A failure here does not undo the item save; the user is only warned.
            if (error != null)
                MyMessageBox.MyWarning("The item was saved, but its POS button was not added:\n" + error, "POS button");
            NewItemCategoryId = 0;
        }

        protected override string GetDeleteWarning(MenuItem item)
        {
            return "Its portions and POS buttons are removed too.";
        }

        /// <summary>
        /// If any portion is in use, the delete is refused by throwing before anything is removed.
        /// The label leaves out the portion name when there is one portion or the portion is
        /// "Normal".
        /// </summary>
        protected override void BeforeDelete(MenuItem item)
        {
            foreach (var portion in item.menuItemPortions)
            {
                string reason = PortionInUse(portion);
                if (reason != null)
                {
                    string label = portion.PortionName == "Normal" || item.menuItemPortions.Count == 1
                        ? "'" + item.ItemName + "'"
                        : "'" + item.ItemName + "' (" + portion.PortionName + ")";
                    throw new SetupRuleException(label + " " + reason
                        + ", so the item cannot be deleted.\nUntick Active instead: it then disappears from the POS menu.");
                }
            }

            int id = item.Id;
            var portionIds = item.menuItemPortions.Select(x => x.Id).ToList();

            // Buttons for the item are removed together with their portion rows. Any remaining
            // button portion rows and ingredients that reference the item's portions are then
            // removed.
            foreach (var button in Db.ScreenMenuItemsList.Include(x => x.screenMenuItemPortions).Where(x => x.MenuItemId == id).ToList())
            {
                Db.ScreenMenuItemPortionsList.RemoveRange(button.screenMenuItemPortions.ToList());
                Db.ScreenMenuItemsList.Remove(button);
            }

            Db.ScreenMenuItemPortionsList.RemoveRange(Db.ScreenMenuItemPortionsList.Where(x => portionIds.Contains(x.MenuItemPortionId)).ToList());
            Db.MenuItemIngredientsList.RemoveRange(Db.MenuItemIngredientsList.Where(x => portionIds.Contains(x.MenuItemPortionId)).ToList());

            // A snapshot is taken with ToList because removing portions changes the collection
            // being iterated.
            foreach (var portion in item.menuItemPortions.ToList())
            {
                portion.EligibleItemGroups.Clear();
                Db.menuItemPortionsList.Remove(portion);
            }
        }

        private void ReloadButtons()
        {
            var item = SelectedItem;
            // An unsaved item has no buttons, so the list is simply cleared.
            if (item == null || item.Id < 1)
            {
                Buttons = new ObservableCollection<ItemButtonRow>();
                return;
            }

            int id = item.Id;
            // The button list comes from its own untracked context, so it shows what is stored and
            // never affects the item's pending edits.
            using (var db = new DataContext())
            {
                var menus = db.ScreenMenusList.ToDictionary(x => x.Id, x => x.Name);
                Buttons = new ObservableCollection<ItemButtonRow>(
                    db.ScreenMenuItemsList.AsNoTracking().Include(x => x.ScreenMenuCategory)
                        .Where(x => x.MenuItemId == id).ToList()
                        .Select(x => new ItemButtonRow
                        {
                            Id = x.Id,
                            Menu = x.ScreenMenuCategory != null && menus.TryGetValue(x.ScreenMenuCategory.ScreenMenuId, out var menuName) ? menuName : "",
                            Category = x.ScreenMenuCategory?.Name,
                            ButtonText = x.ButtonText,
                            LocalButtonText = x.LocalButtonText
                        })
                        .OrderBy(x => x.Menu).ThenBy(x => x.Category));
            }
        }

        /// <summary>
        /// Returns an error message or null. The button is saved at once in its own context, and
        /// its style, colours and font size are copied from the category. Only one button per item
        /// per category is allowed.
        /// </summary>
        private string AddButtonTo(MenuItem item, int categoryId)
        {
            using (var db = new DataContext())
            {
                var category = db.ScreenMenuCategoriesList.FirstOrDefault(x => x.Id == categoryId);
                if (category == null)
                    return "The menu category no longer exists.";

                if (db.ScreenMenuItemsList.Any(x => x.MenuItemId == item.Id && x.ScreenMenuCategoryId == categoryId))
                    return "'" + item.ItemName + "' already has a button in '" + category.Name + "'.";

                db.ScreenMenuItemsList.Add(new ScreenMenuItem
                {
                    Name = item.ItemName,
                    ButtonText = item.ItemName,
                    LocalButtonText = item.SeconfName,
                    MenuItemId = item.Id,
                    ScreenMenuCategoryId = category.Id,
                    ButtonStyle = category.MenuItemButtonStyle,
                    ButtonBackColor = category.MenuItemButtonBackColor,
                    ButtonForeColor = category.MenuItemButtonForeColor,
                    FontSize = category.MenuItemFontSize,
                    AutoSelect = true,
                    Quantity = 1
                });
                db.SaveChanges();
                Logger.Info("Menu Items: '" + item.ItemName + "' added to category '" + category.Name + "'");
            }
            return null;
        }

        private bool CanEditButtons()
        {
            if (SelectedItem == null) return false;
            // Button rows reference the item by Id, so an item that is new or unsaved is refused
            // with a hint to save it first.
            if (IsNew || SelectedItem.Id < 1)
            {
                MyMessageBox.MyWarning("Save the item first (or choose a category on the ITEM tab before saving).", "POS buttons");
                return false;
            }
            return true;
        }

        private void AddButton()
        {
            if (!CanEditButtons()) return;

            // An id below 1 is the "(do not add to a menu)" placeholder, which is not a real
            // category.
            if (AddToCategoryId < 1)
            {
                MyMessageBox.MyWarning("Select the menu category to add the item to.", "POS buttons");
                return;
            }

            try
            {
                string error = AddButtonTo(SelectedItem, AddToCategoryId);
                if (error != null)
                {
                    MyMessageBox.MyWarning(error, "POS buttons");
                    return;
                }
                StatusMessage = "Button added";
                AddToCategoryId = 0;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Adding item button failed");
                MyMessageBox.MyErrorMessage("Could not add the button:\n" + GetInnermostMessage(ex), "");
            }
            // The list is reloaded after success and after failure, so it always matches what is
            // stored.
            ReloadButtons();
        }

        /// <summary>
        /// When true, RemoveButton deletes without asking for confirmation.
        /// </summary>
        public bool SkipConfirmDialogs { get; set; }

        private void RemoveButton(ItemButtonRow row)
        {
            if (row == null || !CanEditButtons()) return;

            if (!SkipConfirmDialogs
                && ExMessageBox.Show("Remove the button from '" + row.Menu + " > " + row.Category + "'?\n(The menu item itself is kept.)",
                    "Remove button", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            try
            {
                using (var db = new DataContext())
                {
                    // If the button is already gone, nothing is deleted, but the status still
                    // reports the removal and the reload drops the row.
                    var button = db.ScreenMenuItemsList.Include(x => x.screenMenuItemPortions).FirstOrDefault(x => x.Id == row.Id);
                    if (button != null)
                    {
                        db.ScreenMenuItemPortionsList.RemoveRange(button.screenMenuItemPortions.ToList());
                        db.ScreenMenuItemsList.Remove(button);
                        db.SaveChanges();
                    }
                }
                StatusMessage = "Button removed";
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Removing item button failed");
                MyMessageBox.MyErrorMessage("Could not remove the button:\n" + GetInnermostMessage(ex), "");
            }
            ReloadButtons();
        }

        private void SetupButton(ItemButtonRow row)
        {
            if (row == null || !CanEditButtons()) return;

            // The dialog is modal, so the reload that follows picks up whatever it saved.
            new ScreenMenuItemSetupWindow(SelectedItem.Id, row.Id) { Owner = SetupRules.ActiveWindow() }.ShowDialog();
            ReloadButtons();
        }
    }
}
