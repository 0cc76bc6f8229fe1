/*
 * Moves one ticket and everything recorded under it to another business date. The constructor
 * stores the ticket and the target BusinessDate and shows the ticket number and current DOB.
 * BusinessDateList is built on first read and holds only the target date, which also becomes
 * SelectedBusinessDate. On save, after the user confirms, the ticket's order ids are read first.
 * Then one database transaction rewrites DOB on the ticket, renumbers the ticket, and updates its
 * orders, order modifiers, payments and cashbook rows. It either commits and ends the dialog with
 * a true result, or rolls everything back.
 */
using EvvaTra.Domain;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvvaTra.Domain.Models.Ticket;
using CalmeVia.Common;
using System.ComponentModel;

namespace CalmeVia.TicketModule
{
    /// <summary>
    /// Interaction logic for ChangeTicketDOBWindow.xaml
    /// </summary>
    public partial class ChangeTicketDOBWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// One context serves both the order-id read before the transaction and every raw SQL
        /// statement inside it.
        /// </summary>
        DataContext db = new DataContext();


        Ticket _ticket;
        /// <summary>
        /// The target date: its Id fills the {0} placeholder of every update, and its DOB is shown
        /// in the confirmation text.
        /// </summary>
        BusinessDate _ChangableDOB;



        /// <summary>
        /// GetDOBs sets this to the only list entry, so a bound selector opens with the target date
        /// already chosen.
        /// </summary>
        public BusinessDate SelectedBusinessDate { get; set; }

        private ObservableCollection<BusinessDate> _BusinessDateList;

        public ChangeTicketDOBWindow(Ticket ticket, BusinessDate ChangableDOB)
        {
            InitializeComponent();
             
            _ticket = ticket;
            _ChangableDOB = ChangableDOB;
            // Here DataContext is the inherited window property, not the field type, so XAML
            // bindings resolve against this window's properties.
            DataContext = this;
            TxtTicketNumber.Content = string.Format("Ticket Number: {0}", _ticket.TicketNumber);
            TxtCurrentDOB.Content = "Current DOB: " + _ticket.DOB.ToString("dd-MMM-yyyy");
        }

        public ObservableCollection<BusinessDate> BusinessDateList
        {
            // Built lazily on the first read, so GetDOBs runs once unless the setter later stores
            // null.
            get { return _BusinessDateList ?? (_BusinessDateList = GetDOBs()); }
            set
            {
                _BusinessDateList = value;
                OnPropertyChanged("BusinessDateList");
            }
        }

        /// <summary>
        /// The list holds just the target date, so the dialog offers no other choice; if an
        /// exception is caught it is logged and an empty list is returned, so the binding still
        /// gets a collection.
        /// </summary>
        private ObservableCollection<BusinessDate> GetDOBs()
        {
            try
            {
                SelectedBusinessDate = _ChangableDOB;

                return new ObservableCollection<BusinessDate>(new List<BusinessDate>() { _ChangableDOB });

            }
            catch (Exception ex)
            {
                Logger.Error(ex, "");
                return new ObservableCollection<BusinessDate>();
            }

        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no one has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BtnSaveClick(object sender, RoutedEventArgs e)
        {
            // Only a No answer stops here, before anything is written; any other answer goes on to
            // the updates.
            if (MyMessageBox.MyQuestion("Changing Ticket Business Date." +
                                    string.Format("\nTicket Number: {0}.", _ticket.TicketNumber) +
                                    "\nCurrent DOB: " + _ticket.DOB.ToString("dd-MMM-yyyy") + "." +
                                    "\nNew DOB: " + _ChangableDOB.DOB.ToString("dd-MMM-yyyy") + "." +
                                    "") ==
                System.Windows.Forms.DialogResult.No)
            {
                return;
            }

            // Read before the transaction starts; an empty array means the ticket has no orders,
            // and both modifier updates are then skipped.
            var OrderIds = db.OrdersList.AsNoTracking().Where(x => x.TicketId == _ticket.Id).Select(x => x.Id).ToArray();

            // Each statement reads the date on the server through this subquery, with {0} bound to
            // _ChangableDOB.Id as a command parameter.
            string newDOB = "(SELECT DOB FROM TblBusinessDates WHERE Id={0})";
            string qry = "";

            // Every statement runs in this transaction, so if any one throws, none of the tables
            // keep a partial change.
            using (var transaction = db.Database.BeginTransaction())
            {
                try
                {

                    //Ticket
                    qry = "UPDATE TblTickets SET DOB=" + newDOB + " WHERE Id={1}";
                    // Parameter {0} is the target date id and {1} is the ticket id, in the same
                    // order for each call below.
                    db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id, _ticket.Id);

                    // This must run after the DOB update above: the ticket already counts in the
                    // new date's MAX, so it gets one more than the highest number of its branch on
                    // that date, its own old number included. Example: if the highest number on the
                    // new date is 41 and the ticket's own is 7, it becomes 42.
                    qry = "UPDATE TblTickets SET TicketNumberDOB=(SELECT MAX(TicketNumberDOB)+1 FROM TblTickets WHERE DOB=" + newDOB + " AND BranchId=(SELECT BranchId FROM TblTickets WHERE Id={1})) WHERE Id={1}";
                    db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id, _ticket.Id);

                    //Orders
                    qry = "UPDATE TblOrders SET DOB=" + newDOB + " WHERE TicketId={1}";
                    db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id, _ticket.Id);


                    //Modifiers
                    if (OrderIds.Length > 0)
                    {
                        // The order ids are written into the text as a list, for example 5, 9 and
                        // 12 give "IN(5,9,12)"; the Length check keeps "IN()" from ever being
                        // sent.
                        qry = "UPDATE TblOrderModifiers SET DOB=" + newDOB + " WHERE OrderId IN(" + string.Join(",", OrderIds) + ")";
                        db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id);


                        qry = "SELECT Id FROM TblOrderModifiers WHERE OrderId IN(" + string.Join(",", OrderIds) + ") ";
                        var OrderModifiersIds = db.Database.SqlQuery<int>(qry).ToArray();

                        if (OrderModifiersIds.Length > 0)
                        {
                            // This catches modifiers that point to one of the ticket's modifiers
                            // through ParentOrderModifierId; it reaches only one level below those
                            // linked by OrderId.
                            qry = "UPDATE TblOrderModifiers SET DOB=" + newDOB + " WHERE ParentOrderModifierId IN(" + string.Join(",", OrderModifiersIds) + ")";
                            db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id);
                        }
                    }


                    //Payments
                    qry = "UPDATE TblPayments SET DOB=" + newDOB + " WHERE TicketId={1}";
                    db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id, _ticket.Id);


                    //Cashbook
                    qry = "UPDATE TblCashBook SET DOB=" + newDOB + " WHERE TicketId={1}";
                    db.Database.ExecuteSqlCommand(qry, _ChangableDOB.Id, _ticket.Id);





                    // Commit is reached only after every update above has run without throwing;
                    // only database rows change, and the _ticket object in memory keeps its old
                    // DOB.
                    transaction.Commit();

                    MyMessageBox.MyInformation("Ticket DOB Changed Successfully.");
                    // Tells the code that opened the dialog that the move succeeded.
                    DialogResult = true;

                }
                catch (Exception ex)
                {
                    // After a rollback the window stays open and DialogResult is left unset.
                    transaction.Rollback();
                    MyMessageBox.MyErrorMessage("Transaction failed: " + ex.Message);
                }

            }


        }
    }


}
