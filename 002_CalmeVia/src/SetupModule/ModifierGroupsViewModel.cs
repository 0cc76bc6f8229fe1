/*
 * Edits modifier groups, each holding a list of modifiers that each point at one menu item
 * portion. LoadLookups fills the portion picker with portions of active menu items. Picking a
 * group copies its modifiers into GroupItems and counts the portions that use the group in any of
 * their nine ModifierGroupId slots. AddItem and RemoveItem change the group's own collection and
 * GroupItems together, and they must stay in step, because Validate and BeforeSave read only
 * GroupItems. Deleting a group is refused while any of its modifiers appear on past orders, and
 * afterwards every slot that pointed at it is reset to 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;
using CalmeVia.Common;
using MyEnums = EvvaTra.MyEnums;
using Domain = EvvaTra.Domain;

namespace CalmeVia.SetupModule
{
    public class ModifierGroupsViewModel : MasterViewModel<Domain.Models.Settings.ModifierGroup>
    {
        public Array ButtonStyles { get; } = Enum.GetValues(typeof(MyEnums.enFlatStyle));

        private List<PortionChoice> _portionChoices;
        private PortionChoice _newItemPortion;
        private int _newItemQuantity;
        /// <summary>
        /// starts as an empty collection so the modifier list has something to bind to before any
        /// group is picked
        /// </summary>
        private ObservableCollection<Domain.Models.Settings.ModifierGroupItem> _groupItems = new ObservableCollection<Domain.Models.Settings.ModifierGroupItem>();
        private string _usageText;

        public ModifierGroupsViewModel()
        {
            // the add command ignores its parameter, while the remove command casts it, so a
            // parameter of any other type becomes null and RemoveItem returns without a change
            AddItemCommand = new ActionCommand(_ => AddItem());
            RemoveItemCommand = new ActionCommand(p => RemoveItem(p as Domain.Models.Settings.ModifierGroupItem));
        }

        public override string Title { get { return "Modifier Groups"; } }
        protected override string ItemTypeName { get { return "modifier group"; } }

        public ICommand AddItemCommand { get; }
        public ICommand RemoveItemCommand { get; }

        /// <summary>portions of the active menu items, for picking new modifiers</summary>
        public List<PortionChoice> PortionChoices
        {
            get { return _portionChoices; }
            private set { _portionChoices = value; OnPropertyChanged("PortionChoices"); }
        }

        /// <summary>portion picked in the "add modifier" box</summary>
        public PortionChoice NewItemPortion
        {
            get { return _newItemPortion; }
            set { _newItemPortion = value; OnPropertyChanged("NewItemPortion"); }
        }

        /// <summary>default quantity typed for the new modifier</summary>
        public int NewItemDefaultQuantity
        {
            get { return _newItemQuantity; }
            set { _newItemQuantity = value; OnPropertyChanged("NewItemDefaultQuantity"); }
        }

        /// <summary>modifiers of the selected group</summary>
        public ObservableCollection<Domain.Models.Settings.ModifierGroupItem> GroupItems
        {
            get { return _groupItems; }
            private set { _groupItems = value; OnPropertyChanged("GroupItems"); }
        }

        /// <summary>where the group is used, as info text</summary>
        public string UsageText
        {
            get { return _usageText; }
            private set { _usageText = value; OnPropertyChanged("UsageText"); }
        }

        /// <summary>
        /// the sort by Text runs on the converted in-memory list, after the rows are loaded and
        /// wrapped; only portions whose menu item is active are offered
        /// </summary>
        protected override void LoadLookups(Domain.DataContext db)
        {
            // ".ToList()" etc. pulls the data from the db; .Select(...) afterwards would then
            //  only convert the already-loaded rows (no db call)
            PortionChoices = db.menuItemPortionsList.Include(x => x.menuItem).Where(x => x.menuItem.IsActive).ToList()
                .Select(x => new PortionChoice(x)).OrderBy(x => x.Text).ToList();
        }

        protected override IQueryable<Domain.Models.Settings.ModifierGroup> Query(Domain.DataContext db)
        {
            // each group comes with its modifiers and each modifier's portion and menu item, which
            // AddItem's duplicate check and BeforeSave's price sync read
            return db.ModifierGroupsList.Include(x => x.ModifierGroupItems.Select(i => i.MenuItemPortion.menuItem)).OrderBy(x => x.Name);
        }

        protected override int GetId(Domain.Models.Settings.ModifierGroup item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(Domain.Models.Settings.ModifierGroup item)
        {
            return item.Name;
        }

        /// <summary>
        /// case-insensitive substring match on name, number or alternate name, with null fields
        /// treated as empty; an empty search text matches every group because IndexOf of "" returns
        /// 0
        /// </summary>
        protected override bool MatchesSearch(Domain.Models.Settings.ModifierGroup item, string text)
        {
            return (item.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.Number ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.AlternateName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected override Domain.Models.Settings.ModifierGroup CreateNew()
        {
            // numbers are loaded into memory because int.TryParse can't run in the query;
            // non-numeric numbers count as 0 and an empty table gives 0, so stored "3", "A7" and
            // "12" give 3, 0, 12, a max of 12 and a next number of 13, and no groups at all gives
            // 1
            int next = Db.ModifierGroupsList.Select(x => x.Number).ToList().Select(n => { int v; return int.TryParse(n, out v) ? v : 0; })
                            .DefaultIfEmpty(0).Max() + 1;
            // these defaults already pass Validate: Min 0 is not above Max 1, 4 columns lie in
            // 1–12, height 60 in 20–300 and font 13 in 1–72
            return new Domain.Models.Settings.ModifierGroup()
            {
                Number = next.ToString(),
                Min = 0, Max = 1, ColumnCount = 4,
                ButtonStyle = MyEnums.enFlatStyle.Flat,
                ButtonBackColor = "WhiteSmoke", ButtonForeColor = "Black", ButtonHeight = 60, FontSize = 13,
            };
        }

        protected override void OnSelectedItemChanged()
        {
            // clears the add box so a portion picked for the previous group is not carried over
            NewItemPortion = null;
            NewItemDefaultQuantity = 0;

            var group = SelectedItem;
            // GroupItems is a fresh copy sorted by name, so the group's own collection keeps its
            // order; with no selection the list is empty
            GroupItems = new ObservableCollection<Domain.Models.Settings.ModifierGroupItem>(
                           (group == null ? null : group.ModifierGroupItems.OrderBy(x => x.Name)) ?? Enumerable.Empty<Domain.Models.Settings.ModifierGroupItem>());

            UsageText = "";
            // usage is only looked up for a saved group; a new group shows no text
            if (group != null && group.Id > 0 && Db != null)
            {
                // a portion is counted once even if it holds the group in several of its nine
                // slots, since each row is counted once when any slot matches
                int usedCount = Db.menuItemPortionsList.Count(p => p.ModifierGroupId1 == group.Id || p.ModifierGroupId2 == group.Id || p.ModifierGroupId3 == group.Id
                                                                || p.ModifierGroupId4 == group.Id || p.ModifierGroupId5 == group.Id || p.ModifierGroupId6 == group.Id
                                                                || p.ModifierGroupId7 == group.Id || p.ModifierGroupId8 == group.Id || p.ModifierGroupId9 == group.Id);
                UsageText = usedCount == 0
                              ? "Not assigned to any menu item yet (assign it in Menu Items > Modifiers)."
                              : "Assigned to " + usedCount + " menu item portion(s).";
            }
        }

        void AddItem()
        {
            var group = SelectedItem;
            if (group == null) return;

            if (NewItemPortion == null)
            {
                MyMessageBox.MyWarning("Select the menu item to add as a modifier.", "Add modifier");
                return;
            }

            Domain.Models.Menu.MenuItemPortion portion = NewItemPortion.Portion;
            // a portion may appear only once per group; the check is on the group's collection,
            // which holds the same items as GroupItems
            if (group.ModifierGroupItems.Any(x => x.MenuItemPortionId == portion.Id))
            {
                MyMessageBox.MyWarning("'" + NewItemPortion.Text + "' is already in this group.", "Add modifier");
                return;
            }

            string name = portion.DisplayName;
            // the alternate name falls back to the name when the local name is blank, UseItemPrice
            // makes BeforeSave overwrite Price with the portion's price, and a typed quantity of
            // -2 is stored as 0
            var groupItem = new Domain.Models.Settings.ModifierGroupItem()
            {
                Name = name,
                AlternateName = string.IsNullOrWhiteSpace(portion.DisplayLocalName) ? name : portion.DisplayLocalName,
                MenuItemPortionId = portion.Id,
                MenuItemPortion = portion,
                UseItemPrice = true,
                Price = portion.Price,
                DefaultQuantity = Math.Max(0, NewItemDefaultQuantity),
            };
            // the group's collection is what gets saved, and GroupItems is what is shown and what
            // Validate and BeforeSave check, so both must get the item
            group.ModifierGroupItems.Add(groupItem);
            GroupItems.Add(groupItem);

            NewItemPortion = null;
            NewItemDefaultQuantity = 0;
        }

        void RemoveItem(Domain.Models.Settings.ModifierGroupItem item)
        {
            var group = SelectedItem;
            if (group == null || item == null) return;

            // order lines reference their modifiers, so a modifier may only be removed when it was never ordered
            if (item.Id > 0 && Db.OrderModifiersList.Any(x => x.ModifierGroupItemId == item.Id))
            {
                MyMessageBox.MyWarning("'" + item.Name + "' was ordered before. Removing it would also delete it from those past orders, so it cannot be removed.\n"
                                          + "Create a new modifier group without it and assign that to the items instead.", "Remove modifier");
                return;
            }

            GroupItems.Remove(item);
            group.ModifierGroupItems.Remove(item);
            // a tracked, saved modifier is marked for deletion; a new one is detached instead, so
            // it is not inserted on save
            if (Db.Entry(item).State != EntityState.Detached && item.Id > 0)
                Db.ModifierGroupItemsList.Remove(item);
            else
                Db.Entry(item).State = EntityState.Detached;
        }

        /// <summary>
        /// returns the first failing rule's message, or null when all pass, checking the group
        /// fields first and then each modifier
        /// </summary>
        protected override string Validate(Domain.Models.Settings.ModifierGroup item)
        {
            if (string.IsNullOrWhiteSpace(item.Number)) return "Enter a number.";
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            string name = item.Name.Trim();
            // the trimmed name is compared against the stored names of other groups, so " Sauces "
            // clashes with an existing "Sauces"
            if (Db.ModifierGroupsList.Any(x => x.Id != item.Id && x.Name == name)) return "Another modifier group already uses this name.";
            if (item.Min < 0) return "Minimum cannot be negative.";
            if (item.Max < 1) return "Maximum must be at least 1.";
            if (item.Min > item.Max) return "Minimum cannot be greater than maximum.";
            if (item.ColumnCount < 1 || item.ColumnCount > 12) return "Columns must be between 1 and 12.";
            if (item.ButtonHeight < 20 || item.ButtonHeight > 300) return "Button height must be between 20 and 300.";
            if (item.FontSize <= 0 || item.FontSize > 72) return "Font size must be between 1 and 72.";
            foreach (Domain.Models.Settings.ModifierGroupItem modifier in GroupItems)
            {
                if (string.IsNullOrWhiteSpace(modifier.Name)) return "Every modifier needs a button text.";
                if (modifier.Price < 0) return "Price of '" + modifier.Name + "' cannot be negative.";
                if (modifier.DefaultQuantity < 0) return "Default quantity of '" + modifier.Name + "' cannot be negative.";
            }
            // already selected by default would have to be removed to get down to max
            int defaultTotal = GroupItems.Sum(x => x.DefaultQuantity);
            // for example, with Max 2 and three modifiers defaulting to 1 each, the total of 3
            // fails
            if (defaultTotal > item.Max)
                return string.Format("Default quantities add up to {0}, more than the group maximum ({1}).", defaultTotal, item.Max);
            return null;
        }

        protected override void BeforeSave(Domain.Models.Settings.ModifierGroup item, bool isNew)
        {
            // Trim needs Name and Number to be non-null, which Validate's first two rules require
            item.Name = item.Name.Trim();
            item.Number = item.Number.Trim();
            item.AlternateName = SetupRules.OrDefault(item.AlternateName, item.Name);
            item.ButtonBackColor = SetupRules.OrDefault(item.ButtonBackColor, "WhiteSmoke");
            item.ButtonForeColor = SetupRules.OrDefault(item.ButtonForeColor, "Black");
            foreach (Domain.Models.Settings.ModifierGroupItem modifier in GroupItems)
            {
                modifier.Name = modifier.Name.Trim();
                modifier.AlternateName = SetupRules.OrDefault(modifier.AlternateName, modifier.Name);
                // keep the portion's price in sync when it is taken from the portion
                if (modifier.UseItemPrice && modifier.MenuItemPortion != null) modifier.Price = modifier.MenuItemPortion.Price;
            }
        }

        protected override string GetDeleteWarning(Domain.Models.Settings.ModifierGroup item)
        {
            // text shown before a group is deleted
            return "Its modifiers are removed and it is unassigned from all menu items.";
        }

        protected override void BeforeDelete(Domain.Models.Settings.ModifierGroup item)
        {
            // an empty group gives an empty id list, a count of 0 and no exception; otherwise the
            // exception carries the message and the delete does not go ahead
            var itemIds = item.ModifierGroupItems.Select(x => x.Id).ToList();
            int used = Db.OrderModifiersList.Count(x => itemIds.Contains(x.ModifierGroupItemId));
            if (used > 0)
                throw new SetupRuleException(string.Format("Modifiers of '{0}' appear on {1} past order line(s). Deleting the group would erase them from the sales history.\n", item.Name, used)
                                              + "Unassign the group from the items (Menu Items > Modifiers) instead.");
        }

        protected override void AfterDelete(int deletedId)
        {
            // resets each of the nine slot columns, e.g. index 3 runs "UPDATE TblMenuItemPortions
            // SET ModifierGroupId3=0 WHERE ModifierGroupId3=@p0" with the deleted id bound to @p0,
            // so 0 marks a slot as empty
            for (int index = 1; index <= 9; ++index)
            {
                Db.Database.ExecuteSqlCommand("UPDATE TblMenuItemPortions SET ModifierGroupId" + index + "=0 WHERE ModifierGroupId" + index + "=@p0", deletedId);
            }
        }
    }
}
