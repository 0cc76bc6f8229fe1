/*
 * Loads all customers from the database into a list, filters it with the search text, and lets the
 * cashier open one in an editor, create a new one, save it and hand it to a listener. Selecting a
 * customer, either directly or when a search narrows the list to one, opens an editable copy of
 * it. Save validates and writes through a fresh DataContext, then reloads the list and reselects
 * the saved customer. Choose saves pending changes, re-reads the stored record and raises
 * CustomerChosen once, then drops the handler. With the constructor flag set, saving a new
 * customer chooses it straight away.
 */
using CalmeVia.Common;
using CalmeVia.SetupModule;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CalmeVia.CustomerModule
{
    /// <summary>
    /// The list + search + inline editor used to pick / add customers.
    /// </summary>
    public class CustomerPickerViewModel : ViewModelBase
    {
        /// <summary>
        /// When true, a newly added customer is chosen immediately after it is saved.
        /// </summary>
        readonly bool _chooseNewCustomer;

        #region Search / list

        public ObservableCollection<Client> Customers { get; private set; } = new ObservableCollection<Client>();
        /// <summary>
        /// Snapshot of the last load, used by HasChanges as the stored state to compare against.
        /// </summary>
        List<Client> _all = new List<Client>();
        public ICollectionView CustomersView { get; private set; }

        string _searchText;
        /// <summary>Free text box: a name fragment, or digits for a phone number.</summary>
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
                // Refresh reapplies Matches, so ResultText is raised after it.
                CustomersView?.Refresh();
                OnPropertyChanged(nameof(ResultText));

                // pick the single customer that is left when the search has narrowed things down to one
                var match = CustomersView?.Cast<Client>().Take(2).ToList() ?? new List<Client>();
                if (match.Count == 1 && !string.IsNullOrWhiteSpace(value) && !IsEditingNew)
                    Selected = match[0];
            }
        }

        Client _selected;
        public Client Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
                // Setting null clears the selection but leaves the editor as it is.
                if (value != null)
                    Edit(value);
            }
        }

        /// <summary>
        /// Counts only the items that pass the filter, and is 0 before the view exists.
        /// </summary>
        public int ResultCount => CustomersView?.Cast<object>().Count() ?? 0;

        public string ResultText
        {
            get
            {
                if (string.IsNullOrWhiteSpace(SearchText))
                    return $"{Customers.Count} customer(s)";
                return ResultCount == 0
                    ? "No customer found. Press NEW CUSTOMER to add one."
                    : $"{ResultCount} found";
            }
        }

        #endregion

        #region Editor

        Client _editing;
        /// <summary>The customer shown in the editor. Null when nothing is open yet.</summary>
        public Client Editing
        {
            get { return _editing; }
            private set
            {
                _editing = value;
                OnPropertyChanged(nameof(Editing));
                OnPropertyChanged(nameof(HasEditor));
                OnPropertyChanged(nameof(HasNoEditor));
                OnPropertyChanged(nameof(EditorTitle));
                OnPropertyChanged(nameof(ChooseText));
            }
        }

        public bool HasEditor => Editing != null;
        public bool HasNoEditor => Editing == null;
        /// <summary>
        /// Id 0 marks a customer not yet in the database. Save writes the generated Id back, which
        /// ends this state.
        /// </summary>
        public bool IsEditingNew => Editing != null && Editing.Id == 0;

        /// <summary>"NEW CUSTOMER" while creating one, "CUSTOMER" while editing an existing one.</summary>
        public string EditorTitle => Editing == null ? "" : (IsEditingNew ? "NEW CUSTOMER" : "CUSTOMER");

        public string ChooseText => IsEditingNew
                    ? "SAVE AND USE"
                    : "USE THIS CUSTOMER";

        string _message;
        public string Message
        {
            get { return _message; }
            private set { _message = value; OnPropertyChanged(nameof(Message)); }
        }

        #endregion

        public CustomerPickerViewModel(bool chooseNewCustomer)
        {
            _chooseNewCustomer = chooseNewCustomer;

            NewCommand = new ActionCommand(_ => StartNew());
            SaveCommand = new ActionCommand(_ => Save());
            ChooseCommand = new ActionCommand(_ => Choose());
            ClearSearchCommand = new ActionCommand(_ => SearchText = "");

            Load();
        }

        /// <summary>Raised when the cashier has chosen a customer (saved or selected).</summary>
        public event Action<Client> CustomerChosen;

        public ICommand NewCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ChooseCommand { get; }
        public ICommand ClearSearchCommand { get; }

        #region Loading

        /// <summary>
        /// Each load builds a new collection and a new default view, so the filter is attached
        /// again and the bindings are told to re-read all three properties. When selectId is given,
        /// that customer is reselected, which opens it in the editor.
        /// </summary>
        void Load(int? selectId = null)
        {
            using (var ctx = new DataContext())
            {
                // Only customers are listed, sorted by name. AsNoTracking keeps these objects
                // detached from the short-lived context.
                _all = ctx.ClientsList.AsNoTracking().Where(x => x.ClientType == enClientType.Customer).OrderBy(x => x.Name).ToList();
            }

            Customers = new ObservableCollection<Client>(_all);
            var view = CollectionViewSource.GetDefaultView(Customers);
            view.Filter = o => Matches((Client)o);
            CustomersView = view;

            OnPropertyChanged(nameof(Customers));
            OnPropertyChanged(nameof(CustomersView));
            OnPropertyChanged(nameof(ResultText));

            if (selectId.HasValue)
                Selected = Customers.FirstOrDefault(x => x.Id == selectId.Value);
        }

        /// <summary>
        /// A null string gives "". For example, "+971 50-12" gives "9715012".
        /// </summary>
        static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        /// <summary>Matches the name, the contact number, the address or the TRN. A digit-only search is matched as a phone number.</summary>
        bool Matches(Client c)
        {
            var text = SearchText?.Trim();
            if (string.IsNullOrEmpty(text))
                return true;

            var digits = Digits(text);
            // A search counts as a phone number when it has at least three digits and nothing but
            // spaces, '+' or '-' besides them. For example, "050 12" gives digits "05012", which
            // is 5 long, the same as "05012" after stripping, so it is matched against the digits
            // of the contact number. "12" is too short and falls through to the text match.
            if (digits.Length >= 3 && digits.Length == text.Replace(" ", "").Replace("+", "").Replace("-", "").Length)
                return Digits(c.ContactNumber).Contains(digits);

            return Contains(c.Name, text) || Contains(c.ContactNumber, text) || Contains(c.Address, text) || Contains(c.TRN, text);
        }

        static bool Contains(string value, string text)
        {
            // Null fields never match, and case is ignored.
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region Add / edit

        /// <summary>A fresh customer pre-filled from the search box: digits become the phone number, text becomes the name.</summary>
        public void StartNew()
        {
            var text = SearchText?.Trim() ?? "";
            // Unlike Matches, there is no minimum length here, so a single digit is taken as a
            // phone number. The text goes into ContactNumber as typed, with any '+' or spaces
            // kept.
            var isPhoneNumber = text.Length > 0 && Digits(text).Length == text.Replace(" ", "").Replace("+", "").Replace("-", "").Length;

            // The backing field is set directly, so the selection is cleared without going through
            // the setter.
            _selected = null;
            OnPropertyChanged(nameof(Selected));

            Editing = new Client
            {
                ClientType = enClientType.Customer,
                Name = isPhoneNumber ? "" : text,
                ContactNumber = isPhoneNumber ? text : "",
            };
            Message = "";
        }

        /// <summary>
        /// A new customer always counts as changed. An existing one is compared field by field with
        /// the loaded snapshot, treating null and "" as equal. A customer missing from the snapshot
        /// counts as changed. CreditLimit is not compared.
        /// </summary>
        bool HasChanges()
        {
            var o = Editing;
            if (o == null)
                return false;
            if (o.Id == 0)
                return true;

            var old = _all.FirstOrDefault(x => x.Id == o.Id);
            return old == null
                || (old.Name ?? "") != (o.Name ?? "")
                || (old.ContactNumber ?? "") != (o.ContactNumber ?? "")
                || (old.Address ?? "") != (o.Address ?? "")
                || (old.Email ?? "") != (o.Email ?? "")
                || (old.TRN ?? "") != (o.TRN ?? "")
                || (old.Identity ?? "") != (o.Identity ?? "");
        }

        /// <summary>Saves the open customer - adds it if it is new, updates it if it exists. Returns false when it could not be saved (a message explains why).</summary>
        public bool Save()
        {
            var c = Editing;
            if (c == null)
                return false;

            try
            {
                var isNew = c.Id == 0;

                using (var ctx = new DataContext())
                {
                    // Validate returns a message to show, or null when the customer may be saved.
                    var error = CustomerRules.Validate(ctx, c);
                    if (error != null)
                    {
                        Message = error;
                        return false;
                    }

                    CustomerRules.Normalize(c);

                    // A new customer gets a fresh entity. An existing one is loaded with tracking
                    // so that SaveChanges updates it.
                    var target = isNew ? new Client() : ctx.ClientsList.FirstOrDefault(x => x.Id == c.Id);
                    if (target == null)
                    {
                        Message = "This customer no longer exists.";
                        return false;
                    }

                    // Only these fields are written, and the type is always forced to Customer.
                    target.ClientType = enClientType.Customer;
                    target.Name = c.Name;
                    target.ContactNumber = c.ContactNumber;
                    target.Address = c.Address;
                    target.Email = c.Email;
                    target.TRN = c.TRN;
                    target.Identity = c.Identity;

                    if (isNew)
                        ctx.ClientsList.Add(target);

                    ctx.SaveChanges();
                    // The generated Id is copied back, so the editor no longer counts as new.
                    c.Id = target.Id;
                }

                Logger.Info($"POS customers: {(isNew ? "added" : "updated")} '{c.Name}' (Id {c.Id})");

                // Clearing the search first keeps the reselected customer visible in the filtered
                // list.
                SearchText = "";
                // Reloading refreshes the snapshot and replaces Editing with a new copy of the
                // saved customer.
                Load(c.Id);
                Message = isNew ? "Customer added." : "Customer saved.";

                if (isNew && _chooseNewCustomer)
                    Choose();
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, whether in the database or in the validation rules, ends up here
                // and is shown using the innermost exception's message.
                Logger.Error(ex, "Saving customer failed");
                Message = "Could not save: " + ex.GetBaseException().Message;
                return false;
            }
        }

        /// <summary>
        /// Hands the open customer to the caller - saving it first if anything was changed or it is new.
        /// </summary>
        public void Choose()
        {
            if (Editing == null)
            {
                Message = "Search and tap a customer first, or press NEW CUSTOMER.";
                return;
            }
            // When saving fails, Save has already set the message, and nothing is handed on.
            if (HasChanges() && !Save())
                return;
            // With no listener, the customer may still have been saved above, but nothing is
            // handed on.
            if (CustomerChosen == null)
                return;

            var id = Editing.Id;
            using (var ctx = new DataContext())
            {
                // The listener receives the stored record as read back from the database, not the
                // editor's copy.
                var fresh = ctx.ClientsList.AsNoTracking().FirstOrDefault(x => x.Id == id);
                if (fresh == null)
                {
                    Message = "This customer no longer exists.";
                    return;
                }

                var handler = CustomerChosen;
                // The handler is cleared before it is called, so each subscription receives at
                // most one customer. A later Choose stops at the null check.
                CustomerChosen = null;
                handler(fresh);
            }
        }

        void Edit(Client c)
        {
            // The editor works on a copy, so list entries and the snapshot keep their stored
            // values until a save.
            Editing = new Client
            {
                Id = c.Id,
                Name = c.Name,
                ContactNumber = c.ContactNumber,
                Address = c.Address,
                Email = c.Email,
                TRN = c.TRN,
                Identity = c.Identity,
                CreditLimit = c.CreditLimit,
                ClientType = enClientType.Customer,
            };
            Message = "";
        }

        #endregion
    }
}
