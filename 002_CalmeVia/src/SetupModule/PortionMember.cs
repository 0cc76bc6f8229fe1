/*
 * Represents one menu portion as a tickable row for a given eligible group. The display fields are
 * copied from the portion's menu item once, at construction. IsMember reads and edits the group's
 * MenuItemPortions collection directly, so ticks change the group entity itself.
 */
using System;
using CalmeVia.Common;
using EvvaTra.Domain.Models.Menu;

namespace CalmeVia.SetupModule
{
    /// <summary>One portion in the member list, with its tick against the open eligible group.</summary>
    public class PortionMember : ViewModelBase
    {
        private readonly EligibleItemGroup _group;

        public PortionMember(MenuItemPortion portion, EligibleItemGroup group)
        {
            Portion = portion;
            _group = group;
            var item = portion.menuItem;
            Code = item?.ItemCode;
            // A portion named Normal, or with no name, shows only the item name; otherwise the row
            // reads, for example, Latte (Large).
            Name = item?.ItemName + (string.IsNullOrEmpty(portion.PortionName) || portion.PortionName == "Normal" ? "" : " (" + portion.PortionName + ")");
            ProductGroup = item?.menuItemGroup?.GroupName;
            ProductGroupId = item?.MenuItemGroupId ?? 0;
            IsActiveItem = item?.IsActive ?? true;
        }

        public MenuItemPortion Portion { get; }
        public string Code { get; }
        public string Name { get; }
        public string ProductGroup { get; }
        public int ProductGroupId { get; }
        public bool IsActiveItem { get; }

        public bool IsMember
        {
            get => _group.MenuItemPortions.Contains(Portion);
            set
            {
                // Setting the same value does nothing, so a portion is never added twice and no
                // change is raised.
                if (value == IsMember) return;
                if (value) _group.MenuItemPortions.Add(Portion);
                else _group.MenuItemPortions.Remove(Portion);
                OnPropertyChanged(nameof(IsMember));
                MembershipChanged?.Invoke();
            }
        }

        public Action MembershipChanged { get; set; }
    }
}
