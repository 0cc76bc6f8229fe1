/*
 * Sets up the Rooms screen over Entity rows of kind Room and loads room types as an extra lookup.
 * New rooms are created in the filtered revenue center, or else the first one, using the next free
 * number. Validation adds checks for beds, rent and room type after the common rules.
 */
using System.Collections.Generic;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Setup > Rooms - hotel rooms (Entity EntityType = hotel room).
    /// </summary>
    public class RoomsViewModel : EntitiesViewModelBase
    {
        public override string Title => "Rooms";
        protected override string ItemTypeName => "room";
        protected override enEntityType EntityKind => enEntityType.Room;

        public List<RoomType> RoomTypes { get; private set; }

        protected override void LoadMoreLookups(DataContext db)
        {
            RoomTypes = db.RoomTypesList.OrderBy(x => x.Name).ToList();
            OnPropertyChanged("RoomTypes");
        }

        protected override Entity CreateNew()
        {
            // A null filter falls back to the lowest-Id revenue center. For example, with centers
            // 3 and 7 and rooms numbered up to 4 in center 3, the new item is "Room5" in center 3.
            int? rc = FilterRevenueCenterId ?? RevenueCenters.FirstOrDefault()?.Id;
            int n = NextNumber(rc);
            return new Entity
            {
                EntityType = enEntityType.Room,
                RevenueCenterId = rc,
                Number = n,
                Name = "Room" + n,
                NumberOfBeds = 1,
                RoomTypeId = RoomTypes.FirstOrDefault()?.Id
            };
        }

        protected override string Validate(Entity item)
        {
            string problem = ValidateCommon(item);
            if (problem != null) return problem;
            // These checks run only after the shared number, name and revenue center rules pass.
            if (item.NumberOfBeds < 1) return "Beds must be 1 or more.";
            if (item.Rent < 0) return "Rent cannot be negative.";
            // A missing room type or an Id below 1 is rejected.
            if (!item.RoomTypeId.HasValue || item.RoomTypeId < 1) return "Select a room type (add one in Room Types).";
            return null;
        }
    }
}
