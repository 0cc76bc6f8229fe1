/*
 * Backs the user role setup screen, where a role's editable rights are a fixed catalog of actions
 * mapped onto the role's Permission rows. When a role is selected, its stored rows become a
 * case-insensitive action map, and a fresh checkbox list grouped by area is built from the
 * catalog. Validate checks those checkboxes and BeforeSave writes them back, adding missing rows
 * and merging duplicates. A user who is not the master cannot remove Manage rights from their own
 * role or deactivate it. A role in use cannot be deleted; otherwise its permission and
 * role-specific configuration rows are removed with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Data;
using CalmeVia.Global;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// User Roles master. A role is its set of permissions (Permission rows bound to the
    /// role) plus its report level. The permission catalog is a fixed list.
    /// </summary>
    public class UserRolesViewModel : MasterViewModel<UserRole>
    {
        /// <summary>
        /// Each entry is {action key, group heading, display name, description}. The key is matched
        /// to Permission.Action case-insensitively, the heading drives the grouping of
        /// PermissionsView, and the entry order is the order on screen.
        /// </summary>
        private static readonly string[][] Catalog =
        {
            // POS
            new[] { "MainPOS", "POS", "Open the POS", "Take orders" },
            new[] { "CreateTicket", "POS", "Create ticket", "Start a new ticket" },
            new[] { "ModifyTicket", "POS", "Modify ticket", "Change an existing ticket" },
            new[] { "AddNewOrder", "POS", "Add new order", "Add items to a ticket" },
            new[] { "CancelOrder", "POS", "Cancel order", "Remove items not yet sent" },
            new[] { "VoidOrder", "POS", "Void order", "Void items already sent to the kitchen" },
            new[] { "MoveOrder", "POS", "Move order", "Move items to another ticket" },
            new[] { "AllowComps", "POS", "Compliments / discounts", "Give compliments and discounts" },
            new[] { "ReOpenTicket", "POS", "Re-open ticket", "Open a closed ticket again" },
            new[] { "ApproveDeposit", "POS", "Approve deposit", "Approve cash deposits" },
            new[] { "ApprovingManager", "POS", "Approving manager", "Can approve actions for other users" },
            // Business date
            new[] { "MainBusinessDate", "BUSINESS DATE", "Business date", "Open the business date screen" },
            new[] { "OpenBusinessDate", "BUSINESS DATE", "Open business date", "Start a new day" },
            new[] { "CloseBusinessDate", "BUSINESS DATE", "Close business date", "End of day" },
            // Back office
            new[] { "MainTicketsList", "BACK OFFICE", "Tickets list", "See and search tickets" },
            new[] { "MainReport", "BACK OFFICE", "Reports", "Open reports" },
            new[] { "MainManage", "BACK OFFICE", "Manage / Setup", "Setup, menu items, customers" }
        };

        public Array ReportLevels { get; } = Enum.GetValues(typeof(enReportLevel));

        private ObservableCollection<PermissionItem> _permissions = new ObservableCollection<PermissionItem>();

        public ObservableCollection<PermissionItem> Permissions
        {
            get { return _permissions; }
            // Replacing the list also rebuilds the grouped view over it, so the screen never keeps
            // a view of an old collection; both change notifications are raised.
            private set
            {
                _permissions = value;

                var view = new ListCollectionView(value);
                // Grouping by the Group property produces the POS, BUSINESS DATE and BACK OFFICE
                // sections.
                view.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                PermissionsView = view;

                OnPropertyChanged("Permissions");
                OnPropertyChanged("PermissionsView");
            }
        }

        public ICollectionView PermissionsView { get; private set; }

        private string _usageText;
        /// <summary>
        /// Shows how many employees use the selected role; it stays empty for a new role.
        /// </summary>
        public string UsageText
        {
            get { return _usageText; }
            private set { _usageText = value; OnPropertyChanged("UsageText"); }
        }

        public override string Title => "User Roles";
        protected override string ItemTypeName => "user role";

        protected override IQueryable<UserRole> Query(EvvaTra.Domain.DataContext db)
        {
            // Employees is loaded with each role so the usage text and the delete check can count
            // them from the role itself.
            return db.UserRolesList.Include(x => x.Permissions).Include(x => x.Employees).OrderBy(x => x.Name);
        }

        protected override int GetId(UserRole item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(UserRole item)
        {
            return item.Name;
        }

        protected override UserRole CreateNew()
        {
            // New roles start active with the System report level.
            return new UserRole { IsActive = true, ReportLevel = enReportLevel.System };
        }

        protected override void OnSelectedItemChanged()
        {
            var item = SelectedItem;
            // With no selection the map is empty, so every checkbox starts unchecked.
            var storedPermissions = item?.Permissions ?? new List<Permission>();
            // duplicate rows of one action count as checked if any of them is
            var storedMap = storedPermissions
                .GroupBy(p => p.Action ?? "", StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.Any(p => p.Value), StringComparer.OrdinalIgnoreCase);

            // Catalog actions with no stored row start unchecked, and stored actions outside the
            // catalog are not shown. Example: rows "mainpos" = false and "MainPOS" = true fold
            // into one key, so the MainPOS checkbox is ticked.
            Permissions = new ObservableCollection<PermissionItem>(Catalog.Select(c =>
            {
                bool value;
                return new PermissionItem
                {
                    Action = c[0],
                    Group = c[1],
                    Name = c[2],
                    Description = c[3],
                    IsChecked = storedMap.TryGetValue(c[0], out value) && value
                };
            }));

            // An Id below 1 means the role has not been saved yet.
            UsageText = item == null || item.Id < 1
                ? ""
                : string.Format("{0} employee(s) have this role.", item.Employees.Count);
        }

        protected override string Validate(UserRole item)
        {
            if (string.IsNullOrWhiteSpace(item.Name))
                return "Enter a name.";

            // Trimmed before comparing because BeforeSave stores the name trimmed.
            string name = item.Name.Trim();
            if (Db.UserRolesList.Any(x => x.Id != item.Id && x.Name == name))
                return "Another role already uses this name.";

            // Whoever is not the master must keep Manage rights, otherwise he locks
            // himself out of Setup with no way back (as he cannot edit others then).
            if (!Settings.IsMasterLogged && Settings.ThisUser != null
                && item.Id == Settings.ThisUser.UserRoleId)
            {
                // Reads the on-screen checkboxes rather than item.Permissions, because the rows
                // are only updated in BeforeSave, after validation.
                bool canManage = Permissions.Any(p => p.Action == "MainManage" && p.IsChecked);
                if (!canManage)
                    return "This is your own role: removing 'Manage / Setup' would lock you out of Setup.";
                if (!item.IsActive)
                    return "This is your own role and cannot be made inactive.";
            }
            return null;
        }

        protected override void BeforeSave(UserRole item, bool isNew)
        {
            item.Name = item.Name.Trim();

            // Sync the checked catalog entries with the Permission rows of the role.
            foreach (var perm in Permissions)
            {
                // Matched case-insensitively, the same way OnSelectedItemChanged builds its map.
                var existing = item.Permissions.Where(
                    x => string.Equals(x.Action, perm.Action, StringComparison.OrdinalIgnoreCase)).ToList();

                if (existing.Count == 0)
                {
                    // A row is added even when the action is unchecked, so after a save every
                    // catalog action has an explicit row.
                    item.Permissions.Add(new Permission { Action = perm.Action, Value = perm.IsChecked });
                }
                else
                {
                    // The first row takes the checkbox value and the others are removed, so the
                    // next load finds a single row for the action.
                    existing[0].Value = perm.IsChecked;
                    foreach (var duplicate in existing.Skip(1))
                    {
                        item.Permissions.Remove(duplicate);
                        // A row that is only in Added state is just dropped from the collection; a
                        // stored row is also removed through the set so it is deleted.
                        if (Db.Entry(duplicate).State != System.Data.Entity.EntityState.Added)
                            Db.PermissionsList.Remove(duplicate);
                    }
                }
            }
            // Permission rows not in the catalog cannot be edited from here:
            // they are kept untouched (they remain part of item.Permissions).
        }

        protected override void BeforeDelete(UserRole item)
        {
            // The count comes from the Employees loaded by Query.
            if (item.Employees.Count > 0)
                throw new SetupRuleException(string.Format(
                    "{0} employee(s) have the role '{1}'. Give them another role first.", item.Employees.Count, item.Name));

            // Copied to a local so the query below compares against a plain integer.
            int roleId = item.Id;
            // Iterates over a copy because removing through the set can change item.Permissions
            // during the loop.
            foreach (Permission perm in item.Permissions.ToList())
                Db.PermissionsList.Remove(perm);

            // Configurations that were specific to this role are removed too.
            foreach (var cfg in Db.BoolConfRolesList.Where(x => x.UserRoleId == roleId).ToList())
                Db.BoolConfRolesList.Remove(cfg);
        }
    }
}
