/*
 * Base for setup pages that list one entity type and edit the selected entry in place. Each Load
 * disposes the DataContext, opens a new one, queries the items through the subclass and builds a
 * filtered view. Edits then change tracked entities of that shared Db, so Save needs only
 * SaveChanges, plus Add for a new item, and Cancel is a reload. Moving from one item to another
 * while Db holds unsaved changes queues a background reload that discards them. Subclasses supply
 * query, id, name and validation and hook into saving and deleting through the virtual Before and
 * After methods.
 */
using CalmeVia.Common;
using EvvaTra.Domain;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// The new() constraint serves the default CreateNew, which uses Activator.CreateInstance.
    /// </summary>
    public abstract class MasterViewModel<T> : ViewModelBase, ISetupPageViewModel, IDisposable where T : class, new()
    {
        public abstract string Title { get; }
        protected abstract string ItemTypeName { get; }
        protected abstract IQueryable<T> Query(DataContext db);
        protected abstract int GetId(T item);
        protected abstract string GetDisplayName(T item);
        protected abstract string Validate(T item);

        /// <summary>
        /// Replaced on every Load, so entities taken from an earlier Db are detached from it once
        /// that context is disposed.
        /// </summary>
        protected DataContext Db { get; private set; }

        private ObservableCollection<T> _items = new ObservableCollection<T>();
        private ICollectionView _itemsView;
        private T _selectedItem;
        /// <summary>
        /// Blocks re-entry while SetSelectedItem raises notifications, so a control writing
        /// SelectedItem back during them is ignored.
        /// </summary>
        private bool _isChangingSelection;
        private bool _isNew;
        private string _searchText;
        private string _statusMessage;
        /// <summary>
        /// Set only after a successful Load, so EnsureLoaded tries again after a failure.
        /// </summary>
        private bool _isLoaded;

        protected MasterViewModel()
        {
            NewCommand    = new ActionCommand(_ => NewItem());
            SaveCommand   = new ActionCommand(_ => Save());
            DeleteCommand = new ActionCommand(_ => Delete());
            // A fresh context drops the edits. The current item is reselected by id unless it is
            // new, in which case nothing is selected.
            CancelCommand = new ActionCommand(_ => Load(SelectedItem != null && !IsNew ? GetId(SelectedItem) : (int?)null));
            RefreshCommand = new ActionCommand(_ => Load());
        }

        public ICommand NewCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand RefreshCommand { get; }

        public ObservableCollection<T> Items
        {
            get => _items;
            private set { _items = value; OnPropertyChanged(nameof(Items)); }
        }

        public ICollectionView ItemsView
        {
            get => _itemsView;
            private set { _itemsView = value; OnPropertyChanged(nameof(ItemsView)); }
        }

        /// <summary>Overridable extra filter per page.</summary>
        protected virtual bool MatchesSearch(T item, string text)
        {
            string n = GetDisplayName(item);
            // Case-insensitive substring test: "ma" matches "Main", and a null name matches
            // nothing.
            return n != null && n.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        protected virtual bool PassesFilter(T item) { return true; }

        protected void RefreshList()
        {
            ItemsView?.Refresh();
        }

        public T SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Setting the same instance again raises nothing.
                if (ReferenceEquals(_selectedItem, value)) return;

                if (_isChangingSelection) return;
                _isChangingSelection = true;
                try
                {
                    SetSelectedItem(value);
                }
                finally
                {
                    _isChangingSelection = false;
                }
            }
        }

        /// <summary>Real selection logic; called back by SelectedItem's guard.</summary>
        private void SetSelectedItem(T value)
        {
            // Pending changes are checked before the switch, and only when moving from one item to
            // another, not to or from null.
            bool discardPending = _selectedItem != null && value != null && HasPendingChanges();

            _selectedItem = value;
            // Entities from the query are tracked; one made by CreateNew is Detached, so the IsNew
            // set by NewItem survives.
            bool savedExisting = value != null && Db != null && Db.Entry(value).State != EntityState.Detached;
            if (savedExisting) IsNew = false;

            OnPropertyChanged(nameof(SelectedItem));
            OnPropertyChanged(nameof(ListSelection));
            OnPropertyChanged(nameof(HasSelection));
            OnPropertyChanged(nameof(EditorTitle));
            OnSelectedItemChanged();

            if (discardPending)
            {
                // The reload creates new objects, so the clicked item is found again by id.
                int? reselectId = savedExisting ? GetId(value) : (int?)null;
                // If another Load has replaced Db before the queued call runs, for example through
                // Save or NewItem, the deferred reload is skipped.
                DataContext keepDb = Db;
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    if (ReferenceEquals(keepDb, Db))
                        Load(reselectId);
                }), DispatcherPriority.Background);
            }
        }

        /// <summary>True if the shared Db has un-saved (Added/Modified/Deleted) entities.</summary>
        protected bool HasPendingChanges()
        {
            if (Db == null) return false;
            // DetectChanges runs first so property edits made through bindings count as Modified.
            Db.ChangeTracker.DetectChanges();
            return Db.ChangeTracker.Entries().Any(e =>
                e.State != EntityState.Unchanged && e.State != EntityState.Detached);
        }

        /// <summary>
        /// Selection as seen by list controls (DataGrid SelectedItem / ListBox SelectedItem).
        /// Never selects the unsaved "New" record, so the grid can't get out of sync when
        /// the user clicks New and then browses away.
        /// </summary>
        public T ListSelection
        {
            get => IsNew ? null : SelectedItem;
            // Null writes are ignored, so a list that clears its selection does not clear the
            // editor.
            set { if (value != null) SelectedItem = value; }
        }

        public bool HasSelection => SelectedItem != null;

        public bool IsNew
        {
            get => _isNew;
            private set { _isNew = value; OnPropertyChanged(nameof(IsNew)); OnPropertyChanged(nameof(EditorTitle)); OnPropertyChanged(nameof(ListSelection)); }
        }

        public string EditorTitle
        {
            get
            {
                if (SelectedItem == null) return "Select an item or press NEW";
                return IsNew ? "New " + ItemTypeName : "Edit " + ItemTypeName;
            }
        }

        public string SearchText
        {
            get => _searchText;
            // Each change of the text re-runs the filter.
            set { _searchText = value; OnPropertyChanged(nameof(SearchText)); ItemsView?.Refresh(); }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set { _statusMessage = value; OnPropertyChanged(nameof(StatusMessage)); }
        }

        public void EnsureLoaded()
        {
            if (!_isLoaded)
                Load();
        }

        public void Load(int? selectId = null)
        {
            try
            {
                // Entities of the old context stay in memory but are no longer tracked.
                Db?.Dispose();
                Db = new DataContext();
                LoadLookups(Db);

                // The field is set directly, which skips the setter's pending-changes check; the
                // new context has nothing pending.
                _selectedItem = null;
                IsNew = false;

                Items = new ObservableCollection<T>(Query(Db).ToList());

                var view = CollectionViewSource.GetDefaultView(Items);
                // The filter reads SearchText each time it runs, trimmed, so "  bar " matches "Bar
                // 1". PassesFilter is applied even with empty search text.
                view.Filter = o => PassesFilter((T)o) && (string.IsNullOrWhiteSpace(SearchText) || MatchesSearch((T)o, SearchText.Trim()));
                ItemsView = view;
                _isLoaded = true;

                // An id that is no longer found leaves nothing selected.
                SelectedItem = selectId.HasValue ? Items.FirstOrDefault(x => GetId(x) == selectId.Value) : null;
                // When the selection stays null the setter returns early, so these notifications
                // are raised here to clear the editor.
                if (SelectedItem == null)
                {
                    OnPropertyChanged(nameof(SelectedItem));
                    OnPropertyChanged(nameof(ListSelection));
                    OnPropertyChanged(nameof(HasSelection));
                    OnPropertyChanged(nameof(EditorTitle));
                    OnSelectedItemChanged();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Loading " + Title + " failed");
                MyMessageBox.MyErrorMessage("Could not load " + Title + ":\n" + GetInnermostMessage(ex), "");
            }
        }

        protected void NewItem()
        {
            // Pending edits are discarded without asking before the new entity is made.
            if (Db == null || HasPendingChanges())
                Load();

            T entity = CreateNew();
            // Clearing the field makes SetSelectedItem see no previous item, so no deferred reload
            // is queued.
            _selectedItem = null;       // no deferred reload while a New is pending
            IsNew = true;
            SelectedItem = entity;
            IsNew = true;
            StatusMessage = "";
        }

        protected void Save()
        {
            T item = SelectedItem;
            if (item == null) return;

            // Null or empty means valid.
            string validationError = Validate(item);
            if (!string.IsNullOrEmpty(validationError))
            {
                MyMessageBox.MyWarning(validationError, "Cannot save");
                return;
            }

            try
            {
                bool wasNew = IsNew;
                BeforeSave(item, wasNew);

                // Only a new entity needs Add; edits to existing ones are already tracked by Db.
                if (wasNew)
                    Db.Set<T>().Add(item);

                Db.SaveChanges();
                Logger.Info(string.Format("{0}: saved '{1}' (Id {2})", Title, GetDisplayName(item), GetId(item)));

                AfterSave(item, wasNew);
                // GetId is read after SaveChanges, so a new item is reselected by whatever Id it
                // has then.
                Load(GetId(item));
                // The item belongs to the disposed context, but its name is still readable.
                StatusMessage = string.Format("'{0}' saved at {1:HH:mm:ss}", GetDisplayName(item), DateTime.Now);
            }
            catch (DbUpdateException ex)
            {
                // On failure there is no reload: the edits stay in Db and in the editor, so the
                // user can correct them and save again.
                Logger.Error(ex, "Saving " + ItemTypeName + " failed");
                MyMessageBox.MyErrorMessage("Could not save. If you removed rows, some of them are probably " +
                    "used by existing orders or other records.\n\n" + GetInnermostMessage(ex), "");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Saving " + ItemTypeName + " failed");
                MyMessageBox.MyErrorMessage("Could not save:\n" + GetInnermostMessage(ex), "");
            }
        }

        protected void Delete()
        {
            T item = SelectedItem;
            if (item == null) return;

            // A brand-new item isn't in the database yet — discard it without asking.
            if (IsNew)
            {
                // A new item exists only in memory, so a reload drops it.
                Load();
                return;
            }

            string warning = GetDeleteWarning(item);
            if (ExMessageBox.Show("Delete " + ItemTypeName + " '" + GetDisplayName(item) + "'?" +
                    (string.IsNullOrEmpty(warning) ? "" : "\n\n" + warning),
                    "Confirm delete", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Other pending edits would be saved with the delete, so the item is reloaded by id
            // into a clean context. If it has gone, the delete stops.
            if (HasPendingChanges())
            {
                Load(GetId(item));
                item = SelectedItem;
                if (item == null) return;
            }

            string name  = GetDisplayName(item);
            int    delId = GetId(item);
            try
            {
                // A SetupRuleException from here is thrown before Remove, so Db is unchanged.
                BeforeDelete(item);

                Db.Set<T>().Remove(item);
                Db.SaveChanges();
                Logger.Info(Title + ": deleted '" + name + "'");

                AfterDelete(delId);
                Load();
                StatusMessage = "'" + name + "' deleted";
            }
            catch (SetupRuleException ex)
            {
                MyMessageBox.MyWarning(ex.Message, "Cannot delete");
                // Reloading keeps the same item selected.
                Load(delId);
            }
            catch (DbUpdateException ex)
            {
                Logger.Error(ex, "Deleting " + ItemTypeName + " failed");
                MyMessageBox.MyWarning("'" + name + "' cannot be deleted because it is used by other records.\n" +
                    "Mark it inactive instead, or remove those records first.", "Cannot delete");
                // The reload replaces the context that still marks the item Deleted, so the delete
                // is not retried by a later save.
                Load(GetId(item));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Deleting " + ItemTypeName + " failed");
                MyMessageBox.MyErrorMessage("Could not delete:\n" + GetInnermostMessage(ex), "");
                Load();
            }
        }

        /// <summary>Overridable: creates the entity shown when NEW is pressed.</summary>
        protected virtual T CreateNew() { return Activator.CreateInstance<T>(); }
        /// <summary>Overridable: load combo/lookup lists for editing.</summary>
        protected virtual void LoadLookups(DataContext db) { }
        /// <summary>Overridable: runs inside the save, before SaveChanges (validate/link).</summary>
        protected virtual void BeforeSave(T item, bool isNew) { }
        /// <summary>Overridable: runs after a successful save (e.g. refresh engine caches).</summary>
        protected virtual void AfterSave(T item, bool isNew) { }
        /// <summary>Overridable: runs inside the delete, before SaveChanges.</summary>
        protected virtual void BeforeDelete(T item) { }
        /// <summary>Overridable: runs after a successful delete.</summary>
        protected virtual void AfterDelete(int deletedId) { }
        /// <summary>Overridable: confirmation-dialog extra text (e.g. "2 modifiers will be removed").</summary>
        protected virtual string GetDeleteWarning(T item) { return null; }
        /// <summary>Overridable: runs after the editor fields refresh for a new selection.</summary>
        protected virtual void OnSelectedItemChanged() { }

        protected static string GetInnermostMessage(Exception ex)
        {
            if (ex is DbEntityValidationException dbEx)
                return string.Join("\n", dbEx.EntityValidationErrors.SelectMany(e => e.ValidationErrors)
                    .Select(e => e.PropertyName + ": " + e.ErrorMessage));

            while (ex.InnerException != null) ex = ex.InnerException;
            // Otherwise the deepest inner exception's message is shown, such as a database error
            // wrapped in a DbUpdateException.
            return ex.Message;
        }

        public void Dispose()
        {
            Db?.Dispose();
            // With Db null, HasPendingChanges returns false, and a later Load opens a new context.
            Db = null;
        }
    }
}
