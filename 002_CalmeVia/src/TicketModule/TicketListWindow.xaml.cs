/*
 * Shows one branch's tickets for a chosen business date, with count, open-count and total tiles,
 * type and text filtering, and a read-only preview of the selected ticket's orders and payments.
 * Reading BusinessDateList loads the dates and picks a default one. LoadTickets hands the day
 * query to db.RunQueryAsync, whose callbacks store the day in dayTickets and call
 * ApplyTilesAndFilter. ApplyFilter rebuilds ticketList from dayTickets and restores the selection
 * by id, and each SelectedTicket assignment refreshes the preview through the shared db context.
 * Buttons open other windows on untracked ticket copies and reload the list when those windows
 * close.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using CalmeVia.POSModule;
using FlexButton;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using Public_Lib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeVia.TicketModule
{
    public partial class TicketListWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared context used on the calling thread for dates, preview and PlainTicket; the day
        /// query builds its own.
        /// </summary>
        DataContext db = new DataContext();
        /// <summary>
        /// Unfiltered result for the selected day; the tiles read this, so they ignore the type and
        /// search filters.
        /// </summary>
        private List<Ticket> dayTickets = new List<Ticket>();

        private BusinessDate _SelectedBusinessDate;
        private ObservableCollection<BusinessDate> _BusinessDateList;
        public ObservableCollection<Order> PreviewOrders { get; } = new ObservableCollection<Order>();
        public ObservableCollection<Payment> PreviewPayments { get; } = new ObservableCollection<Payment>();
        private string _SearchText = "";
        private ObservableCollection<Ticket> _ticketList = new ObservableCollection<Ticket>();
        private Ticket _SelectedTicket;

        /// <summary>
        /// LoadTickets reads BusinessDateList, which loads the dates and sets the default date
        /// through the field, so the first load happens here without any setter firing.
        /// </summary>
        public TicketListWindow()
        {
            InitializeComponent();
            SelectedType = "All";
            this.DataContext = this;
            LoadTickets();
        }
        public string SelectedType { get; set; }

        public BusinessDate SelectedBusinessDate
        {
            get { return _SelectedBusinessDate; }
            set
            {
                // Re-assigning the same date does nothing; before the window is loaded the
                // constructor's own load covers it.
                if (_SelectedBusinessDate == value) return;
                _SelectedBusinessDate = value;
                OnPropertyChanged(nameof(SelectedBusinessDate));
                if (IsLoaded) LoadTickets();
            }
        }

        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                // Null becomes empty so ApplyFilter can call Trim safely.
                _SearchText = value ?? "";
                OnPropertyChanged(nameof(SearchText));
                ApplyFilter();
            }
        }

        public ObservableCollection<BusinessDate> BusinessDateList
        {
            // Loaded on first read; that read also chooses the default selected date.
            get { return _BusinessDateList ?? (_BusinessDateList = GetBusinessDates()); }
            set { _BusinessDateList = value; OnPropertyChanged(nameof(BusinessDateList)); }
        }

        private ObservableCollection<BusinessDate> GetBusinessDates()
        {
            try
            {
                var dates = db.BusinessDatesList.Where(x => x.BranchId == Settings.ThisBranch.Id).OrderByDescending(x => x.DOB).ToList();
                // Dates are sorted newest first, so this picks the newest open date, else the
                // newest date, else null. Example: 3rd closed, 2nd open, 1st open gives the 2nd.
                _SelectedBusinessDate = dates.FirstOrDefault(x => x.IsClosed == false) ?? dates.FirstOrDefault();
                return new ObservableCollection<BusinessDate>(dates);
            }
            catch (Exception ex)
            {
                // On failure the list is empty and the selected date stays as it was, so
                // LoadTickets shows an empty day.
                Logger.Error(ex, "");
                return new ObservableCollection<BusinessDate>();
            }
        }

        public ObservableCollection<Ticket> ticketList
        {
            get { return _ticketList; }
            set
            {
                _ticketList = value;
                OnPropertyChanged(nameof(ticketList));
                // EmptyVisibility is derived from ticketList, so it must be raised with it.
                OnPropertyChanged(nameof(EmptyVisibility));
            }
        }

        public Ticket SelectedTicket
        {
            get { return _SelectedTicket; }
            set
            {
                // No equality check: every assignment, even of the same ticket, reloads the
                // preview.
                _SelectedTicket = value;
                OnPropertyChanged(nameof(SelectedTicket));
                OnPropertyChanged(nameof(PreviewVisibility));
                OnPropertyChanged(nameof(NoSelectionVisibility));
                LoadPreview();
            }
        }
        /// <summary>
        /// These tiles are computed on each read from dayTickets, so they only update when
        /// ApplyTilesAndFilter raises their names.
        /// </summary>
        public int TicketCount { get { return dayTickets.Count; } }
        public int OpenCount { get { return dayTickets.Count(x => x.IsClosed == false); } }
        public decimal TotalSales { get { return dayTickets.Sum(x => x.TotalWithTax); } }
        public Visibility EmptyVisibility { get { return ticketList.Count == 0 ? Visibility.Visible : Visibility.Collapsed; } }
        public Visibility PreviewVisibility { get { return SelectedTicket == null ? Visibility.Collapsed : Visibility.Visible; } }
        public Visibility NoSelectionVisibility { get { return SelectedTicket == null ? Visibility.Visible : Visibility.Collapsed; } }

        private void LoadTickets()
        {
            // Captured before reloading so the same ticket can be reselected by id in the new
            // list.
            var selectedId = SelectedTicket?.Id;
            try
            {
                // Reading BusinessDateList first forces the date load that may set
                // SelectedBusinessDate.
                if (BusinessDateList != null && SelectedBusinessDate != null)
                {
                    // Dates whose year is not after 2000 load no tickets, as if no date were
                    // selected.
                    if (SelectedBusinessDate.DOB.Year > 2000)
                    {
                        // Copied to locals so the query lambda captures plain ints, not window
                        // state.
                        int businessDateId = SelectedBusinessDate.Id;
                        int branchId = Settings.ThisBranch.Id;
                        // All query goes through the engine on its thread; the main thread stays
                        // free while the days (growing without bound) load. The tile counts, totals
                        // and grid all apply together when the result lands.
                        string table = nameof(db.TicketsList);
                        // The query has its own context: LoadPreview and PlainTicket use db on the
                        // main thread meanwhile, and a context is not thread-safe.
                        db.RunQueryAsync(() => { using (var q = new DataContext()) return
                            ((System.Data.Entity.Infrastructure.DbQuery<Ticket>)q.TicketsList).Include(x => x.Entity).Include(x => x.TicketType)
                            .Where(x => x.BranchId == branchId && q.BusinessDatesList.Any(b => b.Id == businessDateId && b.DOB == x.DOB))
                            .Where(x => !(x.IsClosed && !x.Orders.Any()))
                            .OrderByDescending(x => x.TicketNumber).ThenByDescending(x => x.Id).ToList(); },
                            list => { dayTickets = list; ApplyTilesAndFilter(selectedId); },
                            err => { Logger.Error(err, ""); dayTickets = new List<Ticket>(); ApplyTilesAndFilter(selectedId); },
                            table);
                        // The callbacks apply the result, including an empty list on error; until
                        // then the previous tickets stay shown.
                        return;
                    }
                }
                // No usable date: the day is empty.
                dayTickets = new List<Ticket>();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
                dayTickets = new List<Ticket>();
            }
            // Reached only when no query was started, either for lack of a date or because
            // starting it threw.
            ApplyTilesAndFilter(selectedId);
        }

        private void ApplyTilesAndFilter(int? selectedId)
        {
            OnPropertyChanged(nameof(TicketCount));
            OnPropertyChanged(nameof(OpenCount));
            OnPropertyChanged(nameof(TotalSales));
            ApplyFilter(selectedId);
        }

        private void ApplyFilter(int? keepId = null)
        {
            // Without an explicit id the current selection is kept.
            if (keepId == null) keepId = SelectedTicket?.Id;
            IEnumerable<Ticket> filtered = dayTickets;
            // Only "Opened" and "Closed" narrow the list; any other value, such as "All", shows
            // every ticket.
            if (SelectedType == "Opened") filtered = filtered.Where(x => x.IsClosed == false);
            if (SelectedType == "Closed") filtered = filtered.Where(x => x.IsClosed == true);
            var search = SearchText.Trim();
            if (search.Length > 0)
            {
                // TicketNumber matches as a substring ("12" finds 112 and 120), TicketNumberDOB
                // only exactly, and the entity name case-insensitively; a missing entity counts as
                // an empty name.
                filtered = filtered.Where(x => x.TicketNumber.ToString().Contains(search) || x.TicketNumberDOB.ToString() == search || (x.Entity?.Name ?? "").IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            ticketList = new ObservableCollection<Ticket>(filtered);
            // If the kept ticket was filtered out this is null, which hides the preview and clears
            // its lists.
            SelectedTicket = ticketList.FirstOrDefault(x => x.Id == keepId);
        }

        // Read-only expansion of the picked ticket for the preview pane.
        private void LoadPreview()
        {
            // Cleared first, so a null selection leaves an empty preview; after an exception, rows
            // added before it stay.
            PreviewOrders.Clear();
            PreviewPayments.Clear();
            if (SelectedTicket == null) return;
            try
            {
                int ticketId = SelectedTicket.Id;
                // Untracked, so setting DisplayItemName is not recorded as a change in db.
                var orders = db.OrdersList.AsNoTracking().Where(x => x.TicketId == ticketId).OrderBy(x => x.Id).ToList();
                foreach (var order in orders)
                {
                    var name = Settings.IsLocalLanguage && !string.IsNullOrEmpty(order.MenuItemAltName) ? order.MenuItemAltName : order.MenuItemName;
                    var portion = Settings.IsLocalLanguage && !string.IsNullOrEmpty(order.PortionAltName) ? order.PortionAltName : order.PortionName;
                    // Example: "Burger" with portion "Large" shows "Burger Large"; with "Normal"
                    // or no portion it shows "Burger".
                    order.DisplayItemName = (portion == "Normal" || string.IsNullOrEmpty(portion)) ? name : name + " " + portion;
                    PreviewOrders.Add(order);
                }
                var payments = db.PaymentsList.AsNoTracking().Where(x => x.TicketId == ticketId).OrderBy(x => x.Id).ToList();
                foreach (var payment in payments)
                {
                    // A missing mode list or unknown mode id shows the generic label "Payment".
                    var mode = StaticData.paymentModes?.FirstOrDefault(x => x.Id == payment.PaymentModeId);
                    payment.ModeName = mode == null ? "Payment" : (Settings.IsLocalLanguage ? mode.LocalName : mode.Name);
                    PreviewPayments.Add(payment);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Filter_Checked(object sender, RoutedEventArgs e)
        {
            // The Tag holds the type string; before the window is loaded the value is only stored
            // and the first load applies it.
            SelectedType = (string)((RadioButton)sender).Tag;
            if (IsLoaded) ApplyFilter();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The current selection is carried over by id through the reload.
            LoadTickets();
        }

        private void BtnModify_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket == null) return;
            // Modal; the reload afterwards picks up whatever the modify window changed.
            new TicketModifyWindow(SelectedTicket.Id) { Owner = this }.ShowDialog();
            LoadTickets();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket != null)
            {
                // Printing also receives an untracked copy, and the list is reloaded once the
                // print window closes.
                new CrystalReportPrintTicket(PlainTicket(SelectedTicket.Id)) { Owner = this }.ShowDialog();
                LoadTickets();
            }
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTicket == null) return;
            // The order window gets its own untracked copy; reloading afterwards shows its
            // changes.
            new OrderTakingWindowNew(PlainTicket(SelectedTicket.Id)) { Owner = this }.ShowDialog();
            LoadTickets();
        }

        // A tracked instance would make the register pick up the SAME attached object when it
        // re-reads the ticket -- two windows then mutate one instance, the register's own
        // re-fetch merge fights the nested window's still-attached graph, and
        // a settle can resurrect a removed row. Hand every consumer its own fresh instance.
        private Ticket PlainTicket(int id)
        {
            // First throws if the ticket no longer exists, for example when it was removed
            // elsewhere.
            return ((DbQuery<Ticket>)db.TicketsList).AsNoTracking().First(x => x.Id == id);
        }

        private void TicketsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element, so only double clicks on a list
            // item open a ticket, not clicks on empty space or the scrollbar.
            DependencyObject item = e.OriginalSource as DependencyObject;
            while (item != null && !(item is ListBoxItem)) item = System.Windows.Media.VisualTreeHelper.GetParent(item);
            if (item != null) BtnOpen_Click(sender, e);
        }
    }
}
