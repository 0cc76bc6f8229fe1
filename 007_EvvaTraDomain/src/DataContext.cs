/*
 * Entity Framework 6 context for the application's database. Each DbSet adds one entity type to
 * the model, and OnModelCreating adds relationships, decimal precisions and a key rule that
 * conventions alone don't give. Several of those rules turn cascade delete off, so some parent
 * rows can only be deleted after their dependents. RunQueryAsync runs a query on a worker thread
 * and hands its outcome back to the calling thread. Its lock and per-tag counters live on the
 * instance, so queuing and the dropping of stale results hold only within one context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading;
using System.Threading.Tasks;


using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.MyEnums;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Config;
using EvvaTra.Domain.Models.Inventory;
using EvvaTra.Domain.Models.Trans;
using EvvaTra.Domain.Models.BackOffice;
using EvvaTra.Domain.Models.Setup;
using EvvaTra.Domain.Models.Zatca;
using EvvaTra.Domain.Models.Jahez.DbTables;

namespace EvvaTra.Domain
{
    public class DataContext : DbContext
    {
        /// <summary>
        /// With the name= form, EF looks up a connection string called SqlServerConStr in the
        /// application config and throws if none exists, instead of treating the text as a database
        /// name.
        /// </summary>
        public DataContext() : base("name=SqlServerConStr")
        {
        }

        /// <summary>
        /// Tables are named after the entity classes, by their [Table] attribute or the pluralised
        /// class name, not after these property names.
        /// </summary>
        public DbSet<MenuItem> menuItemsList { get; set; }
        public DbSet<MenuItemPortion> menuItemPortionsList { get; set; }
        public DbSet<MenuItemGroup> menuItemGroupsList { get; set; }
        public virtual DbSet<ScreenMenuCategory> ScreenMenuCategoriesList { get; set; }
        public virtual DbSet<ScreenMenuItem> ScreenMenuItemsList { get; set; }
        public DbSet<ScreenMenuItemPortion> ScreenMenuItemPortionsList { get; set; }
        public virtual DbSet<ScreenMenu> ScreenMenusList { get; set; }
        public DbSet<Printer> PrintersList { get; set; }
        public DbSet<PrintTemplate> PrintTemplatesList { get; set; }
        public DbSet<PrintJob> PrintJobsList { get; set; }
        public DbSet<PrintJobMaping> PrintJobMapingsList { get; set; }
        public DbSet<AppAction> AppActionsList { get; set; }
        public DbSet<AppEvent> AppEventsList { get; set; }
        public DbSet<Company> CompaniesList { get; set; }
        public DbSet<Branch> BranchsList { get; set; }
        public DbSet<Terminal> TerminalsList { get; set; }
        public DbSet<TaxTemplate> TaxTemplatesList { get; set; }
        public DbSet<PaymentMode> PaymentModesList { get; set; }
        public DbSet<RevenueCenter> RevenueCentersList { get; set; }
        public DbSet<EntityLayout> EntityLayoutsList { get; set; }
        public DbSet<Entity> EntityList { get; set; }
        public DbSet<EntityBooking> EntityBookingsList { get; set; }
        public DbSet<EntityBookingGuestDetail> EntityBookingGuestDetailsList { get; set; }
        public DbSet<RoomType> RoomTypesList { get; set; }
        public DbSet<Ticket> TicketsList { get; set; }
        public DbSet<TicketCompliment> TicketComplimentsList { get; set; }
        public DbSet<Payment> PaymentsList { get; set; }
        public DbSet<BusinessDate> BusinessDatesList { get; set; }
        public DbSet<Order> OrdersList { get; set; }
        public DbSet<EntityLayoutItem> EntityLayoutItemsList { get; set; }
        public DbSet<TerminalEntityLayout> TerminalEntityLayoutsList { get; set; }
        public DbSet<ModifierGroup> ModifierGroupsList { get; set; }
        public DbSet<ModifierGroupItem> ModifierGroupItemsList { get; set; }
        public DbSet<OrderModifier> OrderModifiersList { get; set; }
        public DbSet<Client> ClientsList { get; set; }
        public DbSet<TicketType> TicketTypesList { get; set; }
        public DbSet<ConsoleUserRole> ConsoleUserRolesList { get; set; }
        public DbSet<ConsolePermission> ConsolePermissionsList { get; set; }
        public DbSet<UserRole> UserRolesList { get; set; }
        public DbSet<Permission> PermissionsList { get; set; }
        public DbSet<Employee> EmployeesList { get; set; }
        public DbSet<EmployeeClockIn> EmployeeClockInsList { get; set; }
        public DbSet<EligibleItemGroup> EligibleItemGroupsList { get; set; }
        public DbSet<Compliment> ComplimentsList { get; set; }
        public DbSet<Promotion> PromotionsList { get; set; }
        public DbSet<PromotionBxGx> PromotionBxGxsList { get; set; }
        public DbSet<BoolConfGlobal> BoolConfGlobalsList { get; set; }
        public DbSet<BoolConfRole> BoolConfRolesList { get; set; }
        public DbSet<StringConfGlobal> StringConfGlobalsList { get; set; }
        public DbSet<CashBook> CashBookList { get; set; }
        public DbSet<AccountType> AccountTypesList { get; set; }
        public DbSet<Account> AccountsList { get; set; }
        public DbSet<InventoryItemGroup> InventoryItemGroupsList { get; set; }
        public DbSet<Unit> UnitsList { get; set; }
        public DbSet<InventoryItem> InventoryItemsList { get; set; }
        public DbSet<InventoryItemUnit> InventoryItemUnitsList { get; set; }
        public DbSet<ProductionItemIngredient> ProductionItemIngredientsList { get; set; }
        public DbSet<MenuItemIngredient> MenuItemIngredientsList { get; set; }
        public DbSet<TransType> TransTypesList { get; set; }
        public DbSet<TranMas> TranMasList { get; set; }
        public DbSet<TranDetail> TranDetailsList { get; set; }
        public DbSet<BO_BusinessDate> BO_BusinessDatesList { get; set; }
        public DbSet<SetupVchFldWidth> SetupVchFldWidthsList { get; set; }
        public DbSet<UsageReason> UsageReasonsList { get; set; }
        public DbSet<OrderSource> OrderSourcesList { get; set; }
        public DbSet<ApiOrder> ApiOrdersList { get; set; }
        public DbSet<ApiOrderItem> ApiOrderItemsList { get; set; }
        public DbSet<ApiOrderModifier> ApiOrderModifiersList { get; set; }
        public DbSet<ApiOrderModifierItem> ApiOrderModifierItemsList { get; set; }
        public DbSet<ZatcaResponse> ZatcaResponseList { get; set; }
        public DbSet<DBJahezConfig> DBJahezConfigList { get; set; }
        public DbSet<DBJahezBranch> DBJahezBranchesList { get; set; }
        public DbSet<DBJahezCategory> DBJahezCategoriesList { get; set; }
        public DbSet<DBJahezProduct> DBJahezProductsList { get; set; }
        public DbSet<DBJahezProductAvailability> DBJahezProductAvailabilityList { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // PromotionBxGx references EligibleItemGroup twice, once for the buy side and once for
            // the get side. SQL Server refuses two cascading paths from one table to the same
            // parent, so neither relation cascades. An EligibleItemGroup still used by a promotion
            // can't be deleted until those rows are gone.
            modelBuilder.Entity<PromotionBxGx>().HasRequired(p => p.BuyEligibleItemGroup).WithMany(e => e.BuyPromotionBxGxs).HasForeignKey(p => p.BuyEligibleItemGroupId).WillCascadeOnDelete(false);
            modelBuilder.Entity<PromotionBxGx>().HasRequired(p => p.GetEligibleItemGroup).WithMany(e => e.GetPromotionBxGxs).HasForeignKey(p => p.GetEligibleItemGroupId).WillCascadeOnDelete(false);
            // Stored as decimal(16,2), with up to 14 digits before the point and two after. A
            // price of 12.5 is stored as 12.50 and further decimals are lost. TaxRate uses the
            // same scale, so a rate of 15 becomes 15.00.
            modelBuilder.Entity<MenuItemPortion>().Property(e => e.Price).HasPrecision(16, 2);
            modelBuilder.Entity<TaxTemplate>().Property(e => e.TaxRate).HasPrecision(16, 2);

            // Deleting a MenuItem in the database deletes its portions too. The delete still fails
            // while a MenuItemIngredient refers to one of those portions, because that relation
            // does not cascade.
            modelBuilder.Entity<MenuItem>().HasMany(g => g.menuItemPortions).WithRequired(s => s.menuItem).WillCascadeOnDelete(true);

            // WithOptionalPrincipal makes this type the principal of a zero-or-one link with no
            // navigation back, so the foreign key column is created in the referenced entity's
            // table. The same holds for Ticket.Client, PrintJobMaping.EligibilityGroup and
            // TranMas.UsageReason.
            modelBuilder.Entity<Promotion>().HasOptional(x => x.PromotionBxGx).WithOptionalPrincipal();
            modelBuilder.Entity<EvvaTra.Domain.Models.Ticket.Ticket>().HasOptional(x => x.Client).WithOptionalPrincipal();
            modelBuilder.Entity<PrintJobMaping>().HasOptional(x => x.EligibilityGroup).WithOptionalPrincipal();
            // Key generation is off, so code that adds a TransType must set TypeId itself. A
            // repeated value fails on the primary key when saved.
            modelBuilder.Entity<TransType>().Property(f => f.TypeId).HasDatabaseGeneratedOption(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.None);
            // This relation does not cascade, so a production item can't be deleted while
            // ProductionItemIngredient rows still point to it.
            modelBuilder.Entity<ProductionItemIngredient>().HasRequired(p => p.ProductionItem).WithMany(i => i.ProductionIngredients).HasForeignKey(p => p.ProductionItemId).WillCascadeOnDelete(false);

            modelBuilder.Entity<MenuItemIngredient>().HasRequired(m => m.MenuItemPortion).WithMany(t => t.Ingredients).HasForeignKey(m => m.MenuItemPortionId).WillCascadeOnDelete(false);
            modelBuilder.Entity<TranMas>().HasOptional(x => x.UsageReason).WithOptionalPrincipal();
        }

        /// <summary>
        /// Queries started by RunQueryAsync run one at a time on this context.
        /// </summary>
        private readonly object backgroundQueryLock = new object();
        /// <summary>
        /// Number of the latest RunQueryAsync call per tag.
        /// </summary>
        private readonly Dictionary<string, int> backgroundQueryGenerations = new Dictionary<string, int>();

        /// <summary>
        /// Runs query on a worker thread, then hands its result to onResult, or its exception to
        /// onError, on the caller's synchronization context (the UI thread of a window). Queries
        /// of this context run one after another; when a newer call with the same tag has been
        /// made meanwhile, the older result is dropped and no callback runs for it. The context
        /// itself is not thread-safe: the caller must not use it elsewhere while a query runs.
        /// </summary>
        public void RunQueryAsync<T>(Func<T> query, Action<T> onResult, Action<Exception> onError, string tag)
        {
            // Null and empty tags share one counter, so such calls supersede each other.
            string key = tag ?? "";
            int generation;
            lock (backgroundQueryGenerations)
            {
                // A tag seen for the first time reads 0, so its first call gets generation 1 and
                // the next call gets 2. Counters are never removed, so one is kept for each
                // distinct tag.
                backgroundQueryGenerations.TryGetValue(key, out generation);
                backgroundQueryGenerations[key] = ++generation;
            }
            // Read here on the calling thread, because the worker inside Task.Run has no UI
            // context to return to.
            SynchronizationContext caller = SynchronizationContext.Current;

            Task.Run(() =>
            {
                T result = default(T);
                Exception error = null;
                try
                {
                    // Only queries started through this method take this lock; other use of the
                    // context does not wait on it. A superseded query still runs to the end.
                    lock (backgroundQueryLock) result = query();
                }
                catch (Exception ex)
                {
                    // The exception is caught and kept, so a failing query never faults the task.
                    // It reaches the caller only through onError.
                    error = ex;
                }

                SendOrPostCallback deliver = _ =>
                {
                    lock (backgroundQueryGenerations)
                    {
                        // The check runs at delivery, not when the query ends. Example: calls A
                        // and B with tag "orders" get generations 1 and 2. When A's callback runs
                        // the counter reads 2, so A returns and only B's result is handed on. A
                        // third call made before B's posted callback runs drops B as well.
                        if (backgroundQueryGenerations[key] != generation) return;
                    }
                    // A null callback is skipped, and its result or exception is discarded.
                    if (error == null) { if (onResult != null) onResult(result); }
                    else if (onError != null) onError(error);
                };
                // With no captured context, as for a thread-pool or console caller, the callback
                // runs at once on the worker thread. An exception thrown by it then faults the
                // background task unobserved.
                if (caller != null) caller.Post(deliver, null);
                else deliver(null);
            });
        }

    }

}
