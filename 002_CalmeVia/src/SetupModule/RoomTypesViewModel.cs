/*
 * Lists room types by name and checks that names are unique after trimming. Save trims the name
 * and passes it as the local name fallback. Deleting a room type is refused while any entity row
 * points at it.
 */
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Setup > Room Types - the kind of room (single, double, suite and so on) that
    /// hotel room entities refer to.
    /// </summary>
    public class RoomTypesViewModel : MasterViewModel<RoomType>
    {
        public override string Title => "Room Types";
        protected override string ItemTypeName => "room type";

        protected override IQueryable<RoomType> Query(DataContext db)
        {
            return db.RoomTypesList.OrderBy(x => x.Name);
        }

        protected override int GetId(RoomType item) { return item.Id; }
        protected override string GetDisplayName(RoomType item) { return item.Name; }

        protected override string Validate(RoomType item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";
            string name = item.Name.Trim();
            // The trimmed name is compared, and the type's own Id is excluded, so " Suite "
            // clashes with an existing "Suite".
            if (Db.RoomTypesList.Any(x => x.Id != item.Id && x.Name == name)) return "Another room type already uses this name.";
            return null;
        }

        protected override void BeforeSave(RoomType item, bool isNew)
        {
            item.Name = item.Name.Trim();
            // The trimmed name is passed as the fallback for the local name.
            item.LocalName = SetupRules.OrDefault(item.LocalName, item.Name);
        }

        protected override void BeforeDelete(RoomType item)
        {
            int id = item.Id;
            // This counts entity rows of every kind, and the message shows the count, for example
            // "3 room(s) use 'Suite'".
            int rooms = Db.EntityList.Count(x => x.RoomTypeId == id);
            if (rooms > 0) throw new SetupRuleException(rooms + " room(s) use '" + item.Name + "'. Change them first.");
        }
    }
}
