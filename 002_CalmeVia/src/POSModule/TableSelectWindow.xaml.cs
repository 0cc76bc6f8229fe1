/*
 * Shows a modal picker that draws the tables of one floor layout on a canvas, leaving out one
 * table by id, and returns the table the user clicks. The constructor fills the canvas at once. A
 * table click stores its entity in SelectedTable and closes the window with a true result, while
 * the other button closes it with false.
 */
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Settings;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for TableSelectWindow.xaml
    /// </summary>
    public partial class TableSelectWindow : Window
    {
        EvvaTra.Domain.DataContext db = new EvvaTra.Domain.DataContext();

        public EvvaTra.Domain.Models.Settings.Entity SelectedTable { get; set; }

        public TableSelectWindow(EvvaTra.Domain.Models.Settings.EntityLayout entityLayout, int ExceptTableId)
        {
            InitializeComponent();
            LoadTables(entityLayout, ExceptTableId);

        }

        private void LoadTables(EvvaTra.Domain.Models.Settings.EntityLayout entityLayout, int ExceptTableId)
        {
            TablesCanvas.Children.Clear();

            if (entityLayout == null)
                return;
            if (entityLayout.EntityLayoutDetails == null)
            {
                // Layout items are loaded once and cached on the layout object, so later uses of
                // the same object skip the query.
                entityLayout.EntityLayoutDetails = db.EntityLayoutItemsList.Where(x => x.EntityLayoutId == entityLayout.Id).ToList();
            }
            foreach (EvvaTra.Domain.Models.Settings.EntityLayoutItem table in entityLayout.EntityLayoutDetails)
            {


                // The excluded table gets no control; pass an id that no item has to show all
                // tables.
                if (table.EntityId != ExceptTableId)
                {
                    EvvaTra.Domain.Models.Settings.Entity entity = db.EntityList.Where(x => x.Id == table.EntityId).SingleOrDefault();
                    // Stamps the layout id on the entity so the picked table carries the layout it
                    // was shown in.
                    entity.EntityLayoutId = entityLayout.Id;
                    DineInTableControl DineInTableControl = new DineInTableControl(entity) { Width= table.Width, Height=table.Height } ;
                    TablesCanvas.Children.Add(DineInTableControl);
                    // Controls sit at each item's saved X/Y, which reproduces the floor plan.
                    Canvas.SetLeft(DineInTableControl, table.TableX);
                    Canvas.SetTop(DineInTableControl, table.TableY);
                   
                        DineInTableControl.MouseUp += DineInTableControl_MouseUp;
                }
            }
          

        }

        private void DineInTableControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            DineInTableControl DineInTableControl = sender as DineInTableControl;
            SelectedTable = DineInTableControl.TableEntity;
            this.DialogResult = true;
        }

        private void FlexButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
