using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /*
     * Compliments: discounts on the items of an eligible group. Discount is percentage XOR amount;
     * MaximumAmount and MaximumQtyInTicket are positive required caps and NeedManagerApproval is a flag.
     */

    /// <summary>Setup screen for compliments.</summary>
    public class ComplimentsViewModel : MasterViewModel<Compliment>
    {
        public override string Title => "Compliments";
        protected override string ItemTypeName => "compliment";

        /// <summary>Eligible groups for the combo.</summary>
        public List<EligibleItemGroup> EligibleGroups { get; private set; }
        public Array ButtonStyles { get; } = Enum.GetValues(typeof(enFlatStyle));

        /// <summary>Set while the operator has fixed-amount mode chosen, even while the amount is 0.</summary>
        private bool _fixedAmountMode;

        /// <summary>True when the compliment is a percentage (the alternative being a fixed amount).</summary>
        public bool IsPercentage
        {
            // A compliment counts as a percentage whenever Amount is zero or below and fixed-amount
            // mode is not chosen, so a new compliment with no amount set shows as a percentage.
            // With no selection the answer is also true.
            get => SelectedItem == null || (SelectedItem.Amount <= 0 && !_fixedAmountMode);
            set
            {
                if (SelectedItem == null) return;
                // The current number is read before either field is zeroed and then moved to the
                // other field. For example, 10% switched to fixed amount becomes an amount of 10,
                // not 0.
                decimal current = DiscountValue;
                _fixedAmountMode = !value;
                if (value) { SelectedItem.Amount = 0; SelectedItem.Percentage = current; }
                else       { SelectedItem.Percentage = 0; SelectedItem.Amount = current; }
                RaiseDiscountChanged();
            }
        }

        public bool IsFixedAmount { get => !IsPercentage; set => IsPercentage = !value; }

        /// <summary>The discount number regardless of which style is chosen.</summary>
        public decimal DiscountValue
        {
            // Amount wins whenever it is above 0, so only one of the two fields is expected to
            // hold a value at a time.
            get => SelectedItem == null ? 0 : (SelectedItem.Amount > 0 ? SelectedItem.Amount : SelectedItem.Percentage);
            set
            {
                if (SelectedItem == null) return;
                // The other field is always zeroed here, which keeps the percentage-or-amount rule
                // that the IsPercentage getter depends on.
                if (IsPercentage) { SelectedItem.Percentage = value; SelectedItem.Amount = 0; }
                else              { SelectedItem.Amount = value; SelectedItem.Percentage = 0; }
                RaiseDiscountChanged();
            }
        }

        /// <summary>
        /// The three properties are derived from the same two fields, so any change to either field
        /// must refresh all of them.
        /// </summary>
        private void RaiseDiscountChanged()
        {
            OnPropertyChanged(nameof(IsPercentage));
            OnPropertyChanged(nameof(IsFixedAmount));
            OnPropertyChanged(nameof(DiscountValue));
        }

        /// <summary>Item counts per group, to warn on an empty group.</summary>
        private Dictionary<int, int> _groupItemCounts = new Dictionary<int, int>();

        /// <summary>Warning shown under the group combo (empty group / applies to N items).</summary>
        public string GroupWarning
        {
            get
            {
                // A group id below 1 means no group is chosen, which shows no warning rather than
                // the empty-group text.
                if (SelectedItem == null || SelectedItem.EligibleItemGroupId < 1) return "";
                // The count stays 0 when the group is missing from the dictionary, for example a
                // group created after the lookups were loaded. Such a group is reported as empty
                // until the next LoadLookups.
                int n; _groupItemCounts.TryGetValue(SelectedItem.EligibleItemGroupId, out n);
                return n == 0
                    ? "This eligible group has no items, so the compliment will not apply to anything. Add items in Eligible Groups."
                    : $"Applies to {n} menu item portion(s) of the group.";
            }
        }

        public bool GroupIsEmpty
        {
            get
            {
                if (SelectedItem == null || SelectedItem.EligibleItemGroupId < 1) return false;
                int n; _groupItemCounts.TryGetValue(SelectedItem.EligibleItemGroupId, out n);
                return n == 0;
            }
        }

        public int SelectedGroupId
        {
            get => SelectedItem?.EligibleItemGroupId ?? 0;
            set
            {
                // GroupWarning and GroupIsEmpty depend on the group id, so they are raised
                // together with it.
                if (SelectedItem == null) return;
                SelectedItem.EligibleItemGroupId = value;
                OnPropertyChanged(nameof(SelectedGroupId));
                OnPropertyChanged(nameof(GroupWarning));
                OnPropertyChanged(nameof(GroupIsEmpty));
            }
        }

        protected override void LoadLookups(DataContext db)
        {
            EligibleGroups = db.EligibleItemGroupsList.OrderBy(x => x.Name).ToList();
            OnPropertyChanged(nameof(EligibleGroups));
            // The counts are read once per lookup load, and GroupWarning and GroupIsEmpty read
            // only this snapshot.
            _groupItemCounts = db.EligibleItemGroupsList
                .Select(g => new { g.Id, Count = g.MenuItemPortions.Count })
                .ToDictionary(x => x.Id, x => x.Count);
        }

        protected override IQueryable<Compliment> Query(DataContext db)
        {
            return db.ComplimentsList.Include(x => x.EligibleItemGroup).OrderBy(x => x.Name);
        }

        protected override int GetId(Compliment item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(Compliment item)
        {
            return item.Name;
        }

        protected override Compliment CreateNew()
        {
            return new Compliment
            {
                IsActive = true,
                Percentage = 10m,                            // Default: 10% off.
                MaximumAmount = 99999m,                      // No practical amount cap unless the operator changes it.
                MaximumQtyInTicket = 99999,                  // No practical per-ticket cap.
                NeedManagerApproval = true,                  // Safer default: manager must approve.
                EligibleItemGroupId = (EligibleGroups.FirstOrDefault(x => x.Name == "AllItems") ?? EligibleGroups.FirstOrDefault())?.Id ?? 0,
                ButtonStyle = enFlatStyle.Standard,
                ButtonBackColor = "MediumPurple",
                ButtonForeColor = "White",
                FontSize = 16
            };
        }

        protected override void OnSelectedItemChanged()
        {
            _fixedAmountMode = SelectedItem != null && SelectedItem.Amount > 0;
            OnPropertyChanged(nameof(IsPercentage));
            OnPropertyChanged(nameof(IsFixedAmount));
            OnPropertyChanged(nameof(DiscountValue));
            OnPropertyChanged(nameof(SelectedGroupId));
            OnPropertyChanged(nameof(GroupWarning));
            OnPropertyChanged(nameof(GroupIsEmpty));
        }

        protected override string Validate(Compliment item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            var name = item.Name.Trim();
            // The trimmed name is compared because BeforeSave stores the trimmed form. Without the
            // trim, " Staff" and "Staff" could both be saved.
            if (Db.ComplimentsList.Any(x => x.Id != item.Id && x.Name == name)) return "Another compliment already uses this name.";

            if (item.EligibleItemGroupId < 1) return "Select which items it applies to (eligible group).";

            if (item.Amount < 0 || item.Percentage < 0) return "The discount cannot be negative.";
            if (item.Amount <= 0 && item.Percentage <= 0) return "Enter the discount (percentage or amount).";
            // The 100 cap applies only in percentage mode. A fixed amount above 100 is allowed.
            if (item.Amount <= 0 && item.Percentage > 100) return "A percentage cannot be above 100.";
            // Zero is not accepted as "no limit", so the default of 99999 stands in as a practical
            // no-cap value.
            if (item.MaximumAmount <= 0) return "Maximum discount per ticket must be above 0 (use a large number for no practical limit).";
            if (item.MaximumQtyInTicket <= 0) return "Maximum quantity per ticket must be above 0 (use a large number for no practical limit).";
            // Zero is inside the accepted font-size range.
            if (item.FontSize < 0 || item.FontSize > 72) return "Font size must be between 0 and 72.";
            return null;
        }

        protected override void BeforeSave(Compliment item, bool isNew)
        {
            item.Name = item.Name.Trim();
            // AltName falls back to the trimmed Name, so the trim must come first.
            item.AltName = SetupRules.OrDefault(item.AltName, item.Name);
        }

        protected override void BeforeDelete(Compliment item)
        {
            int id = item.Id;
            // A compliment already used on tickets cannot be deleted. It can only be made
            // inactive, which keeps ticket history intact.
            if (Db.TicketComplimentsList.Any(x => x.ComplimentId == id))
                throw new SetupRuleException($"'{item.Name}' was given on tickets and is needed for their history. Untick 'Active' instead.");
        }
    }

    /*
     * Promotions: Buy X Get Y. The customer buys BuyQty of items in the "buy" eligible group and gets GetQty of
     * items in the "get" eligible group free or at a reduced price. These settings live in a linked PromotionBxGx.
     * Amount/quantity caps and button style mirror compliments; date range matters.
     */

    /// <summary>Setup screen for promotions (Buy X Get Y).</summary>
    public class PromotionsViewModel : MasterViewModel<Promotion>
    {
        public override string Title => "Promotions";
        protected override string ItemTypeName => "promotion";

        public List<EligibleItemGroup> EligibleGroups { get; private set; }
        /// <summary>
        /// None is left out of the choices, matching Validate, which rejects it.
        /// </summary>
        public Array DiscountTypes { get; } = Enum.GetValues(typeof(enBxGxDiscountType)).Cast<enBxGxDiscountType>().Where(x => x != enBxGxDiscountType.None).ToArray();
        public Array PricingMethods { get; } = Enum.GetValues(typeof(enBxGxPricingMethod));

        /// <summary>The pricing method of the promotion's BxGx row.</summary>
        public enBxGxPricingMethod SelectedPricingMethod
        {
            get => SelectedItem?.PromotionBxGx?.PricingMethod ?? enBxGxPricingMethod.Free;
            set
            {
                if (SelectedItem?.PromotionBxGx == null) return;
                SelectedItem.PromotionBxGx.PricingMethod = value;
                // Free means no price, so any leftover PricingValue is cleared. Otherwise a value
                // from an earlier method would stay in the row.
                if (value == enBxGxPricingMethod.Free) SelectedItem.PromotionBxGx.PricingValue = 0;
                OnPropertyChanged(nameof(SelectedPricingMethod));
                OnPropertyChanged(nameof(NeedsPricingValue));
                // SelectedItem is raised so that bindings to PromotionBxGx.PricingValue refresh
                // after it is reset.
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        public bool NeedsPricingValue => SelectedPricingMethod != enBxGxPricingMethod.Free;

        protected override void LoadLookups(DataContext db)
        {
            EligibleGroups = db.EligibleItemGroupsList.OrderBy(x => x.Name).ToList();
            OnPropertyChanged(nameof(EligibleGroups));
        }

        protected override IQueryable<Promotion> Query(DataContext db)
        {
            return db.PromotionsList.Include(x => x.PromotionBxGx).OrderBy(x => x.Name);
        }

        protected override int GetId(Promotion item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(Promotion item)
        {
            return item.Name;
        }

        protected override Promotion CreateNew()
        {
            // This uses the same rule as compliments: "AllItems", else the first group, else 0.
            // Buy and get both start on this one group.
            int defGroup = (EligibleGroups.FirstOrDefault(x => x.Name == "AllItems") ?? EligibleGroups.FirstOrDefault())?.Id ?? 0;
            return new Promotion
            {
                PromotionType = enPromotionType.BxGx,
                StartDate = DateTime.Today,                               // A new promotion is active for a month from today.
                EndDate = DateTime.Today.AddMonths(1),
                IsActive = true,
                MaximumAmount = 99999m,                                   // No practical caps unless the operator changes them.
                MaximumQtyInTicket = 99999,
                ButtonStyle = enFlatStyle.Standard,
                ButtonBackColor = "Orange",
                ButtonForeColor = "Black",
                FontSize = 16,
                PromotionBxGx = new PromotionBxGx
                {
                    BuyQty = 1,
                    GetQty = 1,
                    BuyEligibleItemGroupId = defGroup,
                    GetEligibleItemGroupId = defGroup,
                    DiscountType = enBxGxDiscountType.EqualOrLower,
                    PricingMethod = enBxGxPricingMethod.Free
                }
            };
        }

        protected override void OnSelectedItemChanged()
        {
            // A promotion without Buy X Get Y settings gets default ones.
            var item = SelectedItem;
            // These defaults leave both eligible-group ids at 0, so Validate makes the operator
            // choose groups before saving.
            if (item != null && item.PromotionBxGx == null)
            {
                item.PromotionBxGx = new PromotionBxGx { BuyQty = 1, GetQty = 1, DiscountType = enBxGxDiscountType.EqualOrLower, PricingMethod = enBxGxPricingMethod.Free };
                // The editor's PromotionBxGx fields were bound before this row existed.
                OnPropertyChanged(nameof(SelectedItem));
            }
            OnPropertyChanged(nameof(SelectedPricingMethod));
            OnPropertyChanged(nameof(NeedsPricingValue));
        }

        protected override string Validate(Promotion item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            var name = item.Name.Trim();
            if (Db.PromotionsList.Any(x => x.Id != item.Id && x.Name == name)) return "Another promotion already uses this name.";
            // Only the dates are compared, so a promotion that starts and ends on the same day is
            // valid.
            if (item.EndDate.Date < item.StartDate.Date) return "The end date is before the start date.";

            var bx = item.PromotionBxGx;
            if (bx == null) return "Buy X Get Y settings are missing.";
            if (bx.BuyQty < 1) return "Buy quantity must be at least 1.";
            if (bx.GetQty < 1) return "Get quantity must be at least 1.";
            if (bx.BuyEligibleItemGroupId < 1) return "Select the items to buy (eligible group).";
            if (bx.GetEligibleItemGroupId < 1) return "Select the items customers get (eligible group).";
            if (bx.DiscountType == enBxGxDiscountType.None) return "Select which item is discounted.";
            // Any method other than Free needs a positive value. Only Percentage is also capped at
            // 100.
            if (bx.PricingMethod != enBxGxPricingMethod.Free && bx.PricingValue <= 0) return "Enter the price or percentage for the free items.";
            if (bx.PricingMethod == enBxGxPricingMethod.Percentage && bx.PricingValue > 100) return "A percentage cannot be above 100.";
            if (item.MaximumAmount <= 0 || item.MaximumQtyInTicket <= 0) return "Maximum amount and quantity per ticket must be above 0.";
            return null;
        }

        protected override void BeforeSave(Promotion item, bool isNew)
        {
            item.Name = item.Name.Trim();
            item.AltName = SetupRules.OrDefault(item.AltName, item.Name);
            // The type is forced to BxGx on every save, because this screen edits only Buy X Get Y
            // settings.
            item.PromotionType = enPromotionType.BxGx;
        }

        protected override void BeforeDelete(Promotion item)
        {
            // Remove the linked Buy X Get Y row too when the context tracks it.
            if (item.PromotionBxGx != null && Db.Entry(item.PromotionBxGx).State != System.Data.Entity.EntityState.Detached)
                Db.PromotionBxGxsList.Remove(item.PromotionBxGx);
        }
    }

    /*
     * App actions: named things the app can run. Print actions run a print job N copies.
     * Events then run an action when they occur.
     */

    /// <summary>Setup screen for app actions.</summary>
    public class AppActionsViewModel : MasterViewModel<AppAction>
    {
        public override string Title => "Actions";
        protected override string ItemTypeName => "action";

        public Array ActionTypes { get; } = Enum.GetValues(typeof(enActionType));

        /// <summary>Print-job choices (none + every print job).</summary>
        public List<Choice> PrintJobs { get; private set; }

        protected override void LoadLookups(DataContext db)
        {
            // The list starts with a "(none)" choice, so a print job can be left unset while the
            // type is not ExecutePrintJob.
            PrintJobs = Choice.WithNone(
                db.PrintJobsList.OrderBy(x => x.Name).ToList(),
                x => x.Id, x => x.Name, "(none)");
            OnPropertyChanged(nameof(PrintJobs));
        }

        protected override IQueryable<AppAction> Query(DataContext db)
        {
            return db.AppActionsList.Include(x => x.PrintJob).OrderBy(x => x.Name);
        }

        protected override int GetId(AppAction item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(AppAction item)
        {
            return item.Name;
        }

        protected override AppAction CreateNew()
        {
            return new AppAction
            {
                Type = enActionType.ExecutePrintJob,
                NoOfCopies = 1,
                IsActive = true
            };
        }

        protected override string Validate(AppAction item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            var name = item.Name.Trim();
            if (Db.AppActionsList.Any(x => x.Id != item.Id && x.Name == name)) return "Another action already uses this name.";

            // A print job and a copy count of at least 1 are required only for ExecutePrintJob. A null
            // NoOfCopies counts as 0.
            if (item.Type == enActionType.ExecutePrintJob)
            {
                if (!item.PrintJobId.HasValue) return "Select the print job to run.";
                if (item.NoOfCopies.GetValueOrDefault() < 1) return "Copies must be at least 1.";
            }
            return null;
        }

        protected override void BeforeSave(AppAction item, bool isNew)
        {
            item.Name = item.Name.Trim();
            // A print job link left over from an earlier ExecutePrintJob type is dropped when the type
            // changes.
            if (item.Type != enActionType.ExecutePrintJob) item.PrintJobId = null;
        }

        protected override void BeforeDelete(AppAction item)
        {
            int id = item.Id;
            // The names of the linked events are collected so the message can tell the operator
            // which events to change first.
            List<string> events = Db.AppEventsList.Where(x => x.AppActionId == id).Select(x => x.Name).ToList();
            if (events.Count > 0) throw new SetupRuleException($"'{item.Name}' is run by event(s): {string.Join(", ", events)}. Delete or change those events first.");
        }
    }

    /// <summary>Setup screen for app events.</summary>
    public class AppEventsViewModel : MasterViewModel<AppEvent>
    {
        public override string Title => "Events";
        protected override string ItemTypeName => "event";

        public Array EventTypes { get; } = Enum.GetValues(typeof(enEventsType));
        public List<AppAction> Actions { get; private set; }

        protected override void LoadLookups(DataContext db)
        {
            Actions = db.AppActionsList.OrderBy(x => x.Name).ToList();
            OnPropertyChanged(nameof(Actions));
        }

        protected override IQueryable<AppEvent> Query(DataContext db)
        {
            return db.AppEventsList.Include(x => x.AppAction).OrderBy(x => x.Name);
        }

        protected override int GetId(AppEvent item)
        {
            return item.Id;
        }

        protected override string GetDisplayName(AppEvent item)
        {
            return item.Name;
        }

        protected override AppEvent CreateNew()
        {
            return new AppEvent
            {
                EventType = enEventsType.OnButtonClick,
                AppActionId = Actions.FirstOrDefault()?.Id ?? 0,
                IsActive = true
            };
        }

        protected override string Validate(AppEvent item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            if (item.AppActionId < 1) return "Select the action to run (create one in Actions first).";
            return null;
        }

        protected override void BeforeSave(AppEvent item, bool isNew)
        {
            item.Name = item.Name.Trim();
        }
    }
}
