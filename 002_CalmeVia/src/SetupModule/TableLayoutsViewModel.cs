/*
 * Lets a user edit entity layouts, whose kind (table service, quick service or delivery) decides
 * which extra fields apply, and starts the floor-plan designer for saved table-service layouts. It
 * overrides the hooks of MasterViewModel<EntityLayout> for lookups, querying, creating,
 * validating, saving and deleting. The revenue center of the selected layout drives EntityChoices,
 * so loading a selection or changing the center rebuilds that list from Db. Saving clears the
 * entity links that do not fit the current kind, and deleting first detaches terminals, positions
 * and entities that point at the layout.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Table layouts. A layout's kind decides what its terminals
    /// seat: table (tables/counters) / quick service (one table or counter) / delivery (an
    /// entity). Table layouts get a visual floor-plan designer.
    /// </summary>
    public class TableLayoutsViewModel : MasterViewModel<EntityLayout>
    {
        /// <summary>
        /// Every value of enEntityLayoutType, for the kind combo.
        /// </summary>
        public System.Array LayoutTypes { get; } = System.Enum.GetValues(typeof(enEntityLayoutType));

        public ICommand DesignCommand { get; }
        public List<RevenueCenter> RevenueCenters { get; private set; }
        /// <summary>
        /// Starts as an empty list, so the combo is bound to a real list before any selection
        /// loads.
        /// </summary>
        private List<Choice> _entityChoices = new List<Choice>();
        public List<Choice> EntityChoices
        {
            get { return _entityChoices; }
            private set { _entityChoices = value; OnPropertyChanged("EntityChoices"); }
        }

        public TableLayoutsViewModel()
        {
            DesignCommand = new ActionCommand(_ => Design());
        }

        public override string Title { get { return "Table Layouts"; } }
        protected override string ItemTypeName { get { return "layout"; } }

        public bool IsTableService
        {
            get { return SelectedItem != null && SelectedItem.EntityLayoutType == enEntityLayoutType.TableService; }
        }
        public bool IsQuickService
        {
            get { return SelectedItem != null && SelectedItem.EntityLayoutType == enEntityLayoutType.QuickService; }
        }
        public bool IsDelivery
        {
            get { return SelectedItem != null && SelectedItem.EntityLayoutType == enEntityLayoutType.Delivery; }
        }

        public enEntityLayoutType SelectedLayoutType
        {
            // Falls back to TableService with nothing selected, so the combo still has a value.
            get { return SelectedItem != null ? SelectedItem.EntityLayoutType : enEntityLayoutType.TableService; }
            set
            {
                if (SelectedItem == null) return;
                SelectedItem.EntityLayoutType = value;
                RaiseTypeChanged();
            }
        }

        /// <summary>Revenue center of the selected layout; changing it refreshes the entity list.</summary>
        public int? SelectedRevenueCenterId
        {
            get { return SelectedItem != null ? SelectedItem.RevenueCenterId : (int?)null; }
            set
            {
                if (SelectedItem == null) return;
                // Picking the same center again keeps the chosen entities; only a real change
                // clears them.
                if (SelectedItem.RevenueCenterId != value)
                {
                    SelectedItem.QsEntityId = null;
                    SelectedItem.DeliveryEntityId = null;
                }
                SelectedItem.RevenueCenterId = value;
                OnPropertyChanged("SelectedRevenueCenterId");
                // The entity list is filtered by revenue center, so a new center must reload it; a
                // previously chosen entity from the old center is dropped, so a new one must be
                // picked.
                LoadEntityChoices();
            }
        }

        private string _placedText;
        public string PlacedText
        {
            get { return _placedText; }
            private set { _placedText = value; OnPropertyChanged("PlacedText"); }
        }

        protected override void LoadLookups(DataContext db)
        {
            // CreateNew takes its default center from this list.
            RevenueCenters = db.RevenueCentersList.OrderBy(x => x.RevenueCenterId).ToList();
            OnPropertyChanged("RevenueCenters");
        }

        protected override IQueryable<EntityLayout> Query(DataContext db)
        {
            // The detail positions are loaded along with each layout, because PlacedText counts
            // them and BeforeDelete removes them.
            return db.EntityLayoutsList
                .Include(x => x.RevenueCenter)
                .Include(x => x.EntityLayoutDetails)
                .OrderBy(x => x.Name);
        }

        protected override int GetId(EntityLayout item) { return item.Id; }
        protected override string GetDisplayName(EntityLayout item) { return item.Name; }

        protected override EntityLayout CreateNew()
        {
            return new EntityLayout
            {
                EntityLayoutType = enEntityLayoutType.TableService,
                RevenueCenterId = RevenueCenters.FirstOrDefault() != null ? RevenueCenters.FirstOrDefault().Id : (int?)null,
                BackColor = "WhiteSmoke",
                CollectGuestCount = true
            };
        }

        protected override void OnSelectedItemChanged()
        {
            // The choices are rebuilt for the new item's center before the notifications below, so
            // the bound selectors see a list that fits the item.
            LoadEntityChoices();
            RaiseTypeChanged();
            OnPropertyChanged("SelectedRevenueCenterId");
            var item = SelectedItem;
            // New items show no count, because their positions can only be placed after saving.
            PlacedText = item == null || IsNew
                ? ""
                : string.Format("{0} table(s) placed on this layout.", item.EntityLayoutDetails.Count);
        }

        private void RaiseTypeChanged()
        {
            OnPropertyChanged("SelectedLayoutType");
            OnPropertyChanged("IsTableService");
            OnPropertyChanged("IsQuickService");
            OnPropertyChanged("IsDelivery");
        }

        /// <summary>Entities of the selected revenue center.</summary>
        private void LoadEntityChoices()
        {
            int? rc = SelectedItem != null ? SelectedItem.RevenueCenterId : (int?)null;
            // With no center or no Db, the list of entities is empty and only the "(none)" entry
            // is added.
            var list = rc.HasValue && Db != null
                ? Db.EntityList.Where(x => x.RevenueCenterId == rc).OrderBy(x => x.Number).ToList()
                : new List<Entity>();
            EntityChoices = Choice.WithNone(list, x => x.Id, x => x.Number + " - " + x.Name, "(none)");
        }

        protected override string Validate(EntityLayout item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            // Null, zero and negative ids all count as missing.
            if (!item.RevenueCenterId.HasValue || item.RevenueCenterId < 1)
                return "Select a revenue center.";
            if (item.EntityLayoutType == enEntityLayoutType.QuickService
                && !item.QsEntityId.HasValue)
                return "A quick-service layout needs the table/counter its orders go to.";
            if (item.EntityLayoutType == enEntityLayoutType.Delivery
                && !item.DeliveryEntityId.HasValue)
                return "A delivery layout needs the entity its orders go to.";
            // one layout per delivery entity
            if (item.EntityLayoutType == enEntityLayoutType.Delivery
                && Db.EntityLayoutsList.Any(x => x.Id != item.Id && x.DeliveryEntityId == item.DeliveryEntityId))
                return "Another layout already uses this delivery entity (online orders find their layout through it).";
            return null;
        }

        protected override void BeforeSave(EntityLayout item, bool isNew)
        {
            item.Name = item.Name.Trim();
            // An empty alternate name takes the trimmed main name.
            item.AlternateName = SetupRules.OrDefault(item.AlternateName, item.Name);
            item.BackColor = SetupRules.OrDefault(item.BackColor, "WhiteSmoke");
            // The selects only receive edits made through them, so each kind's field may have
            // been abandoned by switching the layout type: drop it rather than keep it as a
            // left-over link.
            if (item.EntityLayoutType != enEntityLayoutType.QuickService) item.QsEntityId = null;
            if (item.EntityLayoutType != enEntityLayoutType.Delivery) item.DeliveryEntityId = null;
        }

        protected override string GetDeleteWarning(EntityLayout item)
        {
            return "Terminals stop showing it and its table positions are removed (the tables themselves are kept).";
        }

        protected override void BeforeDelete(EntityLayout item)
        {
            int id = item.Id;
            // Terminals lose the layout, its table positions are removed and the entities
            // placed on it are unlinked.
            foreach (var link in Db.TerminalEntityLayoutsList.Where(x => x.EntityLayoutId == id).ToList())
                Db.TerminalEntityLayoutsList.Remove(link);
            foreach (var position in item.EntityLayoutDetails.ToList())
                Db.EntityLayoutItemsList.Remove(position);
            // The entities themselves are kept; only their link to this layout is set to null.
            foreach (var e in Db.EntityList.Where(x => x.EntityLayoutId == id).ToList()) e.EntityLayoutId = null;
        }

        private void Design()
        {
            var item = SelectedItem;
            if (item == null) return;
            // The designer opens by Id, so the layout must exist in the database first.
            if (IsNew || item.Id < 1)
            {
                MyMessageBox.MyWarning("Save the layout first, then design it.", "Design layout");
                return;
            }
            if (item.EntityLayoutType != enEntityLayoutType.TableService)
            {
                MyMessageBox.MyWarning("Only table-service layouts have a floor plan.", "Design layout");
                return;
            }
            // Unsaved edits are refused, because the Load after the designer would otherwise throw
            // them away.
            if (HasPendingChanges())
            {
                MyMessageBox.MyWarning("Save or cancel your changes first.", "Design layout");
                return;
            }

            new LayoutDesignerWindow(item.Id) { Owner = SetupRules.ActiveWindow() }.ShowDialog();
            // Reloads the same layout after the dialog closes, so positions placed in the designer
            // show up, for example in PlacedText.
            Load(item.Id);
        }
    }
}
