/*
 * Lets the user lay out the tables of one revenue center on the floor plan of one layout record.
 * LoadLayout splits that center's tables into Placed, those with a stored position, and Unplaced.
 * The buttons and mouse handlers move tables between the two lists and change position and size on
 * a 10-unit grid, and each change marks the window dirty. Save replaces every stored position of
 * the layout with the Placed list in one SaveChanges. PlacedTable holds each table's state and
 * raises change notifications, so bindings follow drags and resizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CalmeVia.Common;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using Enty = EvvaTra.Domain.Models.Settings.Entity;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// Drag the tables of a revenue center onto the plan and save the positions.
    /// </summary>
    public partial class LayoutDesignerWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Grid step for positions and sizes; also the gap between tables laid out by Place.
        /// </summary>
        private const int Snap = 10;
        /// <summary>
        /// Smallest width and height, enforced by the PlacedTable setters, the resize handler and
        /// Save.
        /// </summary>
        private const int MinSize = 40;
        private const int DefaultSize = 120;

        private readonly int _layoutId;
        /// <summary>
        /// Set by MarkDirty and cleared by a successful Save; only BtnCancel_Click reads it.
        /// </summary>
        private bool _dirty;
        private PlacedTable _selected;
        private string _statusText;

        public ObservableCollection<PlacedTable> Placed { get; } = new ObservableCollection<PlacedTable>();
        public ObservableCollection<PlacedTable> Unplaced { get; } = new ObservableCollection<PlacedTable>();
        public Brush FloorBrush { get; private set; } = Brushes.WhiteSmoke;

        public LayoutDesignerWindow(int layoutId)
        {
            _layoutId = layoutId;
            GuideWidth = SystemParameters.PrimaryScreenWidth;
            // Screen height less 170, but at least 300; a 1080-high screen gives 910. Place wraps
            // its rows at GuideWidth.
            GuideHeight = Math.Max(300, SystemParameters.PrimaryScreenHeight - 170);
            // Set before InitializeComponent so the XAML bindings resolve against this window from
            // the start.
            DataContext = this;
            InitializeComponent();
            // Throws when the layout id is not found, so the window is not constructed.
            LoadLayout();
        }

        public string RevenueCenterText { get; private set; }
        public double GuideWidth { get; }
        public double GuideHeight { get; }
        /// <summary>
        /// Puts the guide label 2 units below the guide height.
        /// </summary>
        public Thickness GuideLabelMargin { get { return new Thickness(6, GuideHeight + 2, 0, 0); } }

        public PlacedTable Selected
        {
            get { return _selected; }
            set
            {
                // The previous table's flag is cleared first, so only one table is drawn
                // highlighted.
                if (_selected != null)
                {
                    _selected.IsSelected = false;
                }
                _selected = value;
                if (_selected != null)
                {
                    _selected.IsSelected = true;
                }
                OnPropertyChanged("Selected");
                // HasSelection is derived from Selected, so it is raised with it.
                OnPropertyChanged("HasSelection");
            }
        }

        public bool HasSelection { get { return Selected != null; } }

        public string StatusText
        {
            get { return _statusText; }
            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        private void LoadLayout()
        {
            using (DataContext db = new DataContext())
            {
                EntityLayout layout = db.EntityLayoutsList.FirstOrDefault(x => x.Id == _layoutId);
                if (layout == null)
                {
                    throw new InvalidOperationException("Layout " + _layoutId + " not found.");
                }

                TitleBar.SubTitle = "Design layout: " + layout.Name;
                FloorBrush = FloorStyle.Floor;
                OnPropertyChanged("FloorBrush");

                // Only table-type entities of the layout's revenue center are loaded, ordered by
                // Number. Unplaced therefore starts sorted, which the insertion in BtnRemove_Click
                // depends on.
                List<Enty> tables = db.EntityList
                                      .Where(x => x.RevenueCenterId == layout.RevenueCenterId && x.EntityType == enEntityType.Table)
                                      .OrderBy(x => x.Number)
                                      .ToList();

                RevenueCenter revenueCenter = db.RevenueCentersList.FirstOrDefault(x => x.Id == layout.RevenueCenterId);
                // A missing revenue center is shown as "?".
                RevenueCenterText = "Tables of revenue center '" + (revenueCenter?.Name ?? "?") + "'. Double-click or select and press PLACE.";
                OnPropertyChanged("RevenueCenterText");

                // Grouping runs in memory after ToList. When an entity has several stored items,
                // the first one is kept, so ToDictionary gets no duplicate key.
                Dictionary<int, EntityLayoutItem> items = db.EntityLayoutItemsList
                                                            .Where(x => x.EntityLayoutId == _layoutId)
                                                            .ToList()
                                                            .GroupBy(x => x.EntityId).Select(g => g.First())
                                                            .ToDictionary(x => x.EntityId);

                foreach (Enty table in tables)
                {
                    PlacedTable placedTable = new PlacedTable(table);
                    EntityLayoutItem item;
                    if (items.TryGetValue(table.Id, out item))
                    {
                        // The setters clamp stored values: a negative X becomes 0 and a width
                        // under 40 becomes 40.
                        placedTable.X = item.TableX;
                        placedTable.Y = item.TableY;
                        placedTable.Width = item.Width;
                        placedTable.Height = item.Height;
                        Placed.Add(placedTable);
                    }
                    else
                    {
                        // Tables without a stored item keep the default size of 120 by 120.
                        Unplaced.Add(placedTable);
                    }
                }

                // Counts stored positions whose entity is not among the loaded tables. Those
                // positions are not loaded, so the delete-all in Save drops them.
                int elsewhere = items.Keys.Count(id => !tables.Any(t => t.Id == id));
                StatusText = string.Format("{0} table(s) placed", Placed.Count) + (elsewhere > 0 ? string.Format(" - {0} position(s) of tables from other revenue centers will be removed on save", elsewhere) : "");
            }
        }

        /// <summary>
        /// Tries spots left to right and then top to bottom, in steps of 130 (120 plus the 10 gap),
        /// and takes the first 120 by 120 box that overlaps no placed table. With GuideWidth 1920,
        /// x runs 10, 140 … 1700; the next x, 1830, would end at 1950, so the row wraps to y 140.
        /// The loop ends because rows keep growing downward and only finitely many tables are
        /// placed.
        /// </summary>
        private void Place(PlacedTable table)
        {
            // find a free spot in a row-filling fashion
            double x = Snap;
            double y = Snap;
            while (Placed.Any(p => Overlaps(p, x, y, DefaultSize, DefaultSize)))
            {
                x += DefaultSize + Snap;
                if (x + DefaultSize > GuideWidth)
                {
                    x = Snap;
                    y += DefaultSize + Snap;
                }
            }
            table.X = x;
            table.Y = y;
            table.Width = DefaultSize;
            table.Height = DefaultSize;
            Unplaced.Remove(table);
            Placed.Add(table);
            // The newly placed table becomes the highlighted selection.
            Selected = table;
            MarkDirty();
        }

        private static bool Overlaps(PlacedTable p, double x, double y, double w, double h)
        {
            // The comparisons are strict, so touching edges do not count. A table at X 10 with
            // width 120 ends at 130, and a box starting at 140 is free.
            return x < p.X + p.Width && x + w > p.X && y < p.Y + p.Height && y + h > p.Y;
        }

        private void MarkDirty()
        {
            _dirty = true;
            StatusText = string.Format("{0} table(s) placed - not saved", Placed.Count);
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied before the loop because Place removes tables from Unplaced.
            // With nothing selected and Unplaced empty, the click does nothing.
            List<PlacedTable> selected = UnplacedList.SelectedItems.Cast<PlacedTable>().ToList();
            if (selected.Count == 0 && Unplaced.Count > 0)
            {
                MyMessageBox.MyWarning("Select one or more tables in the list first.", "Place tables");
                return;
            }
            foreach (PlacedTable table in selected)
            {
                Place(table);
            }
        }

        private void UnplacedList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            PlacedTable table = UnplacedList.SelectedItem as PlacedTable;
            if (table != null)
            {
                Place(table);
            }
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (Selected == null)
            {
                return;
            }
            PlacedTable table = Selected;
            // Clearing the selection first resets IsSelected before the table goes back to
            // Unplaced.
            Selected = null;
            Placed.Remove(table);
            // keep the unplaced list sorted by number
            int index = 0;
            // A null Number counts as 0. With Unplaced numbered 2, 5, 9, removing table 7 stops at
            // index 2, giving 2, 5, 7, 9.
            while (index < Unplaced.Count && Unplaced[index].Number.GetValueOrDefault() < table.Number.GetValueOrDefault())
            {
                index++;
            }
            Unplaced.Insert(index, table);
            MarkDirty();
        }

        private void Floor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the floor itself or on a Rectangle clears the selection.
            if (e.OriginalSource == Floor || e.OriginalSource is Rectangle)
            {
                Selected = null;
            }
        }

        /// <summary>
        /// Pointer position in Floor coordinates and table position when the drag began. Each move
        /// is computed from these, so grid rounding does not build up.
        /// </summary>
        private Point _dragStart;
        private double _startX;
        private double _startY;

        private void Table_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = (Border)sender;
            Selected = (PlacedTable)border.DataContext;
            _dragStart = e.GetPosition(Floor);
            _startX = Selected.X;
            _startY = Selected.Y;
            // Capture keeps move and up events coming to this border when the pointer leaves it.
            border.CaptureMouse();
            e.Handled = true;
        }

        private void Table_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves apply only while this border holds the capture taken on mouse down.
            if (!((Border)sender).IsMouseCaptured || Selected == null)
            {
                return;
            }
            Point current = e.GetPosition(Floor);
            // Start X 100 plus a pointer move of 27 gives 127, which snaps to 130.
            double x = SnapToGrid(_startX + (current.X - _dragStart.X));
            double y = SnapToGrid(_startY + (current.Y - _dragStart.Y));
            // Keeps the whole table inside the Floor element.
            x = Math.Max(0, Math.Min(x, Floor.Width - Selected.Width));
            y = Math.Max(0, Math.Min(y, Floor.Height - Selected.Height));
            // Moves within the same grid cell change nothing, so they do not mark the window
            // dirty.
            if (x != Selected.X || y != Selected.Y)
            {
                Selected.X = x;
                Selected.Y = y;
                MarkDirty();
            }
        }

        private void Table_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((Border)sender).ReleaseMouseCapture();
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // Resizing a table that is not selected selects it first.
            Selected = (PlacedTable)((FrameworkElement)sender).DataContext;
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            PlacedTable table = (PlacedTable)((FrameworkElement)sender).DataContext;
            // Width 120 dragged by 14 gives 134, which snaps to 130. Shrinking below 40 stops at
            // 40.
            double w = Math.Max(MinSize, SnapToGrid(table.Width + e.HorizontalChange));
            double h = Math.Max(MinSize, SnapToGrid(table.Height + e.VerticalChange));
            if (w != table.Width || h != table.Height)
            {
                table.Width = w;
                table.Height = h;
                MarkDirty();
            }
        }

        private static double SnapToGrid(double v)
        {
            // Math.Round rounds halves to even: 25 gives 2.5, then 2, then 20, while 35 gives 3.5,
            // then 4, then 40.
            return Math.Round(v / Snap) * Snap;
        }

        /// <summary>
        /// Deletes every stored item of the layout, including those for entities not loaded, and
        /// adds one per Placed table. Both happen in one SaveChanges.
        /// </summary>
        public void Save()
        {
            using (DataContext db = new DataContext())
            {
                List<EntityLayoutItem> existing = db.EntityLayoutItemsList.Where(x => x.EntityLayoutId == _layoutId).ToList();
                db.EntityLayoutItemsList.RemoveRange(existing);
                foreach (PlacedTable table in Placed)
                {
                    db.EntityLayoutItemsList.Add(new EntityLayoutItem
                    {
                        EntityLayoutId = _layoutId,
                        EntityId = table.EntityId,
                        TableX = (float)Math.Max(0, table.X),
                        TableY = (float)Math.Max(0, table.Y),
                        Width = (int)Math.Max(MinSize, table.Width),
                        Height = (int)Math.Max(MinSize, table.Height)
                    });
                }
                db.SaveChanges();
            }
            // If SaveChanges throws, this is not reached; BtnSave_Click reports the error and the
            // window stays dirty.
            _dirty = false;
            Logger.Info(string.Format("Layout {0} saved with {1} table(s)", _layoutId, Placed.Count));
            // Status uses local time.
            StatusText = string.Format("{0} table(s) placed - saved at {1:HH:mm:ss}", Placed.Count, DateTime.Now);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Save();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Saving layout failed");
                MyMessageBox.MyErrorMessage("Could not save the layout:\n" + ex.Message, "");
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The question is asked only when there are unsaved changes; any answer but Yes keeps
            // the window open.
            if (_dirty && ExMessageBox.Show("Close without saving the layout?", "Layout designer", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            Close();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// One table on the plan.
        /// </summary>
        public class PlacedTable : INotifyPropertyChanged
        {
            private double _x;
            private double _y;
            /// <summary>
            /// New tables start at the default size; the Width and Height setters enforce the
            /// minimum.
            /// </summary>
            private double _width = DefaultSize;
            private double _height = DefaultSize;
            private bool _isSelected;

            public PlacedTable(Enty table)
            {
                EntityId = table.Id;
                Number = table.Number;
                Name = table.Name;
                // A seat count of 0 or less shows no text.
                SeatsText = table.NumberOfSeats > 0 ? table.NumberOfSeats + " seats" : "";
                IsRound = table.TableStyle == enDineInTableStyle.Round;
            }

            public int EntityId { get; }
            public int? Number { get; }
            public string Name { get; }
            public string SeatsText { get; }
            /// <summary>
            /// true = round table, false = rectangle.
            /// </summary>
            public bool IsRound { get; }
            /// <summary>
            /// A null Number formats as empty, giving " - Name".
            /// </summary>
            public string Title { get { return string.Format("{0} - {1}", Number, Name); } }

            /// <summary>
            /// Setters clamp at 0, so no coordinate goes negative.
            /// </summary>
            public double X { get { return _x; } set { _x = Math.Max(0, value); Raise("X"); } }
            public double Y { get { return _y; } set { _y = Math.Max(0, value); Raise("Y"); } }

            public double Width
            {
                get { return _width; }
                // CornerRadius depends on the size, so it is raised with it.
                set { _width = Math.Max(MinSize, value); Raise("Width"); Raise("CornerRadius"); }
            }

            public double Height
            {
                get { return _height; }
                set { _height = Math.Max(MinSize, value); Raise("Height"); Raise("CornerRadius"); }
            }

            public CornerRadius CornerRadius { get { return FloorStyle.TableCorners(IsRound, Width, Height); } }

            public bool IsSelected
            {
                get { return _isSelected; }
                // The border brush and thickness are derived from the flag: 4 with the accent when
                // selected, otherwise 2.
                set { _isSelected = value; Raise("IsSelected"); Raise("BorderBrush"); Raise("BorderThickness"); }
            }

            public Brush BorderBrush { get { return IsSelected ? Theme.Accent : Theme.SuccessText; } }
            public Thickness BorderThickness { get { return new Thickness(IsSelected ? 4 : 2); } }

            public event PropertyChangedEventHandler PropertyChanged;
            private void Raise(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }
    }
}
