/*
 * Edits screen menus and builds the choices for a menu's default category. Picking a menu rebuilds
 * those choices from its own categories, with a "(none)" entry first, and shows how many
 * categories it has and which terminals point at it through screenManuId. Validation keeps names
 * unique and layout numbers in range. Delete is refused while any terminal uses the menu or it
 * still has categories.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domain = EvvaTra.Domain;

namespace CalmeVia.SetupModule
{
    public class CategoryChoice
    {
        public int? Id { get; set; }
        public string Name { get; set; }

        // Equal by Id, so a rebuilt list still holds the picked choice and the combo keeps it.
        public override bool Equals(object obj) => obj is CategoryChoice c && c.Id == Id;
        /// <summary>
        /// the hash comes from Id to match Equals; the "(none)" choice has a null Id, which hashes
        /// to 0, and any two "(none)" entries are equal
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();
    }

    public class ScreenMenusViewModel : MasterViewModel<Domain.Models.Menu.ScreenMenu>
    {
        public ScreenMenusViewModel() { }

        public override string Title { get { return "Screen Menus"; } }
        protected override string ItemTypeName { get { return "screen menu"; } }

        private List<CategoryChoice> _defaultCategoryChoices = new List<CategoryChoice>();
        private string _usageText;

        /// <summary>categories of the selected menu plus the (none) choice, for the default category box</summary>
        public List<CategoryChoice> DefaultCategoryChoices
        {
            get { return _defaultCategoryChoices; }
            private set { _defaultCategoryChoices = value; OnPropertyChanged("DefaultCategoryChoices"); }
        }

        /// <summary>where the menu is used, as info text</summary>
        public string UsageText
        {
            get { return _usageText; }
            private set { _usageText = value; OnPropertyChanged("UsageText"); }
        }

        protected override IQueryable<Domain.Models.Menu.ScreenMenu> Query(Domain.DataContext db)
        {
            // categories are loaded with each menu so the choices and category count need no
            // further query
            return db.ScreenMenusList.Include(x => x.ScreenMenuCategories).OrderBy(x => x.Name);
        }

        protected override int GetId(Domain.Models.Menu.ScreenMenu item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(Domain.Models.Menu.ScreenMenu item)
        {
            return item.Name;
        }

        protected override Domain.Models.Menu.ScreenMenu CreateNew()
        {
            // default layout: all categories in one column
            return new Domain.Models.Menu.ScreenMenu()
            {
                CategoryColumnCount = 1,
                CategoryColumnWidthRate = 25,
            };
        }

        protected override void OnSelectedItemChanged()
        {
            // the "(none)" entry, with a null Id, always comes first, followed by the menu's
            // categories ordered by SortOrder and then Name
            var choices = new List<CategoryChoice>() { new CategoryChoice() { Id = null, Name = "(none)" } };
            if (SelectedItem != null)
            {
                choices.AddRange(SelectedItem.ScreenMenuCategories
                                 .OrderBy(x => x.SortOrder).ThenBy(x => x.Name)
                                 .Select(x => new CategoryChoice() { Id = x.Id, Name = x.Name }));
            }
            DefaultCategoryChoices = choices;
            UsageText = "";
            // usage is only looked up for a saved menu; a new one shows no text
            if (SelectedItem != null && SelectedItem.Id > 0 && Db != null)
            {
                int menuId = SelectedItem.Id;
                var terminals = Db.TerminalsList.Where(t => t.screenManuId == menuId).Select(t => t.Name).ToList();
                // gives, for example, "3 categories. Used by: A, B", or "3 categories. No terminal
                // uses this menu." when no terminal points at it
                UsageText = SelectedItem.ScreenMenuCategories.Count + " categories. "
                              + (terminals.Count == 0 ? "No terminal uses this menu." : "Used by: " + string.Join(", ", terminals));
            }
        }

        protected override string Validate(Domain.Models.Menu.ScreenMenu item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            string name = item.Name.Trim();
            // the trimmed name is checked against the other stored menus, so a name differing only
            // by surrounding spaces clashes
            if (Db.ScreenMenusList.Any(x => x.Id != item.Id && x.Name == name)) return "Another screen menu already uses this name.";
            if (item.CategoryColumnCount < 1 || item.CategoryColumnCount > 6) return "Category columns must be between 1 and 6.";
            if (item.CategoryColumnWidthRate < 5 || item.CategoryColumnWidthRate > 80) return "Category panel width must be between 5 and 80 (%).";
            return null;
        }

        protected override void BeforeSave(Domain.Models.Menu.ScreenMenu item, bool isNew)
        {
            item.Name = item.Name.Trim();
        }

        protected override void BeforeDelete(Domain.Models.Menu.ScreenMenu item)
        {
            // terminals are linked by Terminal.screenManuId
            var terminals = Db.TerminalsList.Where(t => t.screenManuId == item.Id).Select(t => t.Name).ToList();
            if (terminals.Count > 0)
                throw new SetupRuleException("'" + item.Name + "' is used by terminal(s): " + string.Join(", ", terminals) + ".\n"
                                             + "Assign another menu to them first.");
            if (item.ScreenMenuCategories.Count > 0)
                throw new SetupRuleException(string.Format("'{0}' still has {1} categories. Delete them in Menu Categories first.", item.Name, item.ScreenMenuCategories.Count));
        }
    }
}
