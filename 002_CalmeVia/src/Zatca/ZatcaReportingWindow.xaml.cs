/*
 * Loading runs the pending query on a pool thread through its own data context and binds the rows
 * to the grid. Submitting sends the chosen tickets in turn, each on a pool thread, and logs one
 * line per ticket. It then reloads, so reported tickets drop out of the grid. SetBusy disables the
 * button panel for each run, which keeps a second load or submission from starting over it.
 */
using EvvaTra.Domain.Models.Ticket;
using Public_Lib;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CalmeVia.Zatca
{
    /// <summary>
    /// Manual ZATCA reporting: lists the tickets of closed business days that have no successful
    /// response yet (the auto-submit timer's query, without its TOP 1) and sends the selected ones,
    /// or all, one at a time through CalmeViaZatcaLib. The caller holds Settings.ZatchaReporting
    /// while this window is open, so the timer stays idle.
    /// </summary>
    public partial class ZatcaReportingWindow : Window
    {
        const string PendingSql = @"SELECT T.*
FROM TblTickets T
JOIN TblBusinessDates BD ON T.DOB = BD.DOB
WHERE BD.IsClosed = 1 
    AND T.VchNo != 0
    AND T.Id > @lastId
    AND EXISTS (SELECT 1 FROM TblOrders O WHERE O.TicketId = T.Id)
    AND NOT EXISTS (
        SELECT 1 FROM TblZatcaResponse ZR 
        WHERE ZR.TicketId = T.Id AND ZR.StatusCode = 200 AND ZR.IsSuccess = 1
    )
ORDER BY T.VchNo ASC;";

        readonly CalmeViaZatcaLib zatcaLib = new CalmeViaZatcaLib();
        /// <summary>
        /// Read once when the window is created; Refresh reuses the same value.
        /// </summary>
        readonly int lastTicketId = new Class_Ini().ReadInteger("ZATCA", "LASTTKTID", 0);

        public ZatcaReportingWindow()
        {
            InitializeComponent();
            Loaded += async (s, e) => await LoadTickets();
        }

        private async Task LoadTickets()
        {
            SetBusy(true, "Looking for tickets not reported...");
            try
            {
                GridTickets.ItemsSource = await Task.Run(() =>
                {
                    using (var db = new EvvaTra.Domain.DataContext())
                    {
                        // Allows 240 seconds for the scan across closed days.
                        db.Database.CommandTimeout = 240;
                        return db.Database.SqlQuery<Ticket>(PendingSql, new SqlParameter("@lastId", lastTicketId)).ToList();
                    }
                });
                SetBusy(false, GridTickets.Items.Count + " ticket(s) of closed days not reported");
            }
            catch (Exception ex)
            {
                SetBusy(false, "ZATCA check failed: " + ex.Message);
            }
        }

        private async Task Submit(List<Ticket> tickets)
        {
            // An empty selection does nothing, not even a reload.
            if (tickets.Count == 0) return;
            SetBusy(true, "Submitting " + tickets.Count + " ticket(s) to ZATCA...");
            foreach (Ticket ticket in tickets)
            {
                string result;
                try
                {
                    // A false result and an exception are both logged, and the loop goes on with
                    // the next ticket.
                    bool success = await Task.Run(() => zatcaLib.ReportSingleSimplifiedTaxTicket(ticket.Id));
                    result = success ? "reported" : "submission failed";
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
                LstResults.Items.Add($"{ticket.TicketFullNumber} (DOB:{ticket.DOB:dd-MM-yyyy}): {result}");
                // Keeps the newest result line in view.
                LstResults.ScrollIntoView(LstResults.Items[LstResults.Items.Count - 1]);
            }
            // Reloading re-runs the query, so tickets now reported leave the grid and the status
            // line is reset.
            await LoadTickets();
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await LoadTickets();
        }

        private async void BtnSubmitSelected_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list before sending, because the reload at the end
            // replaces the grid's items.
            await Submit(GridTickets.SelectedItems.Cast<Ticket>().ToList());
        }

        private async void BtnSubmitAll_Click(object sender, RoutedEventArgs e)
        {
            await Submit(GridTickets.Items.Cast<Ticket>().ToList());
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SetBusy(bool busy, string status)
        {
            PanelButtons.IsEnabled = !busy;
            TxtStatus.Text = status;
        }
    }
}
