/*
 * Shows one ticket's orders and payments, and lets an authorized user either clear its payments or
 * move it to a neighbouring business date. The constructor loads the ticket by id from its own
 * DataContext, fills the header text blocks and then binds the window to itself. OrdersList and
 * PaymentList rebuild from SelectedTicket on every read and fill in their display fields. Both
 * modifying actions require the "ReOpenTicket" permission and set DialogResult to true on success,
 * which closes the dialog. The actual date change happens in ChangeTicketDOBWindow, after this
 * window has checked which move is allowed.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Ticket;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EvvaTra.Domain.Actions;
using System.Windows.Controls;

namespace CalmeVia.TicketModule
{
    public partial class TicketModifyWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Replaced on every get, so a value assigned through the setter is overwritten on the next
        /// read.
        /// </summary>
        private ObservableCollection<Order> _OrdersList;
        private ObservableCollection<Payment> _PaymentList;
        /// <summary>
        /// Null when no ticket has the given id; the lists are then empty and the header texts are
        /// not filled.
        /// </summary>
        public Ticket SelectedTicket { get; set; }
        ////--------------------------------###-------------------------////
        /// Local variables
        DataContext db = new DataContext();
        public TicketModifyWindow(int TicketId)
        {
            InitializeComponent();
            // Runs before DataContext is set, so SelectedTicket is already loaded when the
            // bindings first read the lists.
            LoadTicketData(TicketId);
            this.DataContext = this;
            Initialize();
        }
        private void Initialize()
        {
        }
        #region----------------------### Getting Data ###--------------------------

        public ObservableCollection<Order> OrdersList
        {
            get
            {
                // Each read builds a new collection from SelectedTicket.Orders, so changes to
                // Orders show only on the next read.
                if (SelectedTicket == null)
                {
                    _OrdersList = new ObservableCollection<Order>();
                }
                else
                {
                    _OrdersList = new ObservableCollection<Order>(SelectedTicket.Orders);
                }

                if (_OrdersList == null)
                {
                    _OrdersList = new ObservableCollection<Order>();
                }
                foreach (Order r in _OrdersList)
                {
                    // Copies the item and portion names into the display fields of each order on
                    // every read.
                    r.DisplayItemName = r.MenuItemName;
                    r.DisplayPortionName = r.PortionName;
                }
                return _OrdersList;
            }
            set
            {
                _OrdersList = value;
                OnPropertyChanged("OrdersList");
            }
        }
        public ObservableCollection<Payment> PaymentList
        {
            get
            {
                if (SelectedTicket == null)
                {
                    _PaymentList = new ObservableCollection<Payment>();
                }
                else
                {
                    _PaymentList = new ObservableCollection<Payment>(SelectedTicket.Payments);
                }

                if (_PaymentList == null)
                {
                    _PaymentList = new ObservableCollection<Payment>();
                }

                foreach (Payment p in _PaymentList)
                {
                    // If the PaymentMode navigation is not loaded, the name is looked up by
                    // PaymentModeId in db.PaymentModesList; otherwise it comes from the loaded
                    // mode.
                    if (p.PaymentMode == null)
                        p.ModeName = db.PaymentModesList.FirstOrDefault(x => x.Id == p.PaymentModeId).Name;
                    else
                        p.ModeName = p.PaymentMode.Name;
                }
                return _PaymentList;
            }
            set
            {
                _PaymentList = value;
                OnPropertyChanged("PaymentList");
            }
        }
        #endregion
        ////--------------------------------###--------------------------------////
        private void LoadTicketData(int TicketId)
        {
            // FirstOrDefault gives null for an unknown id, which leaves the header texts as they
            // are.
            SelectedTicket = db.TicketsList.FirstOrDefault(x => x.Id == TicketId);
            if (SelectedTicket != null)
            {
                TxtTicketDOB.Text = "DOB: " + SelectedTicket.DOB.ToLongDateString() + " ";
                // The texts start with a comma so they read on from the previous block, e.g.
                // "Invoice Number: 42" follows the DOB text.
                TxtTicketNumber.Text = string.Format(",Invoice Number: {0}", SelectedTicket.TicketNumber);
                TxtTicketNumberDOB.Text = string.Format(",Ticket Number: {0}", SelectedTicket.TicketNumberDOB);
            }
        }
        #region ----------------------------- #### Property changed #### ------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region ------------------------ ### Other Events ### ------------------------------
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closes without setting DialogResult, so the caller's ShowDialog returns false.
            this.Close();
        }
        #endregion

        private void BtnClearPayment_Click(object sender, RoutedEventArgs e)
        {
            if (StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "ReOpenTicket", true))
            {
                if (SelectedTicket != null)
                {
                    // Answering No cancels without any change.
                    if (MyMessageBox.MyQuestion("Clear payments?") == System.Windows.Forms.DialogResult.No)
                        return;
                    // Selects every payment row with this ticket's id; the ticket row itself is
                    // not changed here.
                    var PaymentsList = db.PaymentsList.Where(x => x.TicketId == SelectedTicket.Id);
                    if (PaymentsList != null)
                    {
                        // The rows are removed and saved in one SaveChanges call.
                        db.PaymentsList.RemoveRange(PaymentsList);
                        db.SaveChanges();
                        MyMessageBox.MyInformation("Payment cleared...");
                        // Setting DialogResult closes this dialog and makes ShowDialog return true
                        // to the caller.
                        DialogResult = true;
                    }
                }
            }
            else
            {
                MyMessageBox.MyStopMessage("Not authorized to modify ticket!!!");
            }
        }

        private void BtnChangeDOB_Click(object sender, RoutedEventArgs e)
        {
            if (!StaticLibrary.IsAuthorized(Settings.ThisUser.UserRoleId, "ReOpenTicket", true))
            {
                MyMessageBox.MyStopMessage("Not authorized to modify ticket!!!");
                return;
            }

            if (SelectedTicket == null)
                return;

            // Holds the target day, which is one day before or after the ticket's DOB.
            DateTime? changableDate = null;
            bool IsFirstDateTicket = false, IsLastDateTicket = false;

            // Tickets of the same branch whose DOB falls between these bounds count as the same
            // business day.
            var dobFrom = DobWindow.From(SelectedTicket.DOB);
            var dobTo = DobWindow.To(SelectedTicket.DOB);

            // Read-only queries; this one finds the lowest Id among that day's tickets.
            var FirstTicket = db.TicketsList
                .AsNoTracking()
                .Where(t => t.BranchId == SelectedTicket.BranchId && t.DOB >= dobFrom && t.DOB <= dobTo)
                .OrderBy(t => t.Id)
                .FirstOrDefault();
            // With tickets 10, 11 and 12 on one day, 10 may move back a day, 12 may move forward
            // and 11 is refused. A lone ticket is both first and last, and because the forward
            // check runs second, its target becomes the next day.
            if (FirstTicket.Id == SelectedTicket.Id)
            {
                //OK Move backward
                IsFirstDateTicket = true;
                changableDate = SelectedTicket.DOB.AddDays(-1);
            }

            // Finds the highest Id among that day's tickets.
            var LastTicket = db.TicketsList
                .AsNoTracking()
                .Where(t => t.BranchId == SelectedTicket.BranchId && t.DOB >= dobFrom && t.DOB <= dobTo)
                .OrderByDescending(t => t.Id)
                .FirstOrDefault();
            if (LastTicket.Id == SelectedTicket.Id)
            {
                // OK Move Forward
                IsLastDateTicket = true;
                changableDate = SelectedTicket.DOB.AddDays(1);
            }
            if (!IsFirstDateTicket && !IsLastDateTicket)
            {
                MyMessageBox.MyStopMessage("Cannot change DOB of this ticket!\nDOB Changing condition is,\nFirst ticket can change to previous date.\nLast ticket can change to next date.");
                return;
            }

            if (!changableDate.HasValue)
            {
                MyMessageBox.MyStopMessage("Not possible to change DOB!");
                return;
            }

            var changableFrom = DobWindow.From(changableDate.Value);
            var changableTo = DobWindow.To(changableDate.Value);
            // The target day must already exist as a business date for this branch within its
            // window; whether that date is closed is not checked.
            var t_BusinessDate = db.BusinessDatesList
                .AsNoTracking()
                .FirstOrDefault(b => b.BranchId == SelectedTicket.BranchId && b.DOB >= changableFrom && b.DOB <= changableTo);
            if (t_BusinessDate == null)
            {
                MyMessageBox.MyStopMessage($"Ticket number {SelectedTicket.TicketNumber} can move to DOB: {changableDate.Value.ToString("dd-MMM-yyyy")}\nBut the {changableDate.Value.ToString("dd-MMM-yyyy")} is not available!");
                return;
            }
            // Receives the ticket and the target business date; it is owned by the shell window.
            ChangeTicketDOBWindow w = new ChangeTicketDOBWindow(SelectedTicket, t_BusinessDate);
            w.Owner = Global.Windows.shellWindow;
            // After a move this window closes, so the list reloads and no old DOB stays shown.
            if (w.ShowDialog() == true)
                DialogResult = true;
        }
    }
}
