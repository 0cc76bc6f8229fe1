using System;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
	/// <summary>
	/// View-model for the Tax Templates page: named taxes, each with a tax type and a rate.
	/// </summary>
	public class TaxTemplatesViewModel : MasterViewModel<TaxTemplate>
	{
		public override string Title { get { return "Tax Templates"; } }

		/// <summary>The tax types a template can be set to.</summary>
		public Array TaxTypes { get; } = Enum.GetValues(typeof(enTaxType));

		protected override string ItemTypeName { get { return "tax template"; } }

		protected override IQueryable<TaxTemplate> Query(DataContext db)
		{
			return db.TaxTemplatesList.OrderBy(x => x.Name);
		}

		protected override int GetId(TaxTemplate item) { return item.Id; }
		protected override string GetDisplayName(TaxTemplate item) { return item.Name; }

		protected override TaxTemplate CreateNew()
		{
			// A new template starts as an inclusive tax at 15, so a save with no changes stores
			// rate 15.
			return new TaxTemplate { TaxType = enTaxType.Inclusive, TaxRate = 15 };
		}

		protected override string Validate(TaxTemplate item)
		{
			if (string.IsNullOrWhiteSpace(item.Name))
				return "Enter a name.";
			// Both ends are allowed: 0 and 100 pass, while 100.5 or -1 are rejected.
			if (item.TaxRate < 0 || item.TaxRate > 100)
				return "Tax rate must be between 0 and 100.";
			// Excluding the item's own Id lets an edited template keep its name; the comparison
			// uses the trimmed name, as BeforeSave will store it.
			var name = item.Name.Trim();
			if (Db.TaxTemplatesList.Any(x => x.Id != item.Id && x.Name == name))
				return "Another tax template already uses this name.";
			return null;
		}

		protected override void BeforeSave(TaxTemplate item, bool isNew)
		{
			// Validate has already rejected a blank name, so Trim here never runs on null.
			item.Name = item.Name.Trim();
			// an untaxed template keeps a zero rate
			if (item.TaxType == enTaxType.NoTax)
				item.TaxRate = 0;
		}
	}
}
