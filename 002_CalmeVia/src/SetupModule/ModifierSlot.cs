/*
 * Gives setup screens direct access to one menu item portion. ModifierSlot exposes one of the
 * portion's nine numbered modifier group fields by slot number. EligibleChoice shows one eligible
 * item group as a checkbox over the portion's group collection. ItemButtonRow is a plain row of
 * button text. Both view models keep the portion they are given, so edits made through them change
 * that same object.
 */
using CalmeVia.Common;
using EvvaTra.Domain.Models.Menu;
using System.Collections.Generic;
using System.Windows.Controls;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Modifier groups are ModifierGroupId1..9 fields on the portion (not a list).
    /// </summary>
    public class ModifierSlot : ViewModelBase
    {
        /// <summary>
        /// Held by reference, so several slots built on one portion all read and write the same
        /// object.
        /// </summary>
        private readonly MenuItemPortion _portion;

        public ModifierSlot(MenuItemPortion portion, int number)
        {
            _portion = portion;
            // The number is not range-checked here; a value outside 1..8 reaches the ninth field
            // through Get and Set.
            Number = number;
        }

        public int Number { get; }
        public string Label => $"Modifier group {Number}";

        public int GroupId
        {
            // Read on every access rather than cached, so a change made elsewhere on the portion
            // shows on the next read.
            get => Get(_portion, Number);
            set
            {
                Set(_portion, Number, value);
                OnPropertyChanged(nameof(GroupId));
            }
        }

        /// <summary>
        /// Slots 1..8 map to their fields; the default branch takes 9 and every other value, so
        /// slot 0 or 12 both read ModifierGroupId9.
        /// </summary>
        public static int Get(MenuItemPortion p, int slot)
        {
            switch (slot)
            {
                case 1: return p.ModifierGroupId1;
                case 2: return p.ModifierGroupId2;
                case 3: return p.ModifierGroupId3;
                case 4: return p.ModifierGroupId4;
                case 5: return p.ModifierGroupId5;
                case 6: return p.ModifierGroupId6;
                case 7: return p.ModifierGroupId7;
                case 8: return p.ModifierGroupId8;
                default: return p.ModifierGroupId9;
            }
        }

        /// <summary>
        /// Uses the same mapping as Get, so a value written for slot n is the one read back for
        /// slot n.
        /// </summary>
        public static void Set(MenuItemPortion p, int slot, int value)
        {
            switch (slot)
            {
                case 1: p.ModifierGroupId1 = value; break;
                case 2: p.ModifierGroupId2 = value; break;
                case 3: p.ModifierGroupId3 = value; break;
                case 4: p.ModifierGroupId4 = value; break;
                case 5: p.ModifierGroupId5 = value; break;
                case 6: p.ModifierGroupId6 = value; break;
                case 7: p.ModifierGroupId7 = value; break;
                case 8: p.ModifierGroupId8 = value; break;
                default: p.ModifierGroupId9 = value; break;
            }
        }
    }

    public class EligibleChoice : ViewModelBase
    {
        private readonly MenuItemPortion _portion;

        public EligibleChoice(EligibleItemGroup group, MenuItemPortion portion)
        {
            Group = group;
            _portion = portion;
        }

        public EligibleItemGroup Group { get; }
        public string Name => Group.Name;

        public bool IsChecked
        {
            get => _portion.EligibleItemGroups.Contains(Group);
            set
            {
                // Returns early when the state already matches, so checking a checked box neither
                // adds the group twice nor raises a change.
                if (value == IsChecked) return;
                if (value) _portion.EligibleItemGroups.Add(Group);
                else _portion.EligibleItemGroups.Remove(Group);
                OnPropertyChanged(nameof(IsChecked));
            }
        }
    }

    /// <summary>
    /// Plain data holder without change notification, so later edits to its properties do not
    /// refresh a bound view.
    /// </summary>
    public class ItemButtonRow
    {
        public int Id { get; set; }
        public string Menu { get; set; }
        public string Category { get; set; }
        public string ButtonText { get; set; }
        public string LocalButtonText { get; set; }
    }
}
