/*
 * Fills an empty database with six menu groups and their items, one tax template, three revenue
 * centers with tables, a screen menu with one category per group, and a terminal. Generate works
 * in steps on one DataContext and saves after each, so later steps can use generated ids and read
 * back saved rows; CreateCategory queries items from the database, so items must be saved before
 * the screen menu is built. Each step runs only when its table is empty, and the branch and tax
 * template reuse the first existing row.
 */
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using System.Collections.Generic;
using System.Linq;

namespace CalmeVia.Common
{
    /// <summary>
    /// Seeds a working menu and floor on an empty database. Only runs when the operator
    /// agrees, and never inserts anything that already exists.
    /// </summary>
    public static class SampleData
    {
        /// <summary>
        /// The order sets each group's index for item codes and the order of categories on the
        /// screen menu; every name must also be a key in ItemsByGroup or the lookup in AddItems
        /// throws.
        /// </summary>
        private static readonly string[] CategoryNames =
        {
            "Coffee", "Chocolate", "Pastry", "Beverages", "Rice", "Meat"
        };

        private static readonly Dictionary<string, string[]> ItemsByGroup = new Dictionary<string, string[]>
        {
            { "Coffee", new[] { "Cappuccino", "Cafe Latte", "American Coffee", "Italian Coffee", "Karak Coffee", "Tea" } },
            { "Chocolate", new[] { "Chocolate Milk", "Chocolate Dark", "Chocolate White", "Chocolate With Coffee", "Oreo Chocolate", "Chocolate Biscuit" } },
            { "Pastry", new[] { "Snickers Cheese Cake", "Red Velvet Cake", "Oreo Chocolate Cake", "Crunchy Chocolate", "Souffle", "Molten" } },
            { "Beverages", new[] { "Water", "Orange Juice", "Mango Juice", "Avocado Juice", "Pineapple Juice", "Cocktail" } },
            { "Rice", new[] { "Ghee Rice", "White Rice", "Biryani Rice", "Kabsa" } },
            { "Meat", new[] { "Chicken Fry", "Beef Fry", "Chicken Chilly", "Beef Chilly", "Chicken Kadai", "Fish Fry" } }
        };

        public static void Generate()
        {
            using (var db = new DataContext())
            {
                var branch = db.BranchsList.FirstOrDefault();

                // A new branch is only added here; the SaveChanges below gives it an Id before the
                // terminal uses it.
                if (branch == null)
                {
                    branch = new Branch { Name = "Default Branch", Code = 1 };
                    db.BranchsList.Add(branch);
                }

                var taxTemplate = db.TaxTemplatesList.FirstOrDefault();

                if (taxTemplate == null)
                {
                    taxTemplate = new TaxTemplate
                    {
                        Name = "VAT@15%",
                        TaxType = enTaxType.Inclusive,
                        TaxRate = 15
                    };
                    db.TaxTemplatesList.Add(taxTemplate);
                }

                // One save assigns ids to any new branch and tax template; AddItems needs
                // taxTemplate.Id.
                db.SaveChanges();

                // Items are added only when no group exists at all, so a partly filled menu is
                // left as it is.
                if (!db.menuItemGroupsList.Any())
                {
                    AddItems(db, taxTemplate.Id);
                    db.SaveChanges();
                }

                if (!db.RevenueCentersList.Any())
                {
                    AddRevenueCenter(db, 1, "BAR");
                    AddRevenueCenter(db, 2, "SINGLE SECTION");
                    AddRevenueCenter(db, 3, "FAMILY SECTION");
                    db.SaveChanges();
                }

                // The terminal is created only together with a new screen menu; an existing menu
                // with no terminal is left to InsertMinimumSetup in DatabaseStartup.
                if (!db.ScreenMenusList.Any())
                {
                    var screenMenu = new ScreenMenu
                    {
                        Name = "Menu",
                        CategoryColumnCount = 1,
                        CategoryColumnWidthRate = 25
                    };

                    db.ScreenMenusList.Add(screenMenu);

                    // Categories are built from groups matched by name; a name with no saved group
                    // yields an empty category.
                    foreach (string groupName in CategoryNames)
                        screenMenu.ScreenMenuCategories.Add(CreateCategory(db, groupName));

                    // Saves the menu with its categories and buttons so screenMenu.Id is set for
                    // the terminal.
                    db.SaveChanges();

                    if (!db.TerminalsList.Any())
                    {
                        db.TerminalsList.Add(new Terminal
                        {
                            Name = "TERMINAL1",
                            screenManuId = screenMenu.Id,
                            BranchId = branch.Id,
                            AutoLogout = false
                        });
                        db.SaveChanges();
                    }
                }
            }
        }

        private static void AddItems(DataContext db, int taxTemplateId)
        {
            int groupIndex = 0;

            foreach (string groupName in CategoryNames)
            {
                groupIndex++;

                var group = new MenuItemGroup { GroupName = groupName };
                int itemIndex = 0;

                foreach (string itemName in ItemsByGroup[groupName])
                {
                    itemIndex++;

                    // ItemCode is groupIndex*10 + itemIndex: Coffee is group 1, so Cappuccino is
                    // 11 and Tea 16; Meat is group 6, so Fish Fry is 66.
                    var item = new MenuItem
                    {
                        ItemCode = (groupIndex * 10 + itemIndex).ToString(),
                        ItemName = itemName,
                        SeconfName = itemName,
                        TaxTemplateId = taxTemplateId,
                        IsActive = true
                    };

                    // Each item gets one portion, Normal, at price 10 with multiplier 1.
                    item.menuItemPortions.Add(new MenuItemPortion
                    {
                        PortionName = "Normal",
                        Multiplier = 1,
                        Price = 10
                    });

                    group.menuItems.Add(item);
                }

                // Items and portions are added with their group through the navigation
                // collections; the caller's SaveChanges stores them.
                db.menuItemGroupsList.Add(group);
            }
        }

        private static ScreenMenuCategory CreateCategory(DataContext db, string name)
        {
            var category = new ScreenMenuCategory
            {
                Name = name,
                ButtonText = name,
                ColumnCount = 4,
                MainButtonStyle = enFlatStyle.Popup,
                MainButtonBackColor = "MediumVioletRed",
                MainButtonForeColor = "WhiteSmoke",
                MainButtonHeight = 60,
                MainFontSize = 15,
                MenuItemButtonStyle = enFlatStyle.Popup,
                MenuItemButtonBackColor = "Ivory",
                MenuItemButtonForeColor = "Black",
                MenuItemButtonHeight = 60,
                MenuItemFontSize = 15,
                WrapText = true
            };

            // This queries the database rather than pending changes, so it finds only items saved
            // before the call, matched by their group's name.
            var groupItems = db.menuItemsList
                .Where(x => x.menuItemGroup.GroupName == name)
                .ToList();

            foreach (MenuItem menuItem in groupItems)
            {
                category.ScreenMenuItems.Add(new ScreenMenuItem
                {
                    Name = menuItem.ItemName,
                    Quantity = 1,
                    AutoSelect = true,
                    ButtonStyle = enFlatStyle.Popup,
                    ButtonBackColor = "Ivory",
                    ButtonForeColor = "Black",
                    FontSize = 15,
                    MenuItemId = menuItem.Id
                });
            }

            return category;
        }

        private static void AddRevenueCenter(DataContext db, int number, string name)
        {
            var revenueCenter = new RevenueCenter
            {
                RevenueCenterId = number,
                Name = name
            };

            var layout = new EntityLayout
            {
                Name = name,
                AlternateName = name,
                BackColor = "WhiteSmoke"
            };

            revenueCenter.EntityLayouts.Add(layout);

            // There are six tables per center with these seat counts in order; even positions are
            // round and odd ones square, so Table11 is round with 4 seats and Table12 square with
            // 6.
            int[] seats = { 4, 6, 8, 10, 4, 4 };

            for (int i = 0; i < seats.Length; i++)
            {
                // Table numbers are the center number*10 plus position: center 1 gives Table11 to
                // Table16, and center 3 gives Table31 to Table36.
                int tableNumber = number * 10 + i + 1;

                revenueCenter.Entities.Add(new Entity
                {
                    Name = "Table" + tableNumber,
                    AlternateName = "Table" + tableNumber,
                    Number = tableNumber,
                    NumberOfSeats = seats[i],
                    TableStyle = i % 2 == 0 ? enDineInTableStyle.Round : enDineInTableStyle.Square,
                    FontSize = 10,
                    ForeColor = "Blue"
                });
            }

            // Not saved here; Generate saves all three centers together.
            db.RevenueCentersList.Add(revenueCenter);
        }
    }
}
