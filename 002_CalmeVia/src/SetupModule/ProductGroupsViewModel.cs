/*
 * Drives product group setup: groups are listed by name with their menu items loaded, a name must
 * be present and unique once trimmed, and a group that still holds menu items cannot be deleted.
 */
using System;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;

namespace CalmeVia.SetupModule
{
    public class ProductGroupsViewModel : MasterViewModel<MenuItemGroup>
    {
        public override string Title { get { return "Product Groups"; } }
        protected override string ItemTypeName { get { return "product group"; } }

        protected override IQueryable<MenuItemGroup> Query(DataContext db)
        {
            // Include loads each group's menuItems so BeforeDelete can count them from the loaded
            // collection.
            return db.menuItemGroupsList.Include(x => x.menuItems).OrderBy(x => x.GroupName);
        }

        protected override int GetId(MenuItemGroup item) { return item.Id; }
        protected override string GetDisplayName(MenuItemGroup item) { return item.GroupName; }

        protected override string Validate(MenuItemGroup item)
        {
            if (string.IsNullOrWhiteSpace(item.GroupName)) return "Enter a group name.";
            var name = item.GroupName.Trim();
            // Excluding the group's own id lets an edited group keep its name; the trimmed name is
            // compared, which matches what BeforeSave stores.
            if (Db.menuItemGroupsList.Any(x => x.Id != item.Id && x.GroupName == name)) return "Another group already uses this name.";
            return null;
        }

        protected override void BeforeSave(MenuItemGroup item, bool isNew) { item.GroupName = item.GroupName.Trim(); }

        protected override void BeforeDelete(MenuItemGroup item)
        {
            // A null collection counts as no items, so the delete goes ahead.
            var used = item.menuItems != null ? item.menuItems.Count : 0;
            if (used > 0)
                throw new SetupRuleException(string.Format("'{0}' still has {1} menu item(s). Move them to another group first.", item.GroupName, used));
        }
    }

}
