using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Setup > Tables. Manages Entity rows with EntityType = dine-in table.
    /// </summary>
    public class TablesViewModel : EntitiesViewModelBase
    {
        public override string Title => "Tables";
        protected override string ItemTypeName => "table";
        protected override enEntityType EntityKind => enEntityType.Table;

        public Array TableStyles { get; } = Enum.GetValues(typeof(enDineInTableStyle));

        /// <summary>The order sources that can be attached to a table.</summary>
        public List<Choice> OrderSources { get; private set; }

        protected override void LoadMoreLookups(DataContext db)
        {
            OrderSources = Choice.WithNone(db.OrderSourcesList.OrderBy(x => x.Name).ToList(),
                x => x.Id, x => x.Name + " (" + x.Type + ")", "(none)");
            OnPropertyChanged("OrderSources");
        }

        // --- create / validate -------------------------------------------------

        protected override Entity CreateNew()
        {
            // With no filter selected, a new table goes to the first revenue center in the list;
            // if there are none, rc stays null and ValidateCommon rejects the save.
            int? rc = FilterRevenueCenterId ?? RevenueCenters.FirstOrDefault()?.Id;
            // Numbering is per revenue center, so two centers can each have a table 1.
            int n = NextNumber(rc);
            return new Entity
            {
                EntityType = enEntityType.Table,
                RevenueCenterId = rc,
                Number = n,
                Name = "Table" + n,
                NumberOfSeats = 4,
                TableStyle = enDineInTableStyle.Square,
                FontSize = 10,
                ForeColor = "Blue"
            };
        }

        protected override string Validate(Entity item)
        {
            string problem = ValidateCommon(item);
            if (problem != null) return problem;

            if (item.NumberOfSeats < 1) return "Seats must be 1 or more.";
            // Zero passes this check; only values below 0 or above 72 are refused.
            if (item.FontSize < 0 || item.FontSize > 72) return "Font size must be between 0 and 72.";

            // An order source other than "none" can be attached to one entity only.
            if (item.OrderSourceId.HasValue)
            {
                // The source row decides the rule: an id whose row is missing, or whose type is
                // Cashier, may be shared by any number of entities.
                OrderSource src = Db.OrderSourcesList.FirstOrDefault(x => x.Id == item.OrderSourceId);
                if (src != null && src.Type != enOrderSourceType.Cashier)
                {
                    // Searches every entity, not just tables, so a room holding the source also
                    // blocks it here.
                    Entity owner = Db.EntityList.FirstOrDefault(x => x.Id != item.Id && x.OrderSourceId == item.OrderSourceId);
                    if (owner != null) return "Order source '" + src.Name + "' is already attached to '" + owner.Name + "'.";
                }
            }
            return null;
        }

        protected override void BeforeSave(Entity item, bool isNew)
        {
            // The base sets the entity type and trims the name first, so the name is already
            // trimmed here.
            base.BeforeSave(item, isNew);
            // Restores the default colour when the user blanks it out.
            item.ForeColor = SetupRules.OrDefault(item.ForeColor, "Blue");
        }
    }
}
