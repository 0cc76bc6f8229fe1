/*
 * Edits how one screen menu button looks and which portions of its menu item it offers, with a
 * per-portion visibility flag and price. The constructor starts Initialize, which loads the button
 * from the window's own DataContext, builds the image choices and makes sure a portion row exists
 * for each portion of the menu item, adding any that are missing. The grid edits rows loaded
 * without tracking. On save those values are copied onto tracked rows matched by Id and written
 * through the same context, which also stores changes to the tracked button. All bindings point at
 * the window itself, and the properties raise PropertyChanged.
 */
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Menu;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeVia.ProductModule
{
    /// <summary>
    /// Interaction logic for ScreenMenuItemSetupWindow.xaml
    /// </summary>
    public partial class ScreenMenuItemSetupWindow : Window, INotifyPropertyChanged
    {
        private int _MenuItemId;
        private int _ScreenMenuItemId;
        private ScreenMenuItem _screenMenuItemModel;
        private List<string> _images = new List<string>();
        /// <summary>
        /// Rows shown in the portion grid; they are loaded with AsNoTracking, so editing them alone
        /// never reaches the database.
        /// </summary>
        private ObservableCollection<ScreenMenuItemPortion> _screenMenuItemPortions;

        /// <summary>
        /// One context for the window's whole life, shared by loading and saving, so the button
        /// loaded in Initialize is still tracked when BtnSave_Click calls SaveChanges.
        /// </summary>
        DataContext db = new DataContext();

        /// <summary>
        /// constructure 
        /// </summary>
        public ScreenMenuItemSetupWindow(int MenuItemId, int ScreenMenuItemId)
        {
            InitializeComponent();
            // Binding to the window itself is what lets the XAML reach screenMenuItemModel, Images
            // and screenMenuItemPortions.
            this.DataContext = this;
            _MenuItemId = MenuItemId;
            _ScreenMenuItemId = ScreenMenuItemId;
            // Initialize is async void and is not awaited, so the window can appear before the
            // portion rows arrive; the grid fills when screenMenuItemPortions is set.
            Initialize();
        }

        private async void Initialize()
        {
            // If no ScreenMenuItem has this id, the model is null and the next steps throw.
            screenMenuItemModel = db.ScreenMenuItemsList.Include(x => x.screenMenuItemPortions).FirstOrDefault(x => x.Id == _ScreenMenuItemId);

            // The empty first entry gives the image list a "no image" choice; BtnSave_Click stores
            // it as null.
            var Images = new List<string> { "" };
            if (Data.BmpList != null)
            {
                // Uses the Tag text of each loaded bitmap as its name, drops empty tags and sorts
                // them, e.g. tags "b", null, "a" give "", "a", "b".
                Images.AddRange(Data.BmpList.Select(x => x.Tag?.ToString()).Where(x => !string.IsNullOrEmpty(x)).OrderBy(x => x));
            }
            // Adds the button's current image even when no loaded bitmap has that tag, so the
            // saved value is still selectable and shown.
            if (!string.IsNullOrEmpty(screenMenuItemModel.ImagePath) && !Images.Contains(screenMenuItemModel.ImagePath))
            {
                Images.Add(screenMenuItemModel.ImagePath);
            }
            this.Images = Images;

            OnPropertyChanged("screenMenuItemModel");
            // One row per portion of the button's menu item.
            var menuItemPortions = db.menuItemPortionsList.Where(x => x.MenuItemId == _MenuItemId).ToList();
            if (menuItemPortions != null)
            {
                // get screen items
                var list = await db.ScreenMenuItemPortionsList.AsNoTracking().Include(x => x.menuItemPortion).Where(x => x.ScreenMenuItemId == _ScreenMenuItemId).ToListAsync();
                // Rows are topped up whenever the counts differ. With 3 portions and 1 existing
                // row, 2 are added. If rows outnumber portions, nothing is added, but the rows are
                // still saved and reloaded.
                if (list == null || list.Count == 0 || menuItemPortions.Count() != list.Count())
                {
                    // create if not exist
                    foreach (var portion in menuItemPortions)
                    {
                        // insert only missing item
                        if (list == null || list.FirstOrDefault(x => x.MenuItemPortionId == portion.Id) == null)
                        {
                            // New rows start visible, with UseMenuPrice off and a zero price.
                            ScreenMenuItemPortion item = new ScreenMenuItemPortion
                            {
                                ScreenMenuItemId = _ScreenMenuItemId,
                                MenuItemPortionId = portion.Id,
                                UseMenuPrice = false,
                                IsVisible = true,
                                MenuPrice = 0m
                            };
                            db.ScreenMenuItemPortionsList.Add(item);
                        }
                    }
                    await db.SaveChangesAsync();
                    // Reloads after saving so the new rows come back with their database Ids and
                    // menuItemPortion navigation, which the save step matches on.
                    screenMenuItemPortions = new ObservableCollection<ScreenMenuItemPortion>(await db.ScreenMenuItemPortionsList.AsNoTracking().Include(x => x.menuItemPortion).Where(x => x.ScreenMenuItemId == _ScreenMenuItemId).ToListAsync());
                }
                else
                {
                    screenMenuItemPortions = new ObservableCollection<ScreenMenuItemPortion>(list);
                }
            }
        }

        /// <summary>
        /// button save click
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Pushes any cell still being edited into its bound row; without it the last typed
            // value would be missed by the copy below.
            DgScreenMenuPortions.CommitEdit();
            try
            {
                // Turns the "" no-image choice into null in the database.
                if (string.IsNullOrEmpty(screenMenuItemModel.ImagePath))
                {
                    screenMenuItemModel.ImagePath = null;
                }
                // Loads tracked copies of the same rows, because the grid's rows were read with
                // AsNoTracking and the context would not save changes made to them.
                var list = db.ScreenMenuItemPortionsList.Where(x => x.ScreenMenuItemId == _ScreenMenuItemId).ToList();

                if (list != null)
                {
                    foreach (var ScrMnuItmPortion in list)
                    {
                        // Rows are paired by Id; a database row with no matching grid row keeps
                        // its stored values.
                        var item = screenMenuItemPortions.FirstOrDefault(x => x.Id == ScrMnuItmPortion.Id);
                        if (item != null)
                        {
                            ScrMnuItmPortion.IsVisible = item.IsVisible;
                            ScrMnuItmPortion.UseMenuPrice = item.UseMenuPrice;
                            ScrMnuItmPortion.MenuPrice = item.MenuPrice;
                        }
                    }
                    db.SaveChanges();
                }

                // In a window shown with ShowDialog, setting DialogResult closes it. When an
                // exception occurs this is skipped and the window stays open with its edits.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MyMessageBox.MyErrorMessage(ex.Message, "");
            }
        }

        /// <summary>
        /// button canecl clicl
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #region : Public Properties :
        /// <summary>
        /// current screenMenuItemModel
        /// </summary> 
        public ScreenMenuItem screenMenuItemModel
        {
            get { return _screenMenuItemModel; }
            set
            {
                _screenMenuItemModel = value;
                OnPropertyChanged("screenMenuItemModel");
            }
        }

        /// <summary>
        /// current images list
        /// </summary> 
        public List<string> Images
        {
            get { return _images; }
            // Images is set only in Initialize, which replaces the whole list, so the bound list
            // gets a change notice.
            private set { _images = value; OnPropertyChanged("Images"); }
        }


        /// <summary>
        /// current details list
        /// </summary> 
        public ObservableCollection<ScreenMenuItemPortion> screenMenuItemPortions
        {
            get { return _screenMenuItemPortions; }
            set
            {
                _screenMenuItemPortions = value;
                OnPropertyChanged("screenMenuItemPortions");
            }
        }

        // PropertyChanged event for data binding
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Function OnPropertyChanged
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        private void MainTitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove may only be called while the left mouse button is pressed, hence the check.
            if (e.ChangedButton == MouseButton.Left)
            {
                // The window is found with GetWindow because the handler sits on the title bar
                // element. Dragging that bar moves the window.
                Window window = Window.GetWindow(this);
                window?.DragMove();
            }
        }
    }
}
