/*
 * Hosts the setup screens: a grouped navigation list and a content area showing the chosen page.
 * Each nav item builds its page on first selection and keeps it, so returning to a page reuses the
 * same view model, whose EnsureLoaded decides whether to load again. Items that open their own
 * window are run and then deselected. Closing disposes every disposable page view model and
 * reloads the app's shared data. OpenIfAuthorized checks rights before showing the window and can
 * preselect a page.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalmeVia.SetupModule
{
    public partial class SetupWindow : Window
    {
        /// <summary>
        /// Group headers; items sharing a string fall under one heading in the list.
        /// </summary>
        private const string GroupStore = "STORE";
        private const string GroupFloor = "FLOOR";
        private const string GroupMenu = "MENU";
        private const string GroupSales = "SALES";
        private const string GroupPayments = "PAYMENTS & TAX";
        private const string GroupPrinting = "PRINTING";
        private const string GroupPeople = "PEOPLE";
        private const string GroupSystem = "AUTOMATION & TOOLS";
        /// <summary>
        /// Public so a caller can pass them as startPage and match the nav item's title exactly.
        /// </summary>
        public const string MenuItemsTitle = "Menu Items";
        public const string EligibleGroupsTitle = "Eligible Groups";
        public const string CustomersTitle = "Customers";
        /// <summary>
        /// Holds the items for the window's life; their cached Page values are what OnClosed
        /// disposes.
        /// </summary>
        public List<SetupNavItem> NavItems { get; }

        public SetupWindow()
        {
            // The order here is the display order. With no sort applied, groups appear in the
            // order of their first item, so PRINTING is shown before PAYMENTS & TAX.
            NavItems = new List<SetupNavItem>
            {
                new SetupNavItem(GroupStore, "Company", PackIconKind.OfficeBuilding, () => new CompanyPage()),
                new SetupNavItem(GroupStore, "Branches", PackIconKind.StorefrontOutline, () => new BranchesPage()),
                new SetupNavItem(GroupStore, "Terminals", PackIconKind.MonitorCellphone, () => new TerminalsPage()),

                new SetupNavItem(GroupFloor, "Revenue Centers", PackIconKind.Table, () => new RevenueCentersPage()),
                new SetupNavItem(GroupFloor, "Tables", PackIconKind.TableFurniture, () => new TablesPage()),
                new SetupNavItem(GroupFloor, "Table Layouts", PackIconKind.ViewGridOutline, () => new TableLayoutsPage()),
                new SetupNavItem(GroupFloor, "Room Types", PackIconKind.BedKing, () => new RoomTypesPage()),
                new SetupNavItem(GroupFloor, "Rooms", PackIconKind.BedOutline, () => new RoomsPage()),

                new SetupNavItem(GroupMenu, MenuItemsTitle, PackIconKind.SilverwareForkKnife, () => new MenuItemsPage()),
                new SetupNavItem(GroupMenu, "Product Groups", PackIconKind.TagMultipleOutline, () => new ProductGroupsPage()),
                new SetupNavItem(GroupMenu, "Modifier Groups", PackIconKind.PlaylistEdit, () => new ModifierGroupsPage()),
                new SetupNavItem(GroupMenu, "Screen Menus", PackIconKind.MonitorDashboard, () => new ScreenMenusPage()),
                new SetupNavItem(GroupMenu, "Menu Categories", PackIconKind.ViewDashboardOutline, () => new MenuCategoriesPage()),
                new SetupNavItem(GroupMenu, EligibleGroupsTitle, PackIconKind.ViewGridPlusOutline, () => new EligibleGroupsPage()),

                new SetupNavItem(GroupSales, "Ticket Types", PackIconKind.ReceiptTextOutline, () => new TicketTypesPage()),
                new SetupNavItem(GroupSales, "Compliments", PackIconKind.GiftOutline, () => new ComplimentsPage()),
                new SetupNavItem(GroupSales, "Promotions", PackIconKind.Tag, () => new PromotionsPage()),

                new SetupNavItem(GroupPrinting, "Printers", PackIconKind.PrinterSettings, () => new PrintersPage()),
                new SetupNavItem(GroupPrinting, "Print Templates", PackIconKind.FileDocumentEdit, () => new PrintTemplatesPage()),
                new SetupNavItem(GroupPrinting, "Print Jobs", PackIconKind.PrinterCheck, () => new PrintJobsPage()),

                new SetupNavItem(GroupPayments, "Payment Modes", PackIconKind.CashMultiple, () => new PaymentModesPage()),
                new SetupNavItem(GroupPayments, "Tax Templates", PackIconKind.SealVariant, () => new TaxTemplatesPage()),
                new SetupNavItem(GroupPayments, "Accounts", PackIconKind.BankOutline, () => new AccountsPage()),

                new SetupNavItem(GroupPeople, "Employees", PackIconKind.Account, () => new EmployeesPage()),
                new SetupNavItem(GroupPeople, "User Roles", PackIconKind.ShieldCrownOutline, () => new UserRolesPage()),
                new SetupNavItem(GroupPeople, CustomersTitle, PackIconKind.AccountMultipleOutline, () => new CustomersPage()),
                new SetupNavItem(GroupPeople, "Vendors", PackIconKind.TruckCheckOutline, () => new VendorsPage()),

                new SetupNavItem(GroupSystem, "Actions", PackIconKind.LightningBoltOutline, () => new AppActionsPage()),
                new SetupNavItem(GroupSystem, "Events", PackIconKind.ApplicationCogOutline, () => new AppEventsPage()),
                new SetupNavItem(GroupSystem, "Tools", PackIconKind.ToolboxOutline, () => new ToolsPage()),
                new SetupNavItem(GroupSystem, "Appearance", PackIconKind.Palette, () => new AppearancePage()),
            };

            // NavList exists only after InitializeComponent, so the view is attached after it.
            InitializeComponent();
            // Grouping by the Group property is set on the default collection view, so the list
            // shows items under their group strings.
            var view = CollectionViewSource.GetDefaultView(NavItems);
            view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(SetupNavItem.Group)));
            NavList.ItemsSource = view;
        }

        private void NavList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also reached when the selection is cleared below. A null selection leaves here
            // without doing anything.
            if (!(NavList.SelectedItem is SetupNavItem item)) return;
            try
            {
                if (item.OpensWindow)
                {
                    // The action item only opens a window, so it is not left selected.
                    NavList.SelectedItem = null;
                    item.OpenWindow(this);
                    return;
                }
                // Created lazily and cached on the item, so each page is built at most once per
                // window.
                if (item.Page == null) item.Page = item.CreatePage();
                PageHost.Content = item.Page;
                // Called on every visit; the view model decides whether to load again.
                if (item.Page.DataContext is ISetupPageViewModel vm) vm.EnsureLoaded();
            }
            catch (Exception ex)
            {
                // A page that fails to open is logged and reported, and the window stays open.
                Logger.Error(ex, $"Opening setup page '{item.Title}' failed");
                MyMessageBox.MyErrorMessage($"Could not open {item.Title}:\n{ex.Message}");
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        protected override void OnClosed(EventArgs e)
        {
            // Disposes page view models so resources they hold, such as CompanyViewModel's
            // database context, are released. Pages that were never opened have no Page and are
            // skipped.
            foreach (var item in NavItems)
                (item.Page?.DataContext as IDisposable)?.Dispose();
            // Pick up anything that was saved here so the cashier screens stay in sync.
            try { Common.App.ReloadGlobalData(); }
            catch (Exception ex) { Logger.Error(ex, "Reloading global data after setup failed"); }
            base.OnClosed(e);
        }

        /// <summary>
        /// Entry point for the "Setup" button: the master user, or a logged-in employee whose
        /// role grants the 'MainManage' form right.
        /// <paramref name="startPage"/> optionally jumps straight to one of the listed pages.
        /// </summary>
        public static void OpenIfAuthorized(Window owner, string startPage = null)
        {
            // The master login bypasses the role check entirely.
            if (!Global.Settings.IsMasterLogged)
            {
                // With nobody logged in, the check fails without calling IsAuthorized, and the
                // message then greets a blank name.
                if (Global.Settings.ThisUser == null ||
                    !StaticLibrary.IsAuthorized(Global.Settings.ThisUser.UserRoleId, "MainManage", true))
                {
                    ExMessageBox.Show("Sorry " + Global.Settings.ThisUser?.Name + ".\nYou are not authorized!!!");
                    return;
                }
            }
            Logger.Info("Setup opened");
            var window = new SetupWindow { Owner = owner };
            // Selecting before ShowDialog raises SelectionChanged, which builds and loads that
            // page. An unknown title gives null and leaves nothing selected.
            if (startPage != null)
                window.NavList.SelectedItem = window.NavItems.FirstOrDefault(x => x.Title == startPage);
            // Modal: the call returns only after the window closes, by which time global data has
            // been reloaded.
            window.ShowDialog();
        }
    }
}
