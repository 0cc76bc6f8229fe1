/*
 * Edits POS terminals through MasterViewModel hooks. LoadLookups fills the branch, screen menu,
 * printer and print template lists and caches all layouts and print jobs. Query loads terminals
 * with their layout links, print jobs and screen menu, and OnSelectedItemChanged builds two
 * checkbox lists from those caches. Validate requires a unique trimmed name and a screen menu.
 * BeforeSave normalizes the name and the auto-logout interval, then writes both checkbox lists
 * back, deleting unticked layout link rows; BeforeDelete protects the terminal this computer runs
 * as.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using EvvaTra.Domain.Models.Settings;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Terminals (till/station). How a POS till is configured: which branch it belongs to, which
    /// screen menu it uses, which dine-in layouts (floor plans) it is allowed to use and which
    /// print jobs it runs.
    /// </summary>
    public class TerminalsViewModel : MasterViewModel<Terminal>
    {
        public override string Title => "Terminals";
        protected override string ItemTypeName => "terminal";

        // Lookups.
        public List<Choice> Branches { get; private set; }
        /// <summary>
        /// Menus holds entities rather than Choice items and has no none entry, because Validate
        /// rejects a terminal whose screenManuId is below 1.
        /// </summary>
        public List<EvvaTra.Domain.Models.Menu.ScreenMenu> Menus { get; private set; }
        public List<Choice> Printers { get; private set; }
        public List<Choice> PrintTemplates { get; private set; }

        // Checkbox lists for the selected terminal.
        private ObservableCollection<CheckItem> _layouts = new ObservableCollection<CheckItem>();
        /// <summary>
        /// OnSelectedItemChanged replaces both lists for each selection, and their setters raise
        /// change notifications so bindings follow the new collections.
        /// </summary>
        private ObservableCollection<CheckItem> _printJobs = new ObservableCollection<CheckItem>();
        public ObservableCollection<CheckItem> Layouts
        {
            get => _layouts;
            private set { _layouts = value; OnPropertyChanged(); }
        }
        public ObservableCollection<CheckItem> PrintJobs
        {
            get => _printJobs;
            private set { _printJobs = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The text is empty when this computer has no terminal; otherwise terminal 3 named Bar
        /// gives "This computer is terminal #3 (Bar) - POSTERMID in Setup.ini.".
        /// </summary>
        public string ThisTerminalText
        {
            get
            {
                var t = Global.Settings.ThisTerminal;   // resolved from POSTERMID in Setup.ini
                return t == null ? "" : $"This computer is terminal #{t.Id} ({t.Name}) - POSTERMID in Setup.ini.";
            }
        }

        private List<EntityLayout> _allLayouts;
        private List<PrintJob> _allPrintJobs;

        protected override void LoadLookups(EvvaTra.Domain.DataContext db)
        {
            Branches = Choice.WithNone(
                db.BranchsList.OrderBy(x => x.Code).ToList(), x => x.Id, x => $"{x.Code} - {x.Name}", "(none)");
            Menus = db.ScreenMenusList.OrderBy(x => x.Name).ToList();
            Printers = Choice.WithNone(db.PrintersList.OrderBy(x => x.Name).ToList(), x => x.Id, x => x.Name, "(none)");
            PrintTemplates = Choice.WithNone(
                db.PrintTemplatesList.OrderBy(x => x.Name).ToList(), x => x.Id, x => x.Name, "(none)");
            // Each layout's RevenueCenter is included because the checkbox label shows its name.
            _allLayouts = db.EntityLayoutsList.Include(x => x.RevenueCenter).OrderBy(x => x.Name).ToList();
            _allPrintJobs = db.PrintJobsList.OrderBy(x => x.Name).ToList();

            // Change notifications are raised once all lookups are set, since these
            // auto-properties do not notify by themselves.
            OnPropertyChanged("Branches");
            OnPropertyChanged("Menus");
            OnPropertyChanged("Printers");
            OnPropertyChanged("PrintTemplates");
        }

        protected override IQueryable<Terminal> Query(EvvaTra.Domain.DataContext db)
        {
            return db.TerminalsList
                .Include(x => x.TerminalDineInTableLayouts)
                .Include(x => x.PrintJobs)
                .Include(x => x.screenManu)
                .OrderBy(x => x.Name);
        }

        protected override int GetId(Terminal item) => item.Id;
        protected override string GetDisplayName(Terminal item) => item.Name;

        protected override Terminal CreateNew()
        {
            // A new terminal defaults to this computer's branch and the first screen menu by name.
            // With no menus the id is 0, which Validate rejects until a menu is chosen.
            return new Terminal
            {
                BranchId = Global.Settings.ThisBranch?.Id,
                screenManuId = Menus.FirstOrDefault()?.Id ?? 0,
                AutoLogout = false
            };
        }

        protected override void OnSelectedItemChanged()
        {
            var item = SelectedItem;

            // Layout links are TerminalEntityLayout rows, so ticks are matched on EntityLayoutId
            // and not on the link's own id.
            var layoutIds = new HashSet<int>(item?.TerminalDineInTableLayouts.Select(x => x.EntityLayoutId) ?? Enumerable.Empty<int>());
            Layouts = new ObservableCollection<CheckItem>((_allLayouts ?? new List<EntityLayout>()).Select(l => new CheckItem
            {
                Id = l.Id,
                Name = $"{l.Name}  ({l.EntityLayoutType}{(l.RevenueCenter == null ? "" : ", " + l.RevenueCenter.Name)})",
                IsChecked = layoutIds.Contains(l.Id)
            }));

            var jobIds = new HashSet<int>(item?.PrintJobs.Select(x => x.Id) ?? Enumerable.Empty<int>());
            PrintJobs = new ObservableCollection<CheckItem>((_allPrintJobs ?? new List<PrintJob>()).Select(j => new CheckItem
            {
                Id = j.Id,
                Name = j.Name,
                IsChecked = jobIds.Contains(j.Id)
            }));
        }

        protected override string Validate(Terminal item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) return "Enter a name.";

            // Compares the trimmed name, as BeforeSave will store it, so " Bar" and "Bar" match.
            // A new terminal's Id is presumably 0, so it is checked against every stored row.
            var name = item.Name.Trim();
            if (Db.TerminalsList.Any(x => x.Id != item.Id && x.Name == name)) return "Another terminal already uses this name.";
            if (item.screenManuId < 1) return "Select the screen menu this terminal uses.";
            return null;
        }

        protected override void BeforeSave(Terminal item, bool isNew)
        {
            item.Name = item.Name.Trim();

            // Auto logout: zero the interval when the box is off; otherwise default it to 60
            // and floor it at 5.
            if (!item.AutoLogout) item.AutoLogoutIntreval = 0;
            else if (item.AutoLogoutIntreval <= 0) item.AutoLogoutIntreval = 60;
            else if (item.AutoLogoutIntreval < 5) item.AutoLogoutIntreval = 5;

            // Dine-in layouts / print jobs are N:M. Unticked layout links are deleted explicitly.
            var wanted = new HashSet<int>(Layouts.Where(x => x.IsChecked).Select(x => x.Id));
            foreach (var tl in item.TerminalDineInTableLayouts.Where(x => !wanted.Contains(x.EntityLayoutId)).ToList())
            {
                item.TerminalDineInTableLayouts.Remove(tl);
                // Besides leaving the collection, a tracked link is removed from its set so the
                // row itself is deleted. A Detached link has no stored row to delete.
                if (Db.Entry(tl).State != System.Data.Entity.EntityState.Detached) Db.TerminalEntityLayoutsList.Remove(tl);
            }
            // New links carry only EntityLayoutId, and the terminal side comes from adding them to
            // this terminal's collection.
            foreach (var id in wanted.Where(id => !item.TerminalDineInTableLayouts.Any(x => x.EntityLayoutId == id)))
                item.TerminalDineInTableLayouts.Add(new TerminalEntityLayout { EntityLayoutId = id });

            var jobs = new HashSet<int>(PrintJobs.Where(x => x.IsChecked).Select(x => x.Id));
            foreach (var j in item.PrintJobs.Where(x => !jobs.Contains(x.Id)).ToList())
                item.PrintJobs.Remove(j);
            // Print jobs are linked directly as entities from _allPrintJobs, with no separate link
            // row to delete, and ids already linked are skipped.
            foreach (var j in _allPrintJobs.Where(x => jobs.Contains(x.Id) && !item.PrintJobs.Any(p => p.Id == x.Id)))
                item.PrintJobs.Add(j);
        }

        protected override void BeforeDelete(Terminal item)
        {
            // The item is compared by Id with the terminal resolved for this computer; when there
            // is no such terminal, any terminal may be deleted.
            if (Global.Settings.ThisTerminal != null && Global.Settings.ThisTerminal.Id == item.Id)
                throw new SetupRuleException($"'{item.Name}' is this computer's terminal (POSTERMID in Setup.ini) and cannot be deleted here.");

            // Layout link rows are deleted outright and print job links cleared, so the terminal's
            // N:M links are removed along with it.
            foreach (var tl in item.TerminalDineInTableLayouts.ToList())
                Db.TerminalEntityLayoutsList.Remove(tl);
            item.PrintJobs.Clear();
        }
    }
}
