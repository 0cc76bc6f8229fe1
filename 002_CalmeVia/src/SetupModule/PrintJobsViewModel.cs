/*
 * Edits print jobs on the shared MasterViewModel<PrintJob> screen, with each job's mapping lines
 * shown in a grid. Query loads mappings and terminals eagerly, so OnSelectedItemChanged can
 * rebuild the Mappings collection and the usage text without another query. AddMapping and
 * RemoveMapping change both Mappings and the entity's own PrintJobMapings collection, which keeps
 * the grid and the tracked entity in step. Validate checks the name and every mapping line before
 * a save. BeforeDelete unlinks terminals and removes the mappings before the job itself is
 * deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Windows.Input;
using CalmeVia.Common;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Print Jobs - a named set of printouts.
    /// Each mapping is one printout: which items to include, where it goes and how it looks.
    /// Which terminal uses the job is set in Terminals > PRINT JOBS.
    /// </summary>
    public class PrintJobsViewModel : MasterViewModel<PrintJob>
    {
        /// <summary>Lookups for the mapping grid.</summary>
        public List<EligibleItemGroup> EligibleGroups { get; private set; }
        public List<Printer> Printers { get; private set; }
        public List<PrintTemplate> Templates { get; private set; }

        /// <summary>Order state and sub state values pickers.</summary>
        public Array OrderStates { get; } = Enum.GetValues(typeof(enOrderState));
        public Array OrderSubStates { get; } = Enum.GetValues(typeof(enOrderSubState));

        public PrintJobsViewModel()
        {
            AddMappingCommand = new ActionCommand(_ => AddMapping());
            RemoveMappingCommand = new ActionCommand(p => RemoveMapping(p as PrintJobMaping));
        }

        public override string Title { get { return "Print Jobs"; } }
        protected override string ItemTypeName { get { return "print job"; } }

        public ICommand AddMappingCommand { get; }
        public ICommand RemoveMappingCommand { get; }

        /// <summary>
        /// A separate collection the grid can observe; the entity's PrintJobMapings collection is
        /// not observable.
        /// </summary>
        private ObservableCollection<PrintJobMaping> _mappings = new ObservableCollection<PrintJobMaping>();

        /// <summary>The mapping lines - bound to the grid.</summary>
        public ObservableCollection<PrintJobMaping> Mappings
        {
            get { return _mappings; }
            private set { _mappings = value; OnPropertyChanged("Mappings"); }
        }

        private string _usageText;

        /// <summary>Which terminals use the highlighted job.</summary>
        public string UsageText
        {
            get { return _usageText; }
            private set { _usageText = value; OnPropertyChanged("UsageText"); }
        }

        /// <summary>
        /// Lists are ordered by name, so in AddMapping "first" means alphabetically first.
        /// </summary>
        protected override void LoadLookups(EvvaTra.Domain.DataContext db)
        {
            EligibleGroups = db.EligibleItemGroupsList.OrderBy(x => x.Name).ToList();
            Printers = db.PrintersList.OrderBy(x => x.Name).ToList();
            Templates = db.PrintTemplatesList.OrderBy(x => x.Name).ToList();
            OnPropertyChanged("EligibleGroups");
            OnPropertyChanged("Printers");
            OnPropertyChanged("Templates");
        }

        protected override IQueryable<PrintJob> Query(EvvaTra.Domain.DataContext db)
        {
            return db.PrintJobsList
                .Include(x => x.PrintJobMapings)
                .Include(x => x.Terminals)
                .OrderBy(x => x.Name);
        }

        protected override int GetId(PrintJob item) { return item.Id; }
        protected override string GetDisplayName(PrintJob item) { return item.Name; }

        protected override void OnSelectedItemChanged()
        {
            PrintJob item = SelectedItem;
            // Lines are ordered by Id, so unsaved lines with Id 0 sort first after reselecting:
            // ids 0, 3, 7 show in that order.
            Mappings = new ObservableCollection<PrintJobMaping>(item != null
                ? item.PrintJobMapings.OrderBy(x => x.Id)
                : Enumerable.Empty<PrintJobMaping>());

            // A job with Id below 1 has not been saved yet, so no terminal can point at it and the
            // text is left blank.
            UsageText = item == null || item.Id < 1
                ? ""
                : (item.Terminals.Count == 0
                    ? "No terminal sends to this job yet (tick it in Terminals > PRINT JOBS)."
                    : "Sent by: " + string.Join(", ", item.Terminals.Select(t => t.Name)));
        }

        /// <summary>Adds an empty mapping line to the grid.</summary>
        private void AddMapping()
        {
            PrintJob item = SelectedItem;
            if (item == null) { return; }

            // Each default below indexes element 0, so none of the three lookups may be empty.
            if (Printers.Count == 0 || Templates.Count == 0 || EligibleGroups.Count == 0)
            {
                MyMessageBox.MyWarning("Create at least one printer, one template and one eligible group first.", "Add mapping");
                return;
            }

            // Defaults: the group named "AllItems" if present, otherwise the first group; the
            // first printer that is not a File printer, otherwise the first printer; the first
            // template; and the New / Normal order state.
            var map = new PrintJobMaping
            {
                EligibilityGroupId = (EligibleGroups.FirstOrDefault(x => x.Name == "AllItems") ?? EligibleGroups[0]).Id,
                PrinterId = (Printers.FirstOrDefault(x => x.PrinterType != enPrinterType.File ) ?? Printers[0]).Id,
                PrintTemplateId = Templates[0].Id,
                OrderState = enOrderState.New,
                OrderSubState = enOrderSubState.Normal
            };

            // Adding to the entity collection lets the context save the line, and adding to
            // Mappings makes it show in the grid.
            item.PrintJobMapings.Add(map);
            Mappings.Add(map);
        }

        /// <summary>Removes a mapping line.</summary>
        private void RemoveMapping(PrintJobMaping map)
        {
            PrintJob item = SelectedItem;
            if (item == null || map == null) { return; }

            Mappings.Remove(map);
            item.PrintJobMapings.Remove(map);

            // A saved line that is still tracked is removed from the set, so its row is deleted on
            // save. An unsaved line is detached instead, so it is not inserted.
            if (map.Id > 0 && Db.Entry(map).State != System.Data.Entity.EntityState.Detached)
            {
                Db.PrintJobMapingsList.Remove(map);
            }
            else
            {
                Db.Entry(map).State = System.Data.Entity.EntityState.Detached;
            }
        }

        protected override string Validate(PrintJob item)
        {
            if (string.IsNullOrWhiteSpace(item.Name)) { return "Enter a name."; }

            string name = item.Name.Trim();
            // The trimmed name is compared against every other job, and the job's own Id is
            // excluded so it can keep its name.
            if (Db.PrintJobsList.Any(x => x.Id != item.Id && x.Name == name))
            {
                return "Another print job already uses this name.";
            }

            // Numbers are 1-based in grid order, and only the first problem is reported. For
            // example, if the third line has no printer, the result is "Mapping 3: select a
            // printer."
            int line = 0;
            foreach (PrintJobMaping m in Mappings)
            {
                line++;
                if (m.EligibilityGroupId < 1) { return "Mapping " + line + ": select which items (eligible group)."; }
                if (m.PrinterId < 1) { return "Mapping " + line + ": select a printer."; }
                if (m.PrintTemplateId < 1) { return "Mapping " + line + ": select a template."; }
            }

            return null;
        }

        protected override void BeforeSave(PrintJob item, bool isNew)
        {
            // Matches the trimmed name that Validate checked for duplicates.
            item.Name = item.Name.Trim();
        }

        protected override string GetDeleteWarning(PrintJob item)
        {
            // A null result means there is no warning; otherwise the terminals that lose this job
            // are named.
            return item.Terminals.Count == 0 ? null
                : "Terminals " + string.Join(", ", item.Terminals.Select(t => t.Name)) + " stop sending to it.";
        }

        protected override void BeforeDelete(PrintJob item)
        {
            // Terminal links are cleared so the job can go without deleting terminals. Mappings
            // are removed from a ToList copy because removing them changes item.PrintJobMapings
            // during the loop.
            item.Terminals.Clear();
            foreach (PrintJobMaping m in item.PrintJobMapings.ToList())
            {
                Db.PrintJobMapingsList.Remove(m);
            }
        }
    }
}
