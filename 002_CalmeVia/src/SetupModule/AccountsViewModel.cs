using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Accounts;

namespace CalmeVia.SetupModule
{
	/// <summary>
	/// View-model for the Accounts page: the chart of accounts, each one filed under an account
	/// type.
	/// </summary>
	public class AccountsViewModel : MasterViewModel<Account>
	{
		private List<AccountType> _accountTypes;

		public override string Title { get { return "Accounts"; } }
		protected override string ItemTypeName { get { return "account"; } }

		/// <summary>The account types an account can be filed under.</summary>
		public List<AccountType> AccountTypes
		{
			get { return _accountTypes; }
			private set { _accountTypes = value; OnPropertyChanged(nameof(AccountTypes)); }
		}

		protected override void LoadLookups(DataContext db)
		{
			// Loaded into a list and raised through OnPropertyChanged so a bound type picker
			// refreshes when the lookups reload.
			AccountTypes = db.AccountTypesList.OrderBy(x => x.TypeName).ToList();
		}

		protected override IQueryable<Account> Query(DataContext db)
		{
			// AccountType is eager-loaded so each row can show its type without a separate query
			// per account.
			return db.AccountsList.Include(x => x.AccountType).OrderBy(x => x.AccCode);
		}

		protected override int GetId(Account item) { return item.Id; }
		protected override string GetDisplayName(Account item) { return item.AccName; }

		/// <summary>
		/// Null fields are treated as empty, so an account missing a code or local name still
		/// matches on its other fields.
		/// </summary>
		protected override bool MatchesSearch(Account item, string text)
		{
			// match on name, code or local name
			return (item.AccName ?? "").IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0
				|| (item.AccCode ?? "").IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0
				|| (item.AccNameLocal ?? "").IndexOf(text, System.StringComparison.OrdinalIgnoreCase) >= 0;
		}

		protected override string Validate(Account item)
		{
			if (string.IsNullOrWhiteSpace(item.AccCode))
				return "Enter an account code.";
			if (string.IsNullOrWhiteSpace(item.AccName))
				return "Enter an account name.";
			// An Id below 1 means no type has been chosen yet.
			if (item.AccountTypeId < 1)
				return "Select an account type.";
			// Uniqueness is checked on the code, not the name, so two accounts may share a name;
			// the code is compared after trimming, as it will be saved.
			var code = item.AccCode.Trim();
			if (Db.AccountsList.Any(x => x.Id != item.Id && x.AccCode == code))
				return "Another account already uses this code.";
			return null;
		}

		protected override void BeforeSave(Account item, bool isNew)
		{
			// Validate rejects blank code and name first, so these Trim calls never see null.
			item.AccCode = item.AccCode.Trim();
			item.AccName = item.AccName.Trim();
			if (string.IsNullOrWhiteSpace(item.AccNameLocal))
				item.AccNameLocal = item.AccName;
		}
	}
}
