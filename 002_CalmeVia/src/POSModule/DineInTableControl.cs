/*
 * Draws one dine-in table as a bindable tile, with its own instance as DataContext so the XAML
 * reads the properties declared here. The constructor fills the fixed labels and then calls
 * Refresh, which works out state, colours, amount, detail line, icon visibility and tooltip from
 * the table entity and its attached tickets. Refresh raises PropertyChanged for each changed
 * property. Assigning TableEntity after initialization queues another Refresh, while assigning
 * AttachedTickets alone does not. Size changes recompute the corner shape and content inset.
 */
using FlexButton;
using EvvaTra;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalmeVia.Common;

namespace CalmeVia.POSModule
{
    /// <summary>Dine-in table tile. Shows the table with its current state, the running total and
    /// a short status line.</summary>
    public partial class DineInTableControl : UserControl, INotifyPropertyChanged
    {
        private Entity _TableEntity;

        public DineInTableControl(Entity TblEntity)
        {
            InitializeComponent();
            this.DataContext = this;
            TableEntity = TblEntity;
            // ToString never returns null, so Name is shown only when Number has no value; a table
            // numbered 7 shows "7".
            TableNumber = (TblEntity.Number.HasValue ? TblEntity.Number.Value.ToString() : null) ?? TblEntity.Name;
            // Eight seats gives "8 seats"; zero or fewer falls back to the table name.
            SeatsText = TblEntity.NumberOfSeats > 0 ? TblEntity.NumberOfSeats + " seats" : TblEntity.Name;
            ToolTip = TblEntity.Name;
            // Called directly so the tile is filled at once; AttachedTickets is still null here,
            // so this first pass treats the table as having no tickets.
            Refresh();
        }

        /// <summary>The tickets currently attached to the table.</summary>
        public List<Ticket> AttachedTickets { get; set; }

        public Entity TableEntity
        {
            get { return _TableEntity; }
            set
            {
                _TableEntity = value;
                OnPropertyChanged("TableEntity");
                // BeginInvoke queues Refresh on the control's dispatcher instead of running it
                // inside the setter.
                if (IsInitialized) { Dispatcher.BeginInvoke(new Action(Refresh)); }
            }
        }

        /// <summary>
        /// These labels are set only in the constructor and never announced through
        /// PropertyChanged.
        /// </summary>
        public string TableNumber { get; private set; }
        public string SeatsText { get; private set; }
        public string StatusText { get; private set; }
        public System.Windows.Media.Brush StatusBrush { get; private set; }
        public System.Windows.Media.Brush TileBrush { get; private set; }
        public string AmountText { get; private set; }
        public string DetailText { get; private set; }
        public Visibility FreeVisibility { get; private set; }
        public Visibility BusyVisibility { get; private set; }
        public Visibility LockVisibility { get; private set; }
        public CornerRadius Corners { get; private set; }
        public Thickness ContentMargin { get; private set; }

        /// <summary>The tile's state, kept in step with StatusText. Recomputed in Refresh.</summary>
        public TableTileState State { get; private set; }

        /// <summary>Rebuilds the derived display state from TableEntity and AttachedTickets.</summary>
        private void Refresh()
        {
            var Tbl = _TableEntity;
            if (Tbl == null) { return; }

            // A null list becomes empty so the Count, All and Sum calls below need no null checks.
            var Tickets = AttachedTickets ?? new List<Ticket>();
            // && binds tighter than ||, so a Locked table counts as busy even with no tickets, while
            // any other non-Available table needs at least one ticket.
            bool TableBusy = Tbl.EntityState != enEntityState.Available && Tickets.Count > 0 || Tbl.EntityState == enEntityState.Locked;
            if (!TableBusy)
            {
                State = TableTileState.Available;
                StatusText = "Available";
                StatusBrush = Theme.SuccessText;
                TileBrush = Theme.Panel;
            }
            else if (Tickets.Count > 0 && Tickets.All(x => x.IsPrinted))
            {
                State = TableTileState.BillPrinted;
                StatusText = "Bill printed";
                StatusBrush = Theme.WarningText;
                TileBrush = Theme.WarningSurface;
            }
            else
            {
                // Reached by a busy table with any unprinted ticket, and by a Locked table with no
                // tickets, since the branch above needs at least one ticket.
                State = TableTileState.Occupied;
                StatusText = "Occupied";
                StatusBrush = Theme.DangerText;
                TileBrush = Theme.DangerSurface;
            }
            FreeVisibility = TableBusy ? Visibility.Collapsed : Visibility.Visible;
            BusyVisibility = TableBusy ? Visibility.Visible : Visibility.Collapsed;
            // Follows EntitySubState rather than TableBusy, so the lock icon can show on an
            // Available tile too.
            LockVisibility = Tbl.EntitySubState == enEntitySubState.Locked ? Visibility.Visible : Visibility.Collapsed;

            // A Locked table with no tickets is busy but has nothing to total, so it takes the blank
            // branch below.
            if (TableBusy && Tickets.Count > 0)
            {
                decimal Total = Tickets.Sum(t => t.TotalWithTax);
                // A ticket whose Payments is null counts as 0 paid.
                decimal Paid = Tickets.Sum(t => t.Payments?.Sum(p => p.Amount) ?? 0);
                // Total 120.50 with 50.00 paid shows "70.50 due"; with nothing paid it shows
                // "120.50".
                AmountText = Paid > 0 ? (Total - Paid).ToString("N2") + " due" : Total.ToString("N2");
                string Count = Tickets.Count == 1 ? "1 ticket" : Tickets.Count + " tickets";
                // Seating age runs from the earliest ticket's TransactionDate.
                TimeSpan Age = DateTime.Now - Tickets.Min(t => t.TransactionDate);
                DetailText = Count + " · " + Duration(Age);
                ToolTip = string.Format("{0}: {1}, {2:N2} (paid {3:N2}), seated {4}, ", Tbl.Name, Count, Total, Paid, Duration(Age))
                          + "last order " + Duration(DateTime.Now - Tickets.Max(t => t.LastOrderDate)) + " ago";
            }
            else
            {
                AmountText = DetailText = "";
                ToolTip = Tbl.Name;
            }
            // Raised only after every value is set; TableNumber, SeatsText, Corners and
            // ContentMargin are not in this list.
            foreach (string Prop in new[] { "StatusText", "StatusBrush", "TileBrush", "AmountText", "DetailText",
                "FreeVisibility", "BusyVisibility", "LockVisibility", "State" })
            { OnPropertyChanged(Prop); }
        }

        /// <summary>"45 min" / "2 h 05".</summary>
        public static string Duration(TimeSpan span)
        {
            // A time in the future would give a negative span, so it is shown as "0 min".
            if (span < TimeSpan.Zero) { span = TimeSpan.Zero; }
            // 125 minutes gives TotalHours 2.08, so "2 h 05"; 59.9 minutes gives "59 min" because
            // Minutes drops seconds; days are folded into the hour count.
            return span.TotalHours >= 1 ? (int)span.TotalHours + " h " + span.Minutes.ToString("00") : span.Minutes + " min";
        }

        private void Tile_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // With no entity yet the tile is treated as square.
            bool round = _TableEntity?.TableStyle == enDineInTableStyle.Round;
            Corners = FloorStyle.TableCorners(round, ActualWidth, ActualHeight);
            // A round 120 by 100 tile gets an inset of 15 on every side; any other style gets 6.
            double Inset = round ? Math.Min(ActualWidth, ActualHeight) * 0.15 : 6;
            ContentMargin = new Thickness(Inset);
            OnPropertyChanged("Corners");
            OnPropertyChanged("ContentMargin");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName)); }
        }
    }
}
