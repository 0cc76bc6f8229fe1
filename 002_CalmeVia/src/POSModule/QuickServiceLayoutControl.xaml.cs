/*
 * Shows a tabbed set of order screens for one quick-service entity: one tab per open ticket at
 * this terminal, plus a single "New" tab for starting an order. The constructor resolves the
 * entity and an order source. If no order source is found it stops the application; otherwise it
 * loads the open tickets and adds the "New" tab. For non-cashier sources, a 10-second timer polls
 * for externally sourced tickets and inserts tabs for any not yet shown. Each tab hosts an
 * OrderTakingControl whose close callback rebuilds or trims the tabs and then notifies the owner
 * through the supplied action.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.Domain;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;


namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for QuickServiceLayoutControl.xaml
    /// </summary>
    public partial class QuickServiceLayoutControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The one data context queried by the constructor, the ticket loaders and the timer poll.
        /// </summary>
        DataContext db = new DataContext();
        EntityLayout _entityLayout;
        Entity _QsEntity;
        /// <summary>
        /// Chosen once in the constructor; afterwards only its Type matters, deciding whether the
        /// polling timer exists.
        /// </summary>
        OrderSource DefaultorderSource;

        /// <summary>
        /// Called at the end of OnCloseOrderControl, but only when none of its early returns is
        /// taken.
        /// </summary>
        public Action _LayoutWindowOnCloseReportingEndPoint;

        private string _Title;
        public string Title
        {
            private get { return _Title; }
            set
            {
                _Title = value;
                // The constructor makes this control its own binding source, so XAML bound to
                // Title refreshes here.
                OnPropertyChanged("Title");
            }
        } 

        public QuickServiceLayoutControl(EntityLayout entityLayout,Action LayoutWindowOnCloseReportingEndPoint) 
        {
            InitializeComponent();
            // This sets the control's binding context, not the db field.
            DataContext = this;
            _entityLayout = entityLayout;
            _LayoutWindowOnCloseReportingEndPoint = LayoutWindowOnCloseReportingEndPoint;

            Title = _entityLayout.Name;
            if (_entityLayout.QsEntityId.HasValue)
                _QsEntity = db.EntityList.FirstOrDefault(x => x.Id == _entityLayout.QsEntityId);
            // The entity's own order source wins; without an entity or one set on it, the first
            // Cashier-type source is the fallback.
            if (_QsEntity != null && _QsEntity.OrderSourceId.HasValue)
                DefaultorderSource = db.OrderSourcesList.FirstOrDefault(x => x.Id == _QsEntity.OrderSourceId);
            else
               DefaultorderSource = db.OrderSourcesList.FirstOrDefault(x => x.Type == enOrderSourceType.Cashier);
            // Shutdown is followed by return, so no tabs or timer are set up. With no entity, the
            // message ends without a name.
            if (DefaultorderSource == null)
            {
                MyMessageBox.MyStopMessage("Invalid Order Source!\nConfigure order source for the entity "+_QsEntity?.Name);
                Application.Current.Shutdown();
                return;
            }

            // Cashier terminals never poll; only other source types watch for incoming tickets.
            if (DefaultorderSource.Type != enOrderSourceType.Cashier)
            {
                System.Windows.Threading.DispatcherTimer ApiOrderCheckTimer = new System.Windows.Threading.DispatcherTimer();
                ApiOrderCheckTimer.Tick += new EventHandler(ApiOrderCheckTimer_Tick);
                ApiOrderCheckTimer.Interval = new TimeSpan(0, 0, 10);
                ApiOrderCheckTimer.Start();
                // Polling pauses while the control is unloaded and resumes when it is loaded
                // again.
                Unloaded += (s, e) => ApiOrderCheckTimer.Stop();
                Loaded += (s, e) => ApiOrderCheckTimer.Start();
            }
            
            LoadUnSettledTickets();
            AddNewTicketTab();
        }

        void ApiOrderCheckTimer_Tick(object sender, EventArgs e)
        {
            // A new thread per tick, but its whole body runs through Dispatcher.Invoke, so the
            // query and tab changes happen on the UI thread.
            System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(LoadNewApiOrders));
            thread.Start();
        }

        void LoadNewApiOrders()
        {
            Action action = () =>
            {
                if (_QsEntity == null) return;
                // A non-null IdFromSource marks a ticket that came from an external source; only
                // those tickets are candidates here.
                var apiTickets = db.TicketsList.Where(x => x.IsClosed == false && x.OrderSourceId == _QsEntity.OrderSourceId && x.EntityId == _QsEntity.Id && x.TerminalId == Settings.ThisTerminal.Id && x.IdFromSource != null).ToList();
                foreach (var ticket in apiTickets)
                {
                    bool found = false;
                    // Tabs are matched by the ticket Id stored in Tag; the "New" tab has no Tag
                    // and never matches.
                    foreach (TabItem item in TabControlQuickServiceTickets.Items)
                    {
                        int TicketId;
                        if (item.Tag != null && int.TryParse(item.Tag.ToString(), out TicketId) && ticket.Id == TicketId)
                        {
                            found = true;
                        }
                    }
                    if (!found)
                    {
                        TabItem tabItem = new TabItem()
                        {
                            Header = string.Format("{0}{1}", ticket.TicketNumberDOB, string.Format("[{0}]", ticket.IdFromSource)),
                            Tag = ticket.Id
                        };
                        OrderTakingControl OrderTakingContent = new OrderTakingControl(OnCloseOrderControl, _QsEntity, 0, ticket)
                        {
                            QuickServiceOrderTab = tabItem,
                        };
                        tabItem.Content = OrderTakingContent;

                        // Inserting before the last item keeps the trailing tab, normally "New",
                        // at the end, e.g. [T1, New] becomes [T1, API, New].
                        TabControlQuickServiceTickets.Items.Insert(TabControlQuickServiceTickets.Items.Count - 1, tabItem);
                        HideTabHeaderIfSingle();
                    }
                }
            };
            Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Adds a tab for every open ticket of the entity at this terminal. Callers clear the tabs
        /// first or start with none, so no duplicate check is done.
        /// </summary>
        void LoadUnSettledTickets()
        {
            if (_QsEntity == null) return;

            // Unlike the poll, this query has no order-source filter, so tickets from any source
            // are included.
            var openTickets = db.TicketsList.Where(x => x.IsClosed == false && x.EntityId == _QsEntity.Id && x.TerminalId == Settings.ThisTerminal.Id).ToList();
            foreach (var ticket in openTickets)
            {
                TabItem tabItem = new TabItem()
                {
                    Header = string.Format("{0}{1}", ticket.TicketNumberDOB, !ticket.IdFromSource.HasValue ? "" : string.Format("[{0}]", ticket.IdFromSource)),
                    Tag = ticket.Id
                };
                OrderTakingControl OrderTakingContent = new OrderTakingControl(OnCloseOrderControl, _QsEntity, 0, ticket)
                {
                    QuickServiceOrderTab = tabItem,
                };
                tabItem.Content = OrderTakingContent;

                TabControlQuickServiceTickets.Items.Add(tabItem);
            }
        }

        public void AddNewTicketTab()
        {
            if (_QsEntity == null)
            {
                ExMessageBox.Show("Invalid Entity for Quick Service");
                return;
            }

            // An existing "New" tab is reused by its header text, so this method never adds a
            // second one.
            foreach (TabItem itm in TabControlQuickServiceTickets.Items)
            {
                if (itm != null && itm.Header.ToString() == "New")
                {
                    TabControlQuickServiceTickets.SelectedItem = itm;
                    HideTabHeaderIfSingle();
                    return;
                }
            }
            TabItem tabItem = new TabItem()
            {
                Header = "New"
            };
            OrderTakingControl OrderTakingContent = new OrderTakingControl(OnCloseOrderControl, _QsEntity, 0, null)
            {
                QuickServiceOrderTab = tabItem
            };
            tabItem.Content = OrderTakingContent;

            TabControlQuickServiceTickets.Items.Add(tabItem);
            TabControlQuickServiceTickets.SelectedItem = tabItem;
            HideTabHeaderIfSingle();
        }

        /// <summary>
        /// With a single tab, e.g. only "New", headers are collapsed; a fresh container style is
        /// assigned on every call.
        /// </summary>
        private void HideTabHeaderIfSingle()
        {
            if (TabControlQuickServiceTickets.Items.Count == 1)
            {
                Style s = new Style();
                s.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Collapsed));
                TabControlQuickServiceTickets.ItemContainerStyle = s;
            } 
            else
            {
                Style s = new Style();
                s.Setters.Add(new Setter(TabItem.VisibilityProperty, Visibility.Visible));
                TabControlQuickServiceTickets.ItemContainerStyle = s;
            }
        }

        /// <summary>
        /// Close callback shared by every OrderTakingControl. ParentControl is expected to be the
        /// hosting TabItem.
        /// </summary>
        private void OnCloseOrderControl(bool DialogResult, Ticket ticket, object ParentControl)
        {
            TabItem tab = ParentControl as TabItem;
            // Cancelled, missing or empty tickets leave the tabs unchanged and skip the owner
            // notification.
            if (!DialogResult) return;
            if (ticket == null) return;
            if (ticket.Orders.Count == 0) return;

            // Unpaid, e.g. total 50 with payments of 30: all tabs are rebuilt from the database,
            // so the saved ticket reappears under its number. Fully paid: only its tab is removed.
            if (ticket.TotalWithTax > ticket.Payments.Sum(x => x.Amount))
            {
                TabControlQuickServiceTickets.Items.Clear();
                LoadUnSettledTickets();
                AddNewTicketTab();
            }
            else
            {
                TabControlQuickServiceTickets.Items.Remove(tab);
                AddNewTicketTab();
            }
            _LayoutWindowOnCloseReportingEndPoint();
        }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property when there are subscribers.
        /// </summary>
        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
