/*
 * Asks for a guest count when a table with no open ticket is entered, but only if the table's
 * layout is a table-service layout set to collect guest counts. TryAskForTable checks these
 * conditions in the database and then shows this window modally. The keypad's OK handler accepts
 * only 1 to 25, while Escape or the close button reset the count to 0 and cancel.
 */
#region Using
using CalmeVia.Common;
using CalmeVia.Global;
using EvvaTra;
using EvvaTra.Domain;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Input;
#endregion

namespace CalmeVia.POSModule
{
    /// <summary>
    /// Interaction logic for GuestCountWindow.xaml
    /// </summary>
    public partial class GuestCountWindow : Window
    {
        #region Constructor
        /// <summary>
        /// Read by TryAskForTable only after the dialog returns true; reset to 0 on cancel.
        /// </summary>
        public int GuestCount;

        public GuestCountWindow()
        {
            InitializeComponent();
            // The keypad replaces whatever the KeyPad panel holds and passes its entered value to
            // OnOKClick.
            var keyPad = new BigKeyPad(OnOKClick, false, false, "OK");
            KeyPad.Children.Clear();
            KeyPad.Children.Add(keyPad);
            this.PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    // Marking Escape handled keeps it from other handlers, and setting
                    // DialogResult closes the modal window.
                    e.Handled = true;
                    GuestCount = 0;
                    this.DialogResult = false;
                }
            };
        }

        /// <summary>
        /// Should be used when entering table, to set guessCount before openning New Table.
        /// Open Only if Table layout tiel is opened
        /// </summary>
        public static bool TryAskForTable(Entity table, out int guestCount)
        {
            guestCount = 0;
            // Returning true with a count of 0 lets the caller proceed without a guest count.
            if (table == null) return true;

            using (DataContext db = new DataContext())
            {
                bool tableHaveTicket = db.TicketsList.Any(x => x.IsClosed == false && x.EntityId == table.Id);
                // An open ticket means the table is already in use, so no count is asked.
                if (tableHaveTicket) return true;

                EntityLayout entLayout = db.EntityLayoutItemsList.Include("EntityLayout").FirstOrDefault(x => x.EntityId == table.Id)?.EntityLayout;
                if (entLayout == null || entLayout.EntityLayoutType != enEntityLayoutType.TableService || entLayout.CollectGuestCount == false) return true;
            }

            var ui = new GuestCountWindow { Owner = Global.Windows.shellWindow };
            // Escape or close gives false, so the caller can abort opening the table.
            if (ui.ShowDialog() != true)
                return false;

            guestCount = ui.GuestCount;
            return true;
        }
        #endregion

        #region Event Handlers
        private void OnOKClick(decimal KeyValue)
        {
            // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2, and it throws for values
            // beyond the int range.
            GuestCount = Convert.ToInt32(KeyValue);
            if (GuestCount > 25)
            {
                MyMessageBox.MyStopMessage("Maximum guest count in a table is 25\nTry again with actual guest count...", "");
                return;
            }
            else if (GuestCount < 1)
            {
                MyMessageBox.MyStopMessage("Minimum guest count in a table is 1\nTry again with actual guest count...", "");
                return;
            }

            this.DialogResult = true;
        }

        #region Buttons
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            GuestCount = 0;
            this.DialogResult = false;
        }
        #endregion
        #endregion
    }
}
