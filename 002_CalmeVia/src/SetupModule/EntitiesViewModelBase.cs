/*
 * Backs the setup screens that edit Entity rows of one kind, such as dine-in tables or hotel
 * rooms. Each subclass supplies EntityKind, and every query, number lookup, duplicate check and
 * save uses it, so a screen only sees and numbers its own kind. LoadLookups fills the revenue
 * center lists, then calls LoadMoreLookups for the subclass's own lookups. Changing the revenue
 * center filter reloads the list. Subclass validation calls ValidateCommon first. BeforeDelete
 * refuses some entities and otherwise clears their layout placements.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// The common side of the entity screens - Tables (dine-in Entity) and Rooms
    /// (hotel room Entity).
    ///
    /// Entity is a polymorphic table, so the screens share one list, one revenue
    /// center filter and one set of numbering and delete rules.
    /// </summary>
    public abstract class EntitiesViewModelBase : MasterViewModel<Entity>
    {
        protected abstract enEntityType EntityKind { get; }

        public List<Choice> RevenueCenterFilter { get; private set; }
        public List<RevenueCenter> RevenueCenters { get; private set; }

        private int? _filterRevenueCenterId;
        public int? FilterRevenueCenterId
        {
            get { return _filterRevenueCenterId; }
            set
            {
                // Setting the same value again does nothing, so there is no change notice and no
                // reload.
                if (_filterRevenueCenterId == value) return;
                _filterRevenueCenterId = value;
                OnPropertyChanged("FilterRevenueCenterId");
                // While LoadLookups runs, the flag stops this setter from starting a nested Load.
                if (!_loadingLookups) Load(null);
            }
        }

        private bool _loadingLookups;

        protected override void LoadLookups(DataContext db)
        {
            // The flag is cleared in finally, so a failed lookup load does not leave reloads
            // switched off.
            _loadingLookups = true;
            try
            {
                RevenueCenters = db.RevenueCentersList.OrderBy(x => x.RevenueCenterId).ToList();
                // The filter gets one choice per revenue center plus a "(all revenue centers)"
                // choice.
                RevenueCenterFilter = Choice.WithNone(RevenueCenters, x => x.Id, x => x.Name, "(all revenue centers)");
                OnPropertyChanged("RevenueCenters");
                OnPropertyChanged("RevenueCenterFilter");
                OnPropertyChanged("FilterRevenueCenterId");
                LoadMoreLookups(db);
            }
            finally { _loadingLookups = false; }
        }

        /// <summary>Extra lookups for the Details panel of this entity type.</summary>
        protected virtual void LoadMoreLookups(DataContext db) { }

        // --- query -------------------------------------------------------------

        protected override IQueryable<Entity> Query(DataContext db)
        {
            // Both values are read once into locals, and the query captures those values.
            enEntityType kind = EntityKind;
            // A null filter matches rows of every revenue center.
            int? rc = FilterRevenueCenterId;
            return db.EntityList.Include(x => x.RevenueCenter)
                .Where(x => x.EntityType == kind && (rc == null || x.RevenueCenterId == rc))
                .OrderBy(x => x.RevenueCenterId).ThenBy(x => x.Number).ThenBy(x => x.Name);
        }

        protected override int GetId(Entity item) { return item.Id; }
        protected override string GetDisplayName(Entity item) { return item.Name; }

        protected override bool MatchesSearch(Entity item, string text)
        {
            // Name and alternate name match on a case-insensitive substring, with null read as
            // empty. Number must equal the text exactly, so "12" finds number 12 but not 120.
            return (item.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.AlternateName ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                || (item.Number?.ToString() ?? "") == text;
        }

        // --- create / validate -------------------------------------------------

        /// <summary>The next number after the highest used in this revenue center.</summary>
        protected int NextNumber(int? revenueCenterId)
        {
            enEntityType kind = EntityKind;
            // This takes the highest number of this kind in this revenue center. If there are no
            // rows, the nullable Max is null and becomes 0, so numbering starts at 1. For numbers
            // 1, 2 and 5 the result is 6, and gaps are not reused.
            int highest = Db.EntityList.Where(x => x.EntityType == kind && x.RevenueCenterId == revenueCenterId)
                .Select(x => x.Number).Max() ?? 0;
            return highest + 1;
        }

        protected string ValidateCommon(Entity item)
        {
            // The first failing check returns its message. A null result means the item is valid.
            if (item.Number == null || item.Number < 1) return "Enter a number (1 or more).";
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            if (item.RevenueCenterId == null || item.RevenueCenterId < 1) return "Select a revenue center.";

            enEntityType kind = EntityKind;
            // The item's own Id is excluded so that saving an edit does not clash with itself. The
            // same number may still be used in another revenue center or by the other entity kind.
            if (Db.EntityList.Any(x => x.Id != item.Id && x.EntityType == kind && x.RevenueCenterId == item.RevenueCenterId && x.Number == item.Number))
                return "Number " + item.Number + " is already used in this revenue center.";
            return null;
        }

        protected override void BeforeSave(Entity item, bool isNew)
        {
            // The kind is stamped on every save, whatever value the item arrived with.
            item.EntityType = EntityKind;
            // Trim would throw on a null Name, and ValidateCommon rejects blank names.
            item.Name = item.Name.Trim();
            // The name is trimmed first because it is passed as the fallback for the alternate
            // name.
            item.AlternateName = SetupRules.OrDefault(item.AlternateName, item.Name);
        }

        // --- deleting ----------------------------------------------------------

        protected override void BeforeDelete(Entity item)
        {
            // The checks throw SetupRuleException in this order, and nothing is removed unless all
            // of them pass.
            if (item.Opened) throw new SetupRuleException("'" + item.Name + "' is open on a terminal right now. Close its ticket first.");

            int entityId = item.Id;

            EntityLayout layout = Db.EntityLayoutsList.FirstOrDefault(x => x.QsEntityId == entityId || x.DeliveryEntityId == entityId);
            if (layout != null) throw new SetupRuleException("'" + item.Name + "' is the quick-service/delivery entity of layout '" + layout.Name + "'. Change that layout first.");

            if (Db.TicketsList.Any(x => x.EntityId == entityId)) throw new SetupRuleException("'" + item.Name + "' has tickets in its history and cannot be deleted.");

            // ToList runs the query before any Remove, so the set is not changed while it is being
            // enumerated.
            foreach (EntityLayoutItem li in Db.EntityLayoutItemsList.Where(x => x.EntityId == entityId).ToList())
                Db.EntityLayoutItemsList.Remove(li);
        }
    }
}
