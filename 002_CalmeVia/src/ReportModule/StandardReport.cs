/*
 * Defines eight fixed report definitions, each pairing display settings (title, column headers,
 * total label, count totalling) with a static builder that turns ReportData into a list of
 * ReportRow. Each builder reads one or more ReportData collections (normal orders, void orders,
 * payments, sale tickets, compliments, tickets) and groups and sums them with LINQ. NameOr and
 * Blank supply placeholder names when a lookup or text is missing. Multi-section reports build the
 * first section and then append later sections with a higher SectionOrder, each section sorted on
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvvaTra.Domain.Models.Ticket;

namespace CalmeVia.ReportModule
{
	/// <summary>
	/// A named report: its title, column headers, total label and the builder that turns
	/// <see cref="ReportData"/> into report rows.
	/// </summary>
	public class StandardReport
	{
		public string Name { get; set; }
		public string Title { get; set; }
		public string NameHeader { get; set; } = "Name";
		public string CountHeader { get; set; } = "Qty";
		public string AmountHeader { get; set; } = "Amount";
		public string TotalLabel { get; set; } = "Total";
		public bool CountTotals { get; set; } = true;
		/// <summary>
		/// Each static definition assigns one of the Build* methods below, so callers run a report
		/// through this delegate rather than naming the method.
		/// </summary>
		public Func<ReportData, List<ReportRow>> Build { get; set; }

		private static string NameOr(Dictionary<int, string> names, int id, string fallback)
		{
			// Falls back both when the id is absent and when the mapped name is null or
			// whitespace, e.g. {3: " "} with id 3 gives the fallback; a non-blank name is returned
			// untrimmed.
			return names.TryGetValue(id, out var name) && !string.IsNullOrWhiteSpace(name) ? name : fallback;
		}

		private static string Blank(string text, string fallback)
		{
			// Trims non-blank text, so " Bar " and "Bar" land in the same group.
			return string.IsNullOrWhiteSpace(text) ? fallback : text.Trim();
		}

		private static string DayName(DateTime dob)
		{
			// Gives a two-digit day, abbreviated month, four-digit year and abbreviated weekday,
			// using the current culture's names.
			return dob.ToString("dd-MMM-yyyy ddd");
		}

		/// <summary>Sales by the order's menu item group.</summary>
		public static readonly StandardReport CategorySales = new StandardReport
		{
			Name = "Category Sales",
			Title = "CATEGORY SALES REPORT",
			NameHeader = "Category",
			Build = BuildCategorySales,
		};

		public static List<ReportRow> BuildCategorySales(ReportData data)
		{
			// Groups by resolved name rather than id, so two groups sharing a name merge into one
			// row; rows sort by amount descending, ties by name.
			return data.NormalOrders
				.GroupBy(o => NameOr(data.GroupNames, o.MenuItemGroupId, "(No group)"))
				.Select(g => new ReportRow { Name = g.Key, Count = g.Sum(o => o.Quantity), Amount = g.Sum(o => o.AmountWithTax) })
				.OrderByDescending(r => r.Amount)
				.ThenBy(r => r.Name)
				.ToList();
		}

		/// <summary>Ticket count and sales per hour of the day, taken from the first order.</summary>
		public static readonly StandardReport HourlySales = new StandardReport
		{
			Name = "Hourly Sales",
			Title = "HOURLY SALES REPORT",
			NameHeader = "Hour",
			CountHeader = "Tickets",
			Build = BuildHourlySales,
		};

		public static List<ReportRow> BuildHourlySales(ReportData data)
		{
			var normal = data.NormalOrders.ToList();
			// Maps each ticket to the hour of its earliest order. The Tickets column counts
			// tickets whose first order falls in that hour, while Amount sums every order made in
			// that hour. A ticket with orders at 10:50 and 11:10 counts once under 10, but its
			// amount is split across 10 and 11.
			var ticketHour = normal
				.GroupBy(o => o.TicketId)
				.ToDictionary(g => g.Key, g => g.Min(o => o.CreatedDateTime).Hour);
			return normal
				.GroupBy(o => o.CreatedDateTime.Hour)
				.OrderBy(g => g.Key)
				.Select(g => new ReportRow
				{
					Name = $"{g.Key:00}:00 - {(g.Key + 1) % 24:00}:00",
					Count = ticketHour.Count(t => t.Value == g.Key),
					Amount = g.Sum(o => o.AmountWithTax),
				})
				.ToList();
		}

		/// <summary>Tickets served and sales per creating user, then the collections each cashier took.</summary>
		public static readonly StandardReport UserSales = new StandardReport
		{
			Name = "User Sales",
			Title = "USER SALES REPORT",
			NameHeader = "User",
			CountHeader = "Count",
			TotalLabel = "",
			CountTotals = false,
			Build = BuildUserSales,
		};

		public static List<ReportRow> BuildUserSales(ReportData data)
		{
			// Count is the number of distinct tickets in which the user created orders, so a
			// ticket with orders from two users counts for both.
			var rows = data.NormalOrders
				.GroupBy(o => Blank(o.CreatingUserName, "(Unknown)"))
				.Select(g => new ReportRow
				{
					Section = "Sales (tickets served)",
					SectionOrder = 1,
					Name = g.Key,
					Count = g.Select(o => o.TicketId).Distinct().Count(),
					Amount = g.Sum(o => o.AmountWithTax),
				})
				.OrderByDescending(r => r.Amount)
				.ToList();
			// Payments are keyed through the UserNames lookup, unlike sales, which use the name
			// stored on the order; this section is appended after all sales rows.
			rows.AddRange(data.Payments
				.GroupBy(p => NameOr(data.UserNames, p.UserId, "(Unknown)"))
				.Select(g => new ReportRow
				{
					Section = "Collections (payments)",
					SectionOrder = 2,
					Name = g.Key,
					Count = g.Count(),
					Amount = g.Sum(p => p.Amount),
				})
				.OrderByDescending(r => r.Amount));
			return rows;
		}

		/// <summary>Sales split by ticket type and by order source.</summary>
		public static readonly StandardReport TicketTypeSales = new StandardReport
		{
			Name = "Ticket Type Sales",
			Title = "SALES BY TICKET TYPE",
			CountHeader = "Tickets",
			TotalLabel = "",
			Build = BuildTicketTypeSales,
		};

		public static List<ReportRow> BuildTicketTypeSales(ReportData data)
		{
			// Materialised once because it is enumerated for both sections.
			var tickets = data.SaleTickets.ToList();
			var rows = tickets
				.GroupBy(t => NameOr(data.TicketTypeNames, t.TicketTypeId, "(No type)"))
				.Select(g => new ReportRow
				{
					Section = "Ticket Type",
					SectionOrder = 1,
					Name = g.Key,
					Count = g.Count(),
					Amount = g.Sum(t => t.TotalWithTax),
				})
				.OrderByDescending(r => r.Amount)
				.ToList();
			// Every ticket appears once in each section, so both sections cover the same tickets;
			// a blank source is shown as "Cashier".
			rows.AddRange(tickets
				.GroupBy(t => Blank(t.OrderSourceName, "Cashier"))
				.Select(g => new ReportRow
				{
					Section = "Order Source",
					SectionOrder = 2,
					Name = g.Key,
					Count = g.Count(),
					Amount = g.Sum(t => t.TotalWithTax),
				})
				.OrderByDescending(r => r.Amount));
			return rows;
		}

		/// <summary>Voids grouped by the reason chosen when the item was voided.</summary>
		public static readonly StandardReport VoidReport = new StandardReport
		{
			Name = "Void Report",
			Title = "VOID REPORT",
			NameHeader = "Item - User",
			TotalLabel = "Total Void",
			Build = BuildVoids,
		};

		public static List<ReportRow> BuildVoids(ReportData data)
		{
			// Reasons sort alphabetically, and the SelectMany index becomes SectionOrder starting
			// at 0, so sections keep that order. Within a reason, rows key on item name, plus the
			// portion unless it is blank or "Normal", plus " - " and the user or "?". For example,
			// "Burger Large - ?".
			return data.VoidOrders
				.GroupBy(o => Blank(o.VoidReason, "No reason given"))
				.OrderBy(g => g.Key)
				.SelectMany((reason, i) => reason
					.GroupBy(o => o.MenuItemName + (string.IsNullOrWhiteSpace(o.PortionName) || o.PortionName == "Normal" ? "" : " " + o.PortionName)
						+ " - " + Blank(o.CreatingUserName, "?"))
					.Select(g => new ReportRow { Section = reason.Key, SectionOrder = i, Name = g.Key,
						Count = g.Sum(o => o.Quantity), Amount = g.Sum(o => o.AmountWithTax) })
					.OrderByDescending(r => r.Amount))
				.ToList();
		}

		/// <summary>Compliment use - by compliment and by ticket.</summary>
		public static readonly StandardReport DiscountReport = new StandardReport
		{
			Name = "Discount Report",
			Title = "DISCOUNT REPORT",
			CountHeader = "Count",
			TotalLabel = "",
			Build = BuildDiscounts,
		};

		public static List<ReportRow> BuildDiscounts(ReportData data)
		{
			// Keys join ticket id and order local id with "/"; compliments on voided orders are
			// left out, as are zero amounts.
			var voided = new HashSet<string>(data.VoidOrders.Select(o => o.TicketId + "/" + o.LocalId));
			var applied = data.Compliments
				.Where(c => c.AppliedAmount != 0 && !voided.Contains(c.TicketId + "/" + c.OrderLocalId))
				.ToList();
			var rows = applied
				.GroupBy(c => NameOr(data.ComplimentNames, c.ComplimentId, "(Deleted compliment)"))
				.Select(g => new ReportRow { Section = "By Compliment", SectionOrder = 1, Name = g.Key,
					Count = g.Sum(c => c.AppliedQty), Amount = g.Sum(c => c.AppliedAmount) })
				.OrderByDescending(r => r.Amount)
				.ToList();
			// ToDictionary throws if two tickets share an Id. Compliments whose ticket is not in
			// Tickets still count under By Compliment but get no By Ticket row.
			var tickets = data.Tickets.ToDictionary(t => t.Id);
			rows.AddRange(applied
				.GroupBy(c => c.TicketId)
				.Where(g => tickets.ContainsKey(g.Key))
				.OrderBy(g => tickets[g.Key].TicketNumber)
				.Select(g => new ReportRow
				{
					Section = "By Ticket",
					SectionOrder = 2,
					Name = (Blank(tickets[g.Key].TicketFullNumber, tickets[g.Key].TicketNumber.ToString()) + " "
						+ tickets[g.Key].LastModifiedUserName).Trim(),
					Amount = g.Sum(c => c.AppliedAmount),
				}));
			return rows;
		}

		/// <summary>Summary of closed sales and VAT, VAT per day, and the open tickets left out.</summary>
		public static readonly StandardReport TaxReport = new StandardReport
		{
			Name = "VAT Report",
			Title = "VAT REPORT",
			CountHeader = "Invoices",
			TotalLabel = "",
			Build = BuildTax,
		};

		public static List<ReportRow> BuildTax(ReportData data)
		{
			var sales = data.SaleTickets.ToList();
			// Only closed tickets feed the summary and per-day VAT. Open tickets are reported
			// separately so their value stays visible.
			var closed = sales.Where(t => t.IsClosed).ToList();
			var open = sales.Where(t => !t.IsClosed).ToList();
			var rows = new List<ReportRow>
			{
				new ReportRow { Section = "Summary", SectionOrder = 1, InTotal = false, Name = "Gross sales", Count = closed.Count, Amount = closed.Sum(t => t.TotalAmount) },
				new ReportRow { Section = "Summary", SectionOrder = 1, InTotal = false, Name = "Discounts", Amount = closed.Sum(t => t.TotalDiscount) },
				new ReportRow { Section = "Summary", SectionOrder = 1, InTotal = false, Name = "Taxable amount (excl. VAT)", Amount = closed.Sum(t => t.TotalWithoutTax) },
				new ReportRow { Section = "Summary", SectionOrder = 1, InTotal = false, Name = "VAT", Amount = closed.Sum(t => t.TotalTax) },
				new ReportRow { Section = "Summary", SectionOrder = 1, InTotal = false, Name = "Total incl. VAT", Amount = closed.Sum(t => t.TotalWithTax) },
			};
			// Per-day rows sum only TotalTax, grouping by the date part of the business date.
			rows.AddRange(closed
				.GroupBy(t => t.DOB.Date)
				.OrderBy(g => g.Key)
				.Select(g => new ReportRow
				{
					Section = "VAT by Day",
					SectionOrder = 2,
					Name = DayName(g.Key),
					Count = g.Count(),
					Amount = g.Sum(t => t.TotalTax),
				}));
			// The open-tickets section is added only when at least one sale ticket is still open.
			if (open.Count > 0)
			{
				rows.Add(new ReportRow
				{
					Section = "Not included (still open)",
					SectionOrder = 3,
					InTotal = false,
					Name = "Open tickets",
					Count = open.Count,
					Amount = open.Sum(t => t.TotalWithTax),
				});
			}
			return rows;
		}

		/// <summary>A simple day-by-day summary for any date range.</summary>
		public static readonly StandardReport DaySummary = new StandardReport
		{
			Name = "Day-wise Summary",
			Title = "DAY-WISE SALES SUMMARY",
			NameHeader = "Business Date",
			CountHeader = "Tickets",
			Build = BuildDaySummary,
		};

		public static List<ReportRow> BuildDaySummary(ReportData data)
		{
			// Unlike the VAT report, this includes open and closed sale tickets alike.
			return data.SaleTickets
				.GroupBy(t => t.DOB.Date)
				.OrderBy(g => g.Key)
				.Select(g => new ReportRow
				{
					Name = DayName(g.Key),
					Count = g.Count(),
					Amount = g.Sum(t => t.TotalWithTax),
				})
				.ToList();
		}

		/// <summary>All eight reports, in list order.</summary>
		public static readonly StandardReport[] All = new[]
		{
			CategorySales, HourlySales, UserSales, TicketTypeSales, VoidReport, DiscountReport, TaxReport, DaySummary,
		};
	}
}
