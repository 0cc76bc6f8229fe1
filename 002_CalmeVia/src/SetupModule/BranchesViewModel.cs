/*
 * Supplies the branch page of the shared master/detail editor. The list is sorted by Code, and a
 * new branch gets the next code. Saving checks the name and code and stores a trimmed name.
 * Deletion is refused while the branch is this computer's own or still has terminals.
 */
using System.Linq;
using EvvaTra.Domain.Models.Settings;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// The branches - one still used by this computer or by terminals cannot be deleted.
    /// </summary>
    public class BranchesViewModel : MasterViewModel<Branch>
    {
        public override string Title { get { return "Branches"; } }
        protected override string ItemTypeName { get { return "branch"; } }

        protected override IQueryable<Branch> Query(EvvaTra.Domain.DataContext db)
        {
            return db.BranchsList.OrderBy(x => x.Code);
        }

        protected override int GetId(Branch item) { return item.Id; }
        protected override string GetDisplayName(Branch item) { return item.Name; }

        protected override Branch CreateNew()
        {
            // The cast to int? makes Max return null on an empty table, so the first branch gets
            // code 1. With codes 1, 2 and 7 the next is 8, not the gap 3.
            int next = Db.BranchsList.Select(x => (int?)x.Code).Max().GetValueOrDefault() + 1;
            return new Branch { Code = next };
        }

        protected override string Validate(Branch item)
        {
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                return "Enter a name.";
            }
            if (item.Code < 1)
            {
                return "Code must be 1 or more.";
            }
            // Excluding the item's own Id lets an existing branch be saved again with its
            // unchanged code.
            if (Db.BranchsList.Any(x => x.Id != item.Id && x.Code == item.Code))
            {
                return "Another branch already uses this code.";
            }
            // Compared after trimming, as BeforeSave will store it, so "A " and "A" are the same name.
            var name = item.Name.Trim();
            if (Db.BranchsList.Any(x => x.Id != item.Id && x.Name == name))
            {
                return "Another branch already uses this name.";
            }
            // Null means valid; the base Save goes on only when this is null or empty.
            return null;
        }

        protected override void BeforeSave(Branch item, bool isNew)
        {
            // Runs after Validate has passed, so Name is not blank here.
            item.Name = item.Name.Trim();
        }

        protected override void BeforeDelete(Branch item)
        {
            // When ThisBranch is null only the terminal check applies.
            if (Global.Settings.ThisBranch != null && Global.Settings.ThisBranch.Id == item.Id)
            {
                throw new SetupRuleException("'" + item.Name + "' is the branch of this computer (POSBRID in Setup.ini).");
            }
            int terminals = Db.TerminalsList.Count(x => x.BranchId == item.Id);
            if (terminals > 0)
            {
                // The base Delete catches SetupRuleException before Remove runs and shows it as a
                // warning, so nothing is deleted.
                throw new SetupRuleException(string.Format("'{0}' has {1} terminal(s). Move them to another branch first.", item.Name, terminals));
            }
        }
    }
}
