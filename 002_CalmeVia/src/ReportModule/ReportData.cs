/*
 * Loads a read-only snapshot of one branch's tickets, orders, payments and compliments for an
 * inclusive date range, plus id-to-name lookups, and exposes filtered views over it for reporting.
 * Load reads the branch, user and terminal from Global.Settings, so those must be set before it is
 * called. The current user's report level narrows the rows to that user or terminal, and any other
 * level keeps the whole branch. The views are recomputed from the loaded lists on each read, so
 * changing Orders or Tickets changes their results.
 */
using EvvaTra.Domain;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace CalmeVia.ReportModule
{
    public class ReportData
    {
        public List<Ticket> Tickets { get; set; } = new List<Ticket>();
        public List<Order> Orders { get; set; } = new List<Order>();
        public List<Payment> Payments { get; set; } = new List<Payment>();
        public List<EvvaTra.Domain.Models.Ticket.TicketCompliment> Compliments { get; set; } = new List<EvvaTra.Domain.Models.Ticket.TicketCompliment>();

        public Dictionary<int, string> GroupNames { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> TicketTypeNames { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> UserNames { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> ComplimentNames { get; set; } = new Dictionary<int, string>();

        public IEnumerable<Order> NormalOrders => Orders.Where(o => o.OrderSubStates == enOrderSubState.Normal);
        public IEnumerable<Order> VoidOrders => Orders.Where(o => o.OrderSubStates == enOrderSubState.Void);
        public IEnumerable<Ticket> SaleTickets
        {
            get
            {
                // This set is rebuilt on every read of SaleTickets. A ticket counts as a sale only
                // if its total with tax is above zero and it has at least one Normal order; for
                // example, a ticket totalling 12 whose orders are all Void is left out.
                var withItems = new HashSet<int>(NormalOrders.Select(o => o.TicketId));
                return Tickets.Where(t => t.TotalWithTax > 0 && withItems.Contains(t.Id));
            }
        }

        public static ReportData Load(DataContext db, DateTime fromDate, DateTime toDate)
        {
            var branchId = Global.Settings.ThisBranch.Id;
            var level = Global.Settings.ThisUser.UserRole.ReportLevel;

            var ticketsQ = db.TicketsList
                .Where(x => x.BranchId == branchId && x.DOB >= fromDate && x.DOB <= toDate);
            var ordersQ = db.OrdersList
                .Where(x => x.BranchId == branchId && x.DOB >= fromDate && x.DOB <= toDate);
            var paymentsQ = db.PaymentsList
                .Where(x => x.BranchId == branchId && x.DOB >= fromDate && x.DOB <= toDate);

            // At User level, tickets and orders are matched by user name, but payments are matched
            // by user id.
            if (level == enReportLevel.User)
            {
                var userName = Global.Settings.CurrentUserName;
                int userId = Global.Settings.ThisUser.Id;
                ticketsQ = ticketsQ.Where(x => x.LastModifiedUserName == userName);
                ordersQ = ordersQ.Where(x => x.CreatingUserName == userName);
                paymentsQ = paymentsQ.Where(x => x.UserId == userId);
            }
            else if (level == enReportLevel.Terminal)
            {
                int terminalId = Global.Settings.ThisTerminal.Id;
                ticketsQ = ticketsQ.Where(x => x.TerminalId == terminalId);
                ordersQ = ordersQ.Where(x => x.TerminalId == terminalId);
                paymentsQ = paymentsQ.Where(x => x.TerminalId == terminalId);
            }

            // AsNoTracking keeps the context from tracking the loaded entities, and each
            // ToDictionary call throws if two rows share an Id.
            var data = new ReportData
            {
                Tickets = ticketsQ.AsNoTracking().ToList(),
                Orders = ordersQ.AsNoTracking().ToList(),
                Payments = paymentsQ.AsNoTracking().ToList(),
                GroupNames = db.menuItemGroupsList.AsNoTracking().ToDictionary(x => x.Id, x => x.GroupName),
                TicketTypeNames = db.TicketTypesList.AsNoTracking().ToDictionary(x => x.Id, x => x.Name),
                UserNames = db.EmployeesList.AsNoTracking().ToDictionary(x => x.Id, x => x.Name),
                ComplimentNames = db.ComplimentsList.AsNoTracking().ToDictionary(x => x.Id, x => x.Name),
            };

            // Compliments (use ticket ids within range)
            var ticketIds = new HashSet<int>(data.Tickets.Select(t => t.Id));
            // The database query only checks branch and date through the ticket. The in-memory
            // filter against ticketIds then applies the same user or terminal narrowing as the
            // tickets, so compliments on tickets excluded above are dropped.
            data.Compliments = db.TicketComplimentsList
                .Where(c => c.Ticket.BranchId == branchId && c.Ticket.DOB >= fromDate && c.Ticket.DOB <= toDate)
                .AsNoTracking()
                .ToList()
                .Where(c => ticketIds.Contains(c.TicketId))
                .ToList();

            return data;
        }
    }
}
