/*
 * Edits eligible item groups and which menu portions belong to each. When a group is selected,
 * every loaded portion is wrapped in a PortionMember row tied to that group. The rows are shown
 * through a filtered view driven by the product-group, show-mode and search properties. Ticking a
 * row adds or removes the portion in the group's MenuItemPortions collection directly.
 * DescribeUsage lists the compliments, promotions and print jobs that reference the group, and it
 * feeds both the usage text and the delete guard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using CalmeVia.Common;
using EvvaTra.Domain.Models.Menu;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// The grouping used to limit compliments, promotions or print routing.
    /// </summary>
    public class EligibleGroupsViewModel : MasterViewModel<EligibleItemGroup>
    {
        /// <summary>
        /// The first entry has a null Id, which MemberVisible treats as no product-group filter.
        /// </summary>
        public List<CategoryChoice> ProductGroupChoices { get; private set; } = new List<CategoryChoice>();

        // Every portion in the system, each with an Is-in tick against the open group.
        private List<PortionMember> _members = new List<PortionMember>();
        private List<MenuItemPortion> _allPortions = new List<MenuItemPortion>();

        /// <summary>
        /// MemberVisible compares Show against these exact strings, so the bound choice list and
        /// the filter must use the same values.
        /// </summary>
        private const string ShowAll = "All items";
        private const string ShowMembers = "In this group";
        private const string ShowOthers = "Not in this group";
        public List<string> ShowChoices { get; } = new List<string> { ShowAll, ShowMembers, ShowOthers };

        private string _memberSearch;
        private int? _memberGroupId;
        private string _show = ShowAll;
        private string _usageText;
        /// <summary>
        /// Holds the name as it was when the saved group was selected, so editing the name box does
        /// not switch off the AllItems guard.
        /// </summary>
        private string _storedName;

        public EligibleGroupsViewModel()
        {
            TickShownCommand = new ActionCommand(_ => SetShown(true));
            UntickShownCommand = new ActionCommand(_ => SetShown(false));
        }

        public override string Title => "Eligible Groups";
        protected override string ItemTypeName => "eligible group";

        public ICommand TickShownCommand { get; }
        public ICommand UntickShownCommand { get; }

        protected override void LoadLookups(EvvaTra.Domain.DataContext db)
        {
            // Ordered by group then name.
            _allPortions = db.menuItemPortionsList
                .Include(x => x.menuItem.menuItemGroup)
                .ToList()
                .OrderBy(x => x.menuItem?.menuItemGroup?.GroupName)
                .ThenBy(x => x.menuItem?.ItemName)
                .ThenBy(x => x.Id).ToList();

            ProductGroupChoices = new List<CategoryChoice> { new CategoryChoice { Id = null, Name = "All product groups" } };
            ProductGroupChoices.AddRange(db.menuItemGroupsList.OrderBy(x => x.GroupName).ToList()
                .Select(x => new CategoryChoice { Id = x.Id, Name = x.GroupName }));
            OnPropertyChanged(nameof(ProductGroupChoices));
        }

        protected override IQueryable<EligibleItemGroup> Query(EvvaTra.Domain.DataContext db)
            => db.EligibleItemGroupsList.Include(x => x.MenuItemPortions).OrderBy(x => x.Name);
        protected override int GetId(EligibleItemGroup item) => item.Id;
        protected override string GetDisplayName(EligibleItemGroup item) => item.Name;
        protected override EligibleItemGroup CreateNew() => new EligibleItemGroup { IsActive = true };

        public ICollectionView MembersView { get; private set; }

        public string MemberSearch
        {
            get => _memberSearch;
            set { _memberSearch = value; OnPropertyChanged(nameof(MemberSearch)); MembersView?.Refresh(); }
        }

        public int? MemberGroupId
        {
            get => _memberGroupId;
            set { _memberGroupId = value; OnPropertyChanged(nameof(MemberGroupId)); MembersView?.Refresh(); }
        }

        public string Show
        {
            get => _show;
            // A null choice falls back to showing all rows.
            set { _show = value ?? ShowAll; OnPropertyChanged(nameof(Show)); MembersView?.Refresh(); }
        }

        public string MemberCountText
        {
            get
            {
                var g = SelectedItem;
                // For example, "12 of 340" is the group's current portion count against every
                // loaded portion, so it changes as rows are ticked.
                return g == null ? "" : $"{g.MenuItemPortions.Count} of {_allPortions.Count} items are in this group";
            }
        }

        public string UsageText
        {
            get => _usageText;
            private set { _usageText = value; OnPropertyChanged(nameof(UsageText)); }
        }

        /// <summary>The built-in 'AllItems' group; it cannot be renamed.</summary>
        public bool IsAllItemsGroup => SelectedItem != null && SelectedItem.Id > 0 && _storedName == "AllItems";

        protected override void OnSelectedItemChanged()
        {
            var group = SelectedItem;
            // Only a saved group (Id above zero) keeps its stored name, so a new group can never
            // count as AllItems.
            _storedName = group != null && group.Id > 0 ? group.Name : null;

            // Each row reads and writes this same group's collection, and it notifies the count
            // text when its tick changes.
            _members = group == null
                ? new List<PortionMember>()
                : _allPortions.Select(p => new PortionMember(p, group)
                {
                    MembershipChanged = () => OnPropertyChanged(nameof(MemberCountText))
                }).ToList();

            // The view belongs to the new list, so the filter is set again for each selection.
            MembersView = CollectionViewSource.GetDefaultView(_members);
            MembersView.Filter = o => MemberVisible((PortionMember)o);

            OnPropertyChanged(nameof(MembersView));
            OnPropertyChanged(nameof(MemberCountText));
            OnPropertyChanged(nameof(IsAllItemsGroup));

            UsageText = group == null || group.Id < 1 ? "" : DescribeUsage(group.Id);
        }

        private bool MemberVisible(PortionMember m)
        {
            // All conditions must pass: the product group, then the membership mode, then a
            // case-insensitive match of the search text in the name or the code.
            if (MemberGroupId.HasValue && m.ProductGroupId != MemberGroupId.Value) return false;

            if (Show == ShowMembers && !m.IsMember) return false;
            if (Show == ShowOthers && m.IsMember) return false;

            var s = MemberSearch?.Trim();
            if (string.IsNullOrEmpty(s)) return true;
            return (m.Name ?? "").IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0
                   || (m.Code ?? "").IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // Applies the tick to the rows that are showing, so 'Tick shown' after a search
        // ticks the search results and not the whole list.
        private void SetShown(bool member)
        {
            if (SelectedItem == null || MembersView == null) return;
            // The visible rows are copied first. After the loop, Refresh re-applies the filter, so
            // with 'Not in this group' showing, ticking them all makes them all disappear.
            foreach (PortionMember m in MembersView.Cast<PortionMember>().ToList())
                m.IsMember = member;
            MembersView.Refresh();
            OnPropertyChanged(nameof(MemberCountText));
        }

        // ------------------------------------------------------------------
        // What other parts of the POS pick this group by
        // ------------------------------------------------------------------
        private string DescribeUsage(int id)
        {
            var uses = new List<string>();
            uses.AddRange(Db.ComplimentsList.Where(x => x.EligibleItemGroupId == id)
                .Select(x => x.Name).ToList()
                .Select(n => "compliment " + n));

            // A group counts for a promotion when it is either the buy side or the get side, and
            // the names come from promotions that point at that rule.
            uses.AddRange(Db.PromotionBxGxsList.Where(x => x.BuyEligibleItemGroupId == id || x.GetEligibleItemGroupId == id)
                .SelectMany(x => Db.PromotionsList.Where(p => p.PromotionBxGxId == x.Id).Select(p => p.Name))
                .ToList()
                .Select(n => "promotion " + n));

            // Several mappings can point at the same print job, so the names are de-duplicated.
            uses.AddRange(Db.PrintJobMapingsList.Where(x => x.EligibilityGroupId == id)
                .Select(x => x.PrintJob.Name)
                .Distinct().ToList()
                .Select(n => "print job " + n));

            // BeforeDelete looks for the 'Used by' prefix, so this wording decides whether
            // deletion is blocked.
            return uses.Count == 0
                ? "Not used by any compliment, promotion or print job yet."
                : "Used by " + string.Join(", ", uses) + ".";
        }

        #region Validation

        protected override string Validate(EligibleItemGroup item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            var name = item.Name.Trim();

            // The trimmed name is compared against every other eligible group.
            if (Db.EligibleItemGroupsList.Any(x => x.Id != item.Id && x.Name == name))
                return "Another eligible group already uses this name.";

            // IsAllItemsGroup relies on the name stored at selection, so typing a new name into
            // AllItems is caught here.
            if (IsAllItemsGroup && name != "AllItems")
                return "'AllItems' cannot be renamed: new menu items, compliments and print rules look it up by this name.";

            return null;
        }

        protected override void BeforeSave(EligibleItemGroup item, bool isNew)
        {
            // Trimming here keeps stored names in the form that Validate compares against.
            item.Name = item.Name.Trim();
            item.AltName = SetupRules.OrDefault(item.AltName, item.Name);
        }

        protected override string GetDeleteWarning(EligibleItemGroup item)
            => "The menu items themselves are kept.";

        protected override void BeforeDelete(EligibleItemGroup item)
        {
            // This test uses the current name, unlike the rename guard.
            if (item.Name == "AllItems")
                throw new SetupRuleException("'AllItems' cannot be deleted: new menu items, compliments and print rules use it.");

            var used = DescribeUsage(item.Id);
            if (used.StartsWith("Used by"))
                throw new SetupRuleException("'" + item.Name + "' cannot be deleted. " + used + "\nChange those first.");

            // Only the links to portions are cleared before deletion, and the portions stay, as
            // the delete warning says.
            item.MenuItemPortions.Clear();
        }

        #endregion
    }
}
