/*
 * Tests StandardReport's builders by filling a ReportData by hand with orders, tickets, payments,
 * compliments and name lookups, then comparing the ReportRow list each builder returns, order
 * included. The Line and Sale helpers give every order and ticket fixed defaults on the one shared
 * Day, so each test states only what it varies, and Rows flattens rows into tuples for a single
 * comparison. The last theory loads each .rdlc file with XDocument and checks its element
 * structure, data sets, parameters and field references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using CalmeVia.Common;
using CalmeVia.ReportModule;
using EvvaTra.Domain.Models.NonDbModels.ReportModels;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// The reports window: the eight standard report builders over ReportData, and the report
    /// definitions its views load beside the program.
    /// </summary>
    public class ReportsTests
    {
        private static readonly DateTime Day = new DateTime(2024, 5, 6);

        /// <summary>
        /// Every line has quantity 1, so the counts in expected rows equal the number of lines or
        /// tickets involved; the hour is added to Day.
        /// </summary>
        private static Order Line(int ticketId, decimal amount, int hour = 10, enOrderSubState state = enOrderSubState.Normal,
            int group = 1, string item = "Burger", string portion = "Normal", string user = "Ann", string reason = null, int localId = 1)
        {
            return new Order { TicketId = ticketId, LocalId = localId, AmountWithTax = amount, Quantity = 1, CreatedDateTime = Day.AddHours(hour),
                OrderSubStates = state, MenuItemGroupId = group, MenuItemName = item, PortionName = portion, CreatingUserName = user, VoidReason = reason };
        }

        /// <summary>
        /// Ticket numbers are 100 plus the id and tax is a tenth of the total, so Sale(1, 10) is
        /// ticket 101 with tax 1 and 9 before tax; DOB defaults to Day.
        /// </summary>
        private static Ticket Sale(int id, decimal total, bool closed = true, int type = 1, string source = null, DateTime? dob = null)
        {
            return new Ticket { Id = id, TicketNumber = 100 + id, TotalWithTax = total, TotalAmount = total, TotalTax = total / 10, TotalWithoutTax = total - total / 10,
                IsClosed = closed, TicketTypeId = type, OrderSourceName = source, DOB = dob ?? Day, LastModifiedUserName = "Ann" };
        }

        /// <summary>
        /// A row with an empty section yields a name such as "|Drinks".
        /// </summary>
        private static (string, decimal?, decimal)[] Rows(IEnumerable<ReportRow> rows)
        {
            return rows.Select(r => (r.Section + "|" + r.Name, r.Count, r.Amount)).ToArray();
        }

        [Fact]
        public void ReportDataCountsLiveLinesAndTicketsWithAValueAndALiveLine()
        {
            var data = new ReportData
            {
                Orders = { Line(1, 10), Line(2, 5, state: enOrderSubState.Void), Line(3, 7, state: enOrderSubState.All) },
                Tickets = { Sale(1, 10), Sale(2, 5), Sale(3, 0) },
            };
            data.Orders.Add(Line(3, 1));

            // Only Normal lines are live: the state-All line of 7 is in neither list, while the
            // line of 1 added after construction does show up.
            Assert.Equal(new[] { 10m, 1m }, data.NormalOrders.Select(o => o.AmountWithTax));
            Assert.Equal(new[] { 5m }, data.VoidOrders.Select(o => o.AmountWithTax));
            // Ticket 2 has only a void line, ticket 3 no value.
            Assert.Equal(new[] { 1 }, data.SaleTickets.Select(t => t.Id));
        }

        [Fact]
        public void TheEightStandardReportsBuildInTheirTabOrder()
        {
            var data = new ReportData { Orders = { Line(1, 10) }, Tickets = { Sale(1, 10) }, Payments = { new Payment { TicketId = 1, UserId = 1, Amount = 10 } } };

            // The list order is the tab order of the reports window.
            Assert.Equal(new[] { "Category Sales", "Hourly Sales", "User Sales", "Ticket Type Sales", "Void Report", "Discount Report", "VAT Report", "Day-wise Summary" },
                StandardReport.All.Select(r => r.Name));
            Assert.All(StandardReport.All, r => Assert.NotNull(r.Build(data)));
            // The day summary collapses the single sale of 10 into one row.
            Assert.Equal(10m, StandardReport.DaySummary.Build(data).Single().Amount);
        }

        [Fact]
        public void CategorySalesSumsLiveLinesPerGroupLargestFirst()
        {
            var data = new ReportData
            {
                GroupNames = { [1] = "Food", [2] = " ", [3] = "Drinks" },
                Orders = { Line(1, 4, group: 3), Line(1, 6, group: 3), Line(1, 10, group: 1), Line(1, 3, group: 2), Line(1, 2, group: 9), Line(1, 50, group: 1, state: enOrderSubState.Void) },
            };

            // Drinks has two lines of 4 and 6; Food keeps only its live 10 with the void 50
            // dropped; blank group 2 (3) and unknown group 9 (2) merge into one row of 5 with
            // count 2.
            var rows = StandardReport.BuildCategorySales(data);

            // Ties on the amount go by name; a blank or unknown group is "(No group)".
            Assert.Equal(new[] { ("|Drinks", (decimal?)2, 10m), ("|Food", 1, 10m), ("|(No group)", 2, 5m) }, Rows(rows));
        }

        [Fact]
        public void HourlySalesCountsATicketInTheHourOfItsFirstLine()
        {
            var data = new ReportData { Orders = { Line(1, 10, hour: 22), Line(1, 5, hour: 23), Line(2, 7, hour: 23) } };

            // Amounts follow each line's own hour, so the 23:00 slot gets 5 + 7 = 12, but ticket 1
            // is counted only in the 22:00 slot of its first line; the last slot wraps to 00:00.
            var rows = StandardReport.BuildHourlySales(data);

            Assert.Equal(new[] { ("|22:00 - 23:00", (decimal?)1, 10m), ("|23:00 - 00:00", 1, 12m) }, Rows(rows));
        }

        [Fact]
        public void UserSalesServedByCreatorAndCollectionsByPayingUser()
        {
            var data = new ReportData
            {
                UserNames = { [1] = "Ann", [2] = "Bob" },
                Orders = { Line(1, 10, user: "Ann"), Line(1, 5, user: " Ann "), Line(2, 4, user: "Ann"), Line(3, 30, user: "") },
                Payments = { new Payment { UserId = 2, Amount = 15 }, new Payment { UserId = 2, Amount = 4 }, new Payment { UserId = 7, Amount = 30 } },
            };

            // Served sales count tickets, not lines: one creator's three lines on tickets 1 and 2
            // give count 2 and 10 + 5 + 4 = 19, the padded name trimmed before grouping.
            // Collections count payments: user 2's two payments give 2 and 19, while user 7,
            // missing from UserNames, and the blank creator both land in (Unknown).
            var rows = StandardReport.BuildUserSales(data);

            Assert.Equal(new[]
            {
                ("Sales (tickets served)|(Unknown)", (decimal?)1, 30m), ("Sales (tickets served)|Ann", 2, 19m),
                ("Collections (payments)|(Unknown)", 1, 30m), ("Collections (payments)|Bob", 2, 19m),
            }, Rows(rows));
            Assert.Equal(new[] { 1, 1, 2, 2 }, rows.Select(r => r.SectionOrder));
        }

        [Fact]
        public void TicketTypeSalesSplitsTheSameSalesByTypeAndBySource()
        {
            var data = new ReportData
            {
                TicketTypeNames = { [1] = "Dine In", [2] = "Take Away" },
                Orders = { Line(1, 10), Line(2, 20), Line(3, 5), Line(4, 9, state: enOrderSubState.Void) },
                Tickets = { Sale(1, 10, type: 1, source: " "), Sale(2, 20, type: 2, source: "Jahez"), Sale(3, 5, type: 5), Sale(4, 9, type: 1) },
            };

            // Ticket 4 has only a void line, so it is no sale and Dine In gets just ticket 1. A
            // blank or missing source counts as Cashier, joining tickets 1 and 3 into 15, and
            // unknown type 5 becomes (No type); rows run largest amount first.
            var rows = StandardReport.BuildTicketTypeSales(data);

            Assert.Equal(new[]
            {
                ("Ticket Type|Take Away", (decimal?)1, 20m), ("Ticket Type|Dine In", 1, 10m), ("Ticket Type|(No type)", 1, 5m),
                ("Order Source|Jahez", 1, 20m), ("Order Source|Cashier", 2, 15m),
            }, Rows(rows));
            // Both sections split the same sales, so each sums to 35.
            Assert.Equal(rows.Where(r => r.SectionOrder == 1).Sum(r => r.Amount), rows.Where(r => r.SectionOrder == 2).Sum(r => r.Amount));
        }

        [Fact]
        public void VoidsGroupByReasonThenItemPortionAndUser()
        {
            var data = new ReportData
            {
                Orders =
                {
                    Line(1, 3, state: enOrderSubState.Void, reason: "Wrong item", item: "Tea", portion: "Large", user: "Bob"),
                    Line(1, 5, state: enOrderSubState.Void, reason: " ", item: "Burger", user: ""),
                    Line(2, 4, state: enOrderSubState.Void, reason: "Wrong item", item: "Tea", portion: "Large", user: "Bob"),
                    Line(2, 9, state: enOrderSubState.Void, reason: "Wrong item", item: "Cake", portion: ""),
                    Line(2, 99, reason: "Wrong item"),
                },
            };

            // Four void lines become three rows: a blank reason becomes No reason given in section
            // 0, ahead of named reasons. The name is the item, then the portion unless it is
            // Normal or empty, then the user or ? when blank; the two Tea Large lines by one user
            // merge into count 2 and 3 + 4 = 7. The live line of 99 is ignored even with a reason.
            var rows = StandardReport.BuildVoids(data);

            Assert.Equal(new[] { ("No reason given|Burger - ?", (decimal?)1, 5m), ("Wrong item|Cake - Ann", 1, 9m), ("Wrong item|Tea Large - Bob", 2, 7m) }, Rows(rows));
            Assert.Equal(new[] { 0, 1, 1 }, rows.Select(r => r.SectionOrder));
        }

        [Fact]
        public void DiscountsLeaveOutEmptyAndVoidedCompliments()
        {
            var data = new ReportData
            {
                ComplimentNames = { [1] = "Staff" },
                Orders = { Line(1, 10, localId: 1), Line(1, 8, localId: 2, state: enOrderSubState.Void) },
                Tickets = { Sale(2, 10), Sale(1, 10) },
                Compliments =
                {
                    new TicketCompliment { TicketId = 1, OrderLocalId = 1, ComplimentId = 1, AppliedQty = 1, AppliedAmount = 2 },
                    new TicketCompliment { TicketId = 1, OrderLocalId = 2, ComplimentId = 1, AppliedQty = 1, AppliedAmount = 8 },
                    new TicketCompliment { TicketId = 2, OrderLocalId = 1, ComplimentId = 1, AppliedQty = 1, AppliedAmount = 0 },
                    new TicketCompliment { TicketId = 2, OrderLocalId = 1, ComplimentId = 4, AppliedQty = 2, AppliedAmount = 4 },
                    new TicketCompliment { TicketId = 9, OrderLocalId = 1, ComplimentId = 1, AppliedQty = 1, AppliedAmount = 1 },
                },
            };

            var rows = StandardReport.BuildDiscounts(data);

            // Ticket 9 is not in the data: counted by compliment, left out by ticket.
            Assert.Equal(new[]
            {
                ("By Compliment|(Deleted compliment)", (decimal?)2, 4m), ("By Compliment|Staff", 2, 3m),
                ("By Ticket|101 Ann", null, 2m), ("By Ticket|102 Ann", null, 4m),
            }, Rows(rows));
        }

        [Fact]
        public void TaxReportSummarisesClosedSalesAndSetsOpenTicketsApart()
        {
            var data = new ReportData
            {
                Orders = { Line(1, 100), Line(2, 50), Line(3, 20) },
                Tickets = { Sale(1, 100, dob: Day.AddDays(1)), Sale(2, 50), Sale(3, 20, closed: false) },
            };

            // Closed tickets 1 and 2 give 150 with tax, 135 before it and 15 tax. By day, ticket
            // 2's tax of 5 falls on its DOB and ticket 1's 10 on the next day, in date order; open
            // ticket 3's 20 is set apart in section 3.
            var rows = StandardReport.BuildTax(data);

            Assert.Equal(new[] { 150m, 0m, 135m, 15m, 150m }, rows.Where(r => r.SectionOrder == 1).Select(r => r.Amount));
            Assert.Equal(new[] { ("VAT by Day|06-May-2024 Mon", (decimal?)1, 5m), ("VAT by Day|07-May-2024 Tue", 1, 10m) }, Rows(rows.Where(r => r.SectionOrder == 2)));
            // Only VAT by day adds up; the summary restates it and the open tickets stay out.
            Assert.Equal(new[] { 1, 1, 1, 1, 1, 3 }, rows.Where(r => !r.InTotal).Select(r => r.SectionOrder));
            Assert.Equal(new[] { ("Not included (still open)|Open tickets", (decimal?)1, 20m) }, Rows(rows.Where(r => r.SectionOrder == 3)));

            // Dropping the only open ticket removes section 3 entirely rather than leaving a zero
            // row.
            data.Tickets.RemoveAt(2);
            Assert.DoesNotContain(StandardReport.BuildTax(data), r => r.SectionOrder == 3);
        }

        /// <summary>
        /// Each row gives the file, its data set names, its parameter names and the row type its
        /// data fields must map to; null lets the loop pick a type per data set by name.
        /// </summary>
        public static TheoryData<string, string, string, Type> Definitions => new TheoryData<string, string, string, Type>
        {
            { "RVSales.rdlc", "DataSetTicket", "pCompanyName pDOBFrom pDOBTo", typeof(Ticket) },
            { "RVSalesItem.rdlc", "DataSetOrder", "pCompanyName pDOBFrom pDOBTo", typeof(Order) },
            { "RVPayment.rdlc", "DataSetPayment", "pCompanyName pDOBFrom pDOBTo", typeof(Payment) },
            { "RVPaymentDetail.rdlc", "DataSetPayment", "pCompanyName pDOBFrom pDOBTo", typeof(Payment) },
            { "RVDailyReport.rdlc", "DataSetPayment DataSetCashPayment DataSetCardPayment DataSetOtherPayment DataSetTicket DataSetOrder DataSetVoidOrder DataSetNormalOrder",
                "pCompanyName pDOBFrom pDOBTo pGuestCount", null },
            { "RVConsumptionReport.rdlc", "DataSetTranDetails", "pCompanyName pDOBFrom pDOBTo", typeof(TranDetailReport) },
            { "RVStandard.rdlc", "DataSetRows", "pTitle pCompanyName pDOBFrom pDOBTo pNameHeader pCountHeader pAmountHeader pTotalLabel pCountTotals", typeof(ReportRow) },
        };

        /// <summary>
        /// The children each element of the 2010/01 report namespace may hold, as far as these files
        /// use them ("!" marks a required one). Body, Width and Page stand in a ReportSection, and
        /// ReportUnitType is the designer's (rd:) element, not the report's.
        /// </summary>
        private static readonly Dictionary<string, string> Children = new Dictionary<string, string>
        {
            ["Report"] = "DataSources DataSets ReportSections! ReportParameters", ["ReportSections"] = "ReportSection!", ["ReportSection"] = "Body! Width! Page!",
            ["Body"] = "ReportItems Height! Style", ["ReportItems"] = "Textbox Tablix", ["CellContents"] = "Textbox",
            ["Page"] = "PageHeight PageWidth LeftMargin RightMargin TopMargin BottomMargin Style",
            ["DataSources"] = "DataSource!", ["DataSource"] = "ConnectionProperties", ["ConnectionProperties"] = "DataProvider! ConnectString!",
            ["DataSets"] = "DataSet!", ["DataSet"] = "Query! Fields", ["Query"] = "DataSourceName! CommandText!", ["Fields"] = "Field!", ["Field"] = "DataField",
            ["ReportParameters"] = "ReportParameter!", ["ReportParameter"] = "DataType! Nullable AllowBlank Prompt",
            ["Textbox"] = "CanGrow Paragraphs! Top Left Height Width Style", ["Paragraphs"] = "Paragraph!", ["Paragraph"] = "TextRuns! Style",
            ["TextRuns"] = "TextRun!", ["TextRun"] = "Value! Style", ["Style"] = "FontSize FontWeight Format PaddingLeft PaddingRight TextAlign",
            ["Tablix"] = "TablixBody! TablixColumnHierarchy! TablixRowHierarchy! DataSetName Top Left Height Width Style",
            ["TablixBody"] = "TablixColumns! TablixRows!", ["TablixColumns"] = "TablixColumn!", ["TablixColumn"] = "Width!", ["TablixRows"] = "TablixRow!",
            ["TablixRow"] = "Height! TablixCells!", ["TablixCells"] = "TablixCell!", ["TablixCell"] = "CellContents",
            ["TablixColumnHierarchy"] = "TablixMembers!", ["TablixRowHierarchy"] = "TablixMembers!", ["TablixMembers"] = "TablixMember!",
            ["TablixMember"] = "Group SortExpressions TablixMembers Visibility KeepWithGroup", ["Visibility"] = "Hidden",
            ["Group"] = "GroupExpressions", ["GroupExpressions"] = "GroupExpression!", ["SortExpressions"] = "SortExpression!", ["SortExpression"] = "Value!",
        };

        /// <summary>
        /// A renderer refuses a file that breaks its declared schema, a parameter the file does not
        /// declare, a declared data set that gets no data and an expression naming a field its data
        /// set lacks, and shows an error for a field its row type lacks.
        /// </summary>
        [Theory]
        [MemberData(nameof(Definitions))]
        public void EachReportDefinitionDeclaresWhatItsViewPasses(string file, string dataSets, string parameters, Type rowType)
        {
            var report = XDocument.Load(ReportFiles.PathOf(file)).Root;
            XNamespace ns = report.Name.Namespace;
            Assert.Equal("http://schemas.microsoft.com/sqlserver/reporting/2010/01/reportdefinition", ns.NamespaceName);
            // Only elements with a child in the report namespace are checked, so leaf values and
            // designer elements are skipped. An element missing from Children throws
            // KeyNotFoundException, so a new container element needs an entry there.
            foreach (var e in report.DescendantsAndSelf().Where(e => e.Elements().Any(c => c.Name.Namespace == ns)))
            {
                var allowed = Children[e.Name.LocalName].Split(' ');
                // Children may come in any order and any number; only their names are checked,
                // with the required marker stripped.
                Assert.All(e.Elements().Where(c => c.Name.Namespace == ns), c => Assert.Contains(c.Name.LocalName, allowed.Select(a => a.TrimEnd('!'))));
                Assert.All(allowed.Where(a => a.EndsWith("!")), a => Assert.NotNull(e.Element(ns + a.TrimEnd('!'))));
            }

            var sets = report.Descendants(ns + "DataSet").ToList();
            // Both lists are sorted before comparing, so file order does not matter but a missing,
            // extra or duplicated name fails.
            Assert.Equal(dataSets.Split(' ').OrderBy(x => x), sets.Select(s => (string)s.Attribute("Name")).OrderBy(x => x));
            Assert.Equal(parameters.Split(' ').OrderBy(x => x), report.Descendants(ns + "ReportParameter").Select(p => (string)p.Attribute("Name")).OrderBy(x => x));
            foreach (var set in sets)
            {
                // With no fixed row type, a name holding Payment maps to Payment, else one holding
                // Order to Order, else Ticket; DataSetCashPayment is Payment and DataSetVoidOrder
                // is Order.
                var type = rowType ?? (((string)set.Attribute("Name")).Contains("Payment") ? typeof(Payment) : ((string)set.Attribute("Name")).Contains("Order") ? typeof(Order) : typeof(Ticket));
                // GetProperty by name finds only public properties, matched by exact case.
                Assert.All(set.Descendants(ns + "DataField"), f => Assert.NotNull(type.GetProperty(f.Value)));
            }
            foreach (var tablix in report.Descendants(ns + "Tablix"))
            {
                // Single fails if the tablix's DataSetName matches no data set or several. The
                // regex then scans the whole tablix XML, so every Fields!Name reference must be a
                // declared Field of that set.
                var fields = sets.Single(s => (string)s.Attribute("Name") == (string)tablix.Element(ns + "DataSetName")).Descendants(ns + "Field").Select(f => (string)f.Attribute("Name"));
                Assert.All(Regex.Matches(tablix.ToString(), @"Fields!(\w+)").Cast<Match>(), m => Assert.Contains(m.Groups[1].Value, fields));
            }
            // End of day writes a consumption line's cost in Cost and leaves its Amount 0.
            if (file == "RVConsumptionReport.rdlc")
                Assert.Equal(new[] { "=Fields!Cost.Value", "=Sum(Fields!Cost.Value)" }, report.Descendants(ns + "Value").Select(v => v.Value).Where(v => v.Contains("Fields!Amount") || v.Contains("Fields!Cost")));
        }
    }
}
