using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;

namespace CalmeVia.SetupModule
{
	/// <summary>
	/// View-model for the Ticket Types page: categories used when setting tickets up.
	/// </summary>
	public class TicketTypesViewModel : MasterViewModel<TicketType>
	{
		public override string Title { get { return "Ticket Types"; } }

		protected override string ItemTypeName { get { return "ticket type"; } }

		protected override IQueryable<TicketType> Query(DataContext db)
		{
			return db.TicketTypesList.OrderBy(x => x.Name);
		}

		protected override int GetId(TicketType item) { return item.Id; }
		protected override string GetDisplayName(TicketType item) { return item.Name; }

		protected override TicketType CreateNew()
		{
			// New ticket types start active.
			return new TicketType { IsActive = true };
		}

		protected override string Validate(TicketType item)
		{
			if (string.IsNullOrWhiteSpace(item.Name))
				return "Enter a name.";
			// The item's own Id is skipped so a rename check does not clash with itself; names are
			// compared after trimming, as they will be saved.
			var name = item.Name.Trim();
			if (Db.TicketTypesList.Any(x => x.Id != item.Id && x.Name == name))
				return "Another ticket type already uses this name.";
			return null;
		}

		protected override void BeforeSave(TicketType item, bool isNew)
		{
			// Safe from null because Validate rejects a blank name before BeforeSave runs.
			item.Name = item.Name.Trim();
			// A blank alternate name falls back to the trimmed main name, so it is never stored
			// empty.
			if (string.IsNullOrWhiteSpace(item.AltName))
				item.AltName = item.Name;
		}
	}
}
