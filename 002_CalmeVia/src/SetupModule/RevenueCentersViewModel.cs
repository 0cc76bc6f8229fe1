/*
 * Edits revenue centers by overriding MasterViewModel hooks. LoadLookups caches the branches and
 * every ticket type. Query loads centers together with their ticket types, tables/rooms and
 * layouts. OnSelectedItemChanged turns the cached ticket types into a checkbox list for the
 * selected center. Validate checks the number and the name, BeforeSave writes the ticked boxes
 * back into the center's TicketTypes collection, and BeforeDelete refuses while tables or layouts
 * still belong to the center.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Revenue Centers. Numbered, named groups of ticket types - categories like Food,
    /// Beverage, Alcohol - optionally tied to a branch.
    /// </summary>
    public class RevenueCentersViewModel : MasterViewModel<RevenueCenter>
    {
        public override string Title => "Revenue Centers";
        protected override string ItemTypeName => "revenue center";

        public List<Choice> Branches { get; private set; }

        /// <summary>
        /// OnSelectedItemChanged replaces this collection whole rather than editing it, and the
        /// setter raises the change so a bound list picks up the new collection.
        /// </summary>
        private ObservableCollection<CheckItem> _ticketTypes = new ObservableCollection<CheckItem>();
        public ObservableCollection<CheckItem> TicketTypes
        {
            get => _ticketTypes;
            private set { _ticketTypes = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// LoadLookups caches this list, ordered by name. It feeds both the checkbox list and the
        /// entities that BeforeSave adds, so it must be loaded before BeforeSave runs.
        /// </summary>
        private List<TicketType> _allTicketTypes;

        protected override void LoadLookups(EvvaTra.Domain.DataContext db)
        {
            // Each branch label joins code and name, e.g. code 02 and name North give "02 -
            // North".
            Branches = Choice.WithNone(
                db.BranchsList.OrderBy(x => x.Code).ToList(), x => x.Id, x => $"{x.Code} - {x.Name}", "(none)");
            OnPropertyChanged("Branches");

            _allTicketTypes = db.TicketTypesList.OrderBy(x => x.Name).ToList();
        }

        protected override IQueryable<RevenueCenter> Query(EvvaTra.Domain.DataContext db)
        {
            return db.RevenueCentersList
                .Include(x => x.TicketTypes)
                .Include(x => x.Entities)
                .Include(x => x.EntityLayouts)
                .OrderBy(x => x.RevenueCenterId);
        }

        protected override int GetId(RevenueCenter item) => item.Id;
        protected override string GetDisplayName(RevenueCenter item) => item.Name;

        protected override RevenueCenter CreateNew()
        {
            // The next number is one above the highest stored RevenueCenterId across all branches.
            // The nullable cast makes Max return null on an empty table, so the first center gets
            // 1; stored 1, 2 and 5 give 6.
            int next = (Db.RevenueCentersList.Max(x => (int?)x.RevenueCenterId) ?? 0) + 1;
            return new RevenueCenter { RevenueCenterId = next, BranchId = Global.Settings.ThisBranch?.Id };
        }

        protected override void OnSelectedItemChanged()
        {
            var item = SelectedItem;
            // With no selection the id set is empty, so every ticket type shows unticked. Inactive
            // types are still listed, marked "(inactive)", so existing links stay visible.
            var ids = new HashSet<int>(item?.TicketTypes.Select(x => x.Id) ?? Enumerable.Empty<int>());
            TicketTypes = new ObservableCollection<CheckItem>((_allTicketTypes ?? new List<TicketType>()).Select(t => new CheckItem
            {
                Id = t.Id,
                Name = t.Name + (t.IsActive ? "" : " (inactive)"),
                IsChecked = ids.Contains(t.Id)
            }));
        }

        protected override string Validate(RevenueCenter item)
        {
            if (item.RevenueCenterId < 1) return "Number must be 1 or more.";
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";

            int? branchId = item.BranchId;
            // A number clashes with another center in the same branch, and with any center where
            // either side has no branch. For example, 3 in branch A clashes with 3 in branch A or
            // with 3 with no branch, but not with 3 in branch B.
            var clash = Db.RevenueCentersList.FirstOrDefault(x =>
                x.Id != item.Id && x.RevenueCenterId == item.RevenueCenterId &&
                (x.BranchId == branchId || x.BranchId == null || branchId == null));
            if (clash != null) return $"Number {item.RevenueCenterId} is already used by '{clash.Name}'.";
            return null;
        }

        protected override void BeforeSave(RevenueCenter item, bool isNew)
        {
            item.Name = item.Name.Trim();
            item.LocalName = SetupRules.OrDefault(item.LocalName, item.Name);

            // N:M - sync the checkbox list to the collection, both ways.
            var wanted = new HashSet<int>(TicketTypes.Where(x => x.IsChecked).Select(x => x.Id));
            // ToList takes a snapshot of the links to drop so the collection can be changed inside
            // the loop. Adds come only from _allTicketTypes and skip ids already linked, so no
            // ticket type is linked twice.
            foreach (var tt in item.TicketTypes.Where(x => !wanted.Contains(x.Id)).ToList())
                item.TicketTypes.Remove(tt);
            foreach (var tt in _allTicketTypes.Where(x => wanted.Contains(x.Id)
                     && !item.TicketTypes.Any(e => e.Id == x.Id)))
                item.TicketTypes.Add(tt);
        }

        protected override void BeforeDelete(RevenueCenter item)
        {
            // Tables/rooms and layouts block deletion, while ticket type links are simply cleared
            // so the N:M links go with the center.
            int entities = item.Entities.Count, layouts = item.EntityLayouts.Count;
            if (entities > 0 || layouts > 0)
                throw new SetupRuleException($"'{item.Name}' still has {entities} table(s)/room(s) and {layouts} layout(s). Move or delete them first.");
            item.TicketTypes.Clear();
        }
    }
}
