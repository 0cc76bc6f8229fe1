/*
 * Tests domain calculations that depend only on their arguments and on StaticData: an item's tax
 * by its template, ticket totals, splitting and merging an order, which sales are reportable,
 * closing an empty ticket, modifier group minimums, the master password, and RunQueryAsync
 * dropping a replaced result. StaticData is static, so the tests fill it before they act. xUnit
 * makes a new instance for each test and disposes it afterwards, so Dispose clears StaticData
 * between tests. xUnit runs the tests of one class one after another, so they never share
 * StaticData at the same moment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using EvvaTra.Domain;
using EvvaTra.Domain.Actions;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Ticket;
using EvvaTra.MyEnums;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// The domain's rules that compute from their input alone. StaticData is shared, so these
    /// tests stay in one class (run one after another) and drop it after each.
    /// </summary>
    public class DomainRulesTests : IDisposable
    {
        /// <summary>
        /// xUnit calls this after each test, so no tax template or modifier group carries over into
        /// the next test.
        /// </summary>
        public void Dispose()
        {
            StaticData.Clear();
        }

        private static void SetItemTax(int menuItemId, enTaxType type, decimal rate)
        {
            // Templates are keyed by menu item id. The template's Id reuses that id and its Name
            // is the enum's name.
            StaticData.itemTaxTemplates[menuItemId] = new TaxTemplate { Id = menuItemId, Name = type.ToString(), TaxType = type, TaxRate = rate };
        }

        /// <summary>
        /// With a 15 percent rate, Inclusive 115 splits into 100 plus 15, and Exclusive 100 adds 15
        /// to make 115. NoTax gives 0 tax even though the rate is 15.
        /// </summary>
        [Theory]
        [InlineData(enTaxType.Inclusive, 115, 100, 15, 115)]
        [InlineData(enTaxType.Exclusive, 100, 100, 15, 115)]
        [InlineData(enTaxType.NoTax, 50, 50, 0, 50)]
        public void TaxOfAnItemFollowsItsTemplate(enTaxType type, decimal amount, decimal before, decimal tax, decimal after)
        {
            SetItemTax(4, type, 15);

            var taxObject = StaticFunctions.GetTaxOfItem(4, amount);

            Assert.Equal(new[] { before, tax, after }, new[] { taxObject.AmountBeforeTax, taxObject.TaxAmount, taxObject.AmountAfterTax });
            Assert.Equal(type, taxObject.TaxType);
        }

        [Fact]
        public void CalculateTotalsPricesLinesWithModifiersCompsAndTaxAndLeavesVoidsOut()
        {
            SetItemTax(1, enTaxType.Inclusive, 15);
            SetItemTax(2, enTaxType.Exclusive, 15);
            // Item 3 has a null template, so its 0.333 is expected to count as untaxed in every
            // total.
            StaticData.itemTaxTemplates[3] = null;
            var ticket = new Ticket();
            // The modifier's 10 plus its child's 5 gives a ModifierPrice of 15. Neither the
            // parent's quantity of 3 nor the child's quantity multiplies it.
            var modifier = new OrderModifier { Price = 10, Quantity = 3 };
            modifier.ChildOrdereModifiers.Add(new OrderModifier { Price = 5, Quantity = 1 });
            // Price is 100 + 15 = 115 and Amount is 115 × 2 = 230. Inclusive tax then applies to
            // the amount after discount.
            var burger = new Order { LocalId = 1, MenuItemId = 1, OrderPrice = 100, Quantity = 2, OrderSubStates = enOrderSubState.Normal };
            burger.OrderModifiers.Add(modifier);
            ticket.Orders.Add(burger);
            ticket.Orders.Add(new Order { LocalId = 2, MenuItemId = 2, OrderPrice = 10, Quantity = 1, OrderSubStates = enOrderSubState.Normal });
            ticket.Orders.Add(new Order { LocalId = 3, MenuItemId = 3, OrderPrice = 0.333m, Quantity = 1, OrderSubStates = enOrderSubState.Normal });
            // The void line keeps its preset Amount of 7 and its OrderPrice of 999 is not used.
            // Its comp of 50 is left out of TotalDiscount.
            ticket.Orders.Add(new Order { LocalId = 4, MenuItemId = 1, OrderPrice = 999, Quantity = 1, Amount = 7, OrderSubStates = enOrderSubState.Void });
            ticket.TicketCompliments.Add(new TicketCompliment { OrderLocalId = 1, AppliedAmount = 20 });
            ticket.TicketCompliments.Add(new TicketCompliment { OrderLocalId = 1, AppliedAmount = 3 });
            ticket.TicketCompliments.Add(new TicketCompliment { OrderLocalId = 4, AppliedAmount = 50 });
            ticket.Payments.Add(new Payment { Amount = 100 });

            new ActionTickets().CalculateTotals(ticket);

            // Modifier prices at every depth count once, whatever their quantity.
            Assert.Equal(new[] { 15m, 115m, 230m, 23m, 207m }, new[] { burger.ModifierPrice, burger.Price, burger.Amount, burger.Discount, burger.AmountAfterDiscount });
            // Inclusive 15 percent tax on 207 splits it into 207 / 1.15 = 180 plus 27.
            Assert.Equal(new[] { 180m, 27m, 207m }, new[] { burger.AmountWithoutTax, burger.Tax, burger.AmountWithTax });
            Assert.Equal(7m, ticket.Orders.Last().Amount);
            // TotalAmount comes before discounts and leaves out voids: 230 + 10 + 0.333 = 240.333.
            Assert.Equal(240.333m, ticket.TotalAmount);
            Assert.Equal(23m, ticket.TotalDiscount);
            // Tax is 27 on the burger plus 1.5, which is 15 percent on the exclusive 10. Item 3
            // adds no tax.
            Assert.Equal(28.5m, ticket.TotalTax);
            // Only the total with tax is rounded: 207 + 11.5 + 0.333.
            Assert.Equal(218.83m, ticket.TotalWithTax);
            Assert.Equal(100m, ticket.TotalPaid);
            // RemainingAmount is 218.83 − 100.
            Assert.Equal(118.83m, ticket.RemainingAmount);

            ticket.Orders.Clear();
            // The 100 payment is still in Payments, yet with no orders the test expects TotalPaid
            // and RemainingAmount to be 0 too.
            new ActionTickets().CalculateTotals(ticket);
            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { ticket.TotalWithTax, ticket.TotalPaid, ticket.RemainingAmount });
        }

        [Fact]
        public void SplitOrderCarvesAShareOffAndMergeSplitOrderPutsItBack()
        {
            var child = new OrderModifier { Quantity = 1 };
            var modifier = new OrderModifier { Quantity = 5 };
            modifier.ChildOrdereModifiers.Add(child);
            var source = new Order { Quantity = 2, Amount = 10, AmountWithTax = 11.5m };
            source.OrderModifiers.Add(modifier);

            // One of two units is split off. The part's Amount is 10 × 1 / 2 = 5 and its
            // AmountWithTax is 11.5 / 2 = 5.75. The source's Amount stays 10 and only its Quantity
            // drops.
            Order part = ActionTickets.SplitOrder(source, 1);

            Assert.Equal(new[] { 1m, 1m, 5m, 5.75m, 10m }, new[] { part.Quantity, source.Quantity, part.Amount, part.AmountWithTax, source.Amount });
            // Modifier shares round away from zero: 2.5 gives 3 and 0.5 gives 1.
            OrderModifier partModifier = part.OrderModifiers.Single();
            // The source's modifiers keep the rest, so 3 + 2 still makes 5 and 1 + 0 still makes
            // 1.
            Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { partModifier.Quantity, modifier.Quantity, partModifier.ChildOrdereModifiers.Single().Quantity, child.Quantity });
            // 10 / 3 rounds to two places, giving 3.33. A zero quantity gives 0 rather than
            // dividing by zero.
            Assert.Equal(3.33m, ActionTickets.SplitOrder(new Order { Quantity = 3, Amount = 10 }, 1).Amount);
            Assert.Equal(0m, ActionTickets.SplitOrder(new Order { Quantity = 0, Amount = 10 }, 1).Amount);

            // Merging adds the part's quantities back onto the source and its modifiers at every
            // depth.
            ActionTickets.MergeSplitOrder(source, part);

            Assert.Equal(new[] { 2, 5, 1 }, new[] { (int)source.Quantity, modifier.Quantity, child.Quantity });
        }

        [Fact]
        public void OnlyAClosedSaleWithValueAndALiveLineIsReportable()
        {
            // A local helper builds a ticket with the given closed flag, total with tax and line
            // states.
            Ticket Sale(bool closed, decimal total, params enOrderSubState[] lines)
            {
                var ticket = new Ticket { IsClosed = closed, TotalWithTax = total };
                foreach (var line in lines) ticket.Orders.Add(new Order { OrderSubStates = line });
                return ticket;
            }

            // One live line is enough, even beside a void line.
            Assert.True(ActionTickets.IsReportableSale(Sale(true, 10, enOrderSubState.Void, enOrderSubState.Normal)));
            Assert.False(ActionTickets.IsReportableSale(Sale(false, 10, enOrderSubState.Normal)));
            Assert.False(ActionTickets.IsReportableSale(Sale(true, 0, enOrderSubState.Normal)));
            Assert.False(ActionTickets.IsReportableSale(Sale(true, 10, enOrderSubState.Void)));
            // Null gives false rather than an exception.
            Assert.False(ActionTickets.IsReportableSale(null));
        }

        [Fact]
        public void AnEmptyTicketClosesWithZeroTotalsAndKeepsItsVoucherUntilCleared()
        {
            var ticket = new Ticket { TotalAmount = 5, TotalWithTax = 5.75m, RemainingAmount = 5.75m, IsLocked = true, CurrentTerminalId = 3, VchNo = 7, FullVchNo = "S-7" };

            // All three totals become 0 and the ticket becomes fully paid, closed, unlocked and
            // freed from terminal 3. The voucher number survives this call.
            ActionTickets.CloseEmptyTicket(ticket);

            Assert.Equal(new[] { 0m, 0m, 0m }, new[] { ticket.TotalAmount, ticket.TotalWithTax, ticket.RemainingAmount });
            Assert.Equal(enTicketPaymentState.FullyPaid, ticket.TicketPaymentStates);
            Assert.True(ticket.IsClosed && !ticket.IsLocked && ticket.CurrentTerminalId == 0);
            Assert.Equal(7, ticket.VchNo);

            // Clearing the voucher number is a separate step from closing the ticket.
            ActionTickets.ClearVoucherNumber(ticket);

            Assert.Equal(0, ticket.VchNo);
            Assert.Null(ticket.FullVchNo);
        }

        [Fact]
        public void APortionIsFullyModifiedWhenEachOfItsGroupsHasItsMinimum()
        {
            // Minimums are looked up by group id in StaticData.modifierGroups: group 1 needs 2 and
            // group 2 needs 0.
            StaticData.modifierGroups = new List<ModifierGroup> { new ModifierGroup { Id = 1, Min = 2 }, new ModifierGroup { Id = 2, Min = 0 } };
            var actions = new ActionTickets();
            // The portion names groups 2, −1 and 1 in three of its slots. Only group 1 has a
            // minimum above zero, and −1 matches no group in the list.
            var portion = new MenuItemPortion { ModifierGroupId1 = 2, ModifierGroupId5 = -1, ModifierGroupId9 = 1 };
            var one = new OrderModifier { ModifierGroupId = 1, Quantity = 1 };

            // The quantities of group 1's modifiers are counted: 1 falls short of 2, and two
            // modifiers of 1 each reach it.
            Assert.False(actions.IsMinimumModified(portion, new List<OrderModifier> { one }));
            Assert.True(actions.IsMinimumModified(portion, new List<OrderModifier> { one, new OrderModifier { ModifierGroupId = 1, Quantity = 1 } }));
            // A null list is expected to pass, even though group 1 needs two.
            Assert.True(actions.IsMinimumModified(portion, null));
            // A group that is not in the list passes.
            Assert.True(actions.IsMinimumModified(new MenuItemPortion { ModifierGroupId3 = 99 }, new List<OrderModifier>()));
        }

        [Fact]
        public void TheMasterPasswordIsTodaysDateAsEightDigits()
        {
            // Only today's local date, written as yyyyMMdd with invariant digits, is accepted.
            // Yesterday, an empty string and null are refused.
            Assert.True(StaticFunctions.IsMasterLoggin(DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
            Assert.False(StaticFunctions.IsMasterLoggin(DateTime.Today.AddDays(-1).ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
            Assert.False(StaticFunctions.IsMasterLoggin(""));
            Assert.False(StaticFunctions.IsMasterLoggin(null));
        }

        [Fact]
        public void RunQueryAsyncDropsAResultThatANewerQueryOfTheSameTagReplaced()
        {
            // Only the tag ties the two queries together. Each query gives the work, a result
            // callback, an error callback and the tag.
            using (var db = new DataContext())
            using (var firstStarted = new ManualResetEventSlim())
            using (var releaseFirst = new ManualResetEventSlim())
            using (var done = new ManualResetEventSlim())
            {
                var results = new List<int>();
                // The first query signals that it has started and then blocks. This guarantees the
                // second query with the same tag is queued while the first is still running.
                db.RunQueryAsync(() => { firstStarted.Set(); releaseFirst.Wait(); return 1; }, r => results.Add(r), e => { }, "tickets");
                firstStarted.Wait();
                db.RunQueryAsync(() => 2, r => { results.Add(r); done.Set(); }, e => { }, "tickets");
                // The first query is released only after the second has been queued. Its result of
                // 1 must then be dropped as replaced.
                releaseFirst.Set();

                // The test waits up to 5 seconds for the second result and expects only 2 to have
                // arrived.
                Assert.True(done.Wait(5000));
                Assert.Equal(new[] { 2 }, results);
            }
        }
    }
}
