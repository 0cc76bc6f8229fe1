/*
 * Lists active drivers for the user to pick and passes the pick to a caller-supplied callback. The
 * constructor queries employees of the driver type once and binds the window to itself.
 * SelectedDriver and DriverList raise PropertyChanged so the list and selection bindings update.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Data.Entity;
using System.Windows.Media.Converters;
using System.ComponentModel;
using EvvaTra.Domain;

using CalmeVia.Common;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for SelectDriverWindow.xaml
    /// </summary>
    public partial class SelectDriverWindow : Window, INotifyPropertyChanged
    {
        private Action<EvvaTra.Domain.Models.Employees.Employee> OnSelectDriver;

        private EvvaTra.Domain.Models.Employees.Employee selectedDriver;
        public EvvaTra.Domain.Models.Employees.Employee SelectedDriver
        {
            get { return selectedDriver; }
            set
            {
                selectedDriver = value;
                OnPropertyChanged("SelectedDriver");
            }
        }

        private ObservableCollection<EvvaTra.Domain.Models.Employees.Employee> _DriverList;
        public ObservableCollection<EvvaTra.Domain.Models.Employees.Employee> DriverList
        {
            get
            {
                // Created on first read, so a binding that reads DriverList before the constructor
                // fills it gets an empty list instead of null.
                if (_DriverList == null)
                {
                    _DriverList = new ObservableCollection<EvvaTra.Domain.Models.Employees.Employee>();
                }
                return _DriverList;
            }
            set
            {
                _DriverList = value;
                OnPropertyChanged("DriverList");
            }
        }

        EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();

        public SelectDriverWindow(EvvaTra.Domain.Models.Ticket.Ticket TargetTicket, Action<EvvaTra.Domain.Models.Employees.Employee> _OnSelectDriver)
        {
            InitializeComponent();
            OnSelectDriver = _OnSelectDriver;

            this.DataContext = this;
            // AsNoTracking loads the drivers without change tracking by this context, so edits to
            // them here are not saved through db.
            DriverList = new ObservableCollection<EvvaTra.Domain.Models.Employees.Employee>(
                db.EmployeesList.Where(x => x.EmployeeType == EvvaTra.MyEnums.enEmployeeType.Driver && x.IsActive).AsNoTracking().ToList());
        }

        private void MainTitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BtnSelect_Click(object sender, RoutedEventArgs e)
        {
            // Without a callback the click does nothing and the window stays open. The callback
            // receives SelectedDriver as it is, which is null if no row was picked, and only then
            // is the dialog closed with a true result.
            if (OnSelectDriver != null)
            {
                OnSelectDriver(SelectedDriver);
                this.DialogResult = true;
            }
        }
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing with false skips the callback entirely.
            this.DialogResult = false;
        }

    }
}
