/*
 * Drives the Setup rules without a database, calling static helpers such as CustomerRules, Choice
 * and ModifierSlot directly and the view models' hooks through nested subclasses that only forward
 * the call. Validate returns a message for the user or null when the item passes, BeforeSave
 * changes the item in place, and BeforeDelete refuses by throwing SetupRuleException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalmeVia.SetupModule;
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Clients;
using EvvaTra.Domain.Models.CompsPromo;
using EvvaTra.Domain.Models.Employees;
using EvvaTra.Domain.Models.Menu;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.MyEnums;
using Public_Lib;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// The Setup pages' rules that decide before the database is asked: customer rules, choice
    /// lists, modifier slots, and the view models' checks and save defaults (reached through
    /// small subclasses, since they are protected).
    /// </summary>
    public class SetupTests
    {
        [Theory]
        [InlineData("300000000000003", true)]
        [InlineData("30000000000003", false)]
        [InlineData("3000000000000003", false)]
        [InlineData("400000000000003", false)]
        [InlineData("300000000000004", false)]
        [InlineData("3000000A0000003", false)]
        public void VatNumberIsFifteenDigitsStartingAndEndingWithThree(string trn, bool valid)
        {
            // Each failing row breaks one rule: 14 digits, 16 digits, a leading 4, a trailing 4,
            // or a letter among the 15 characters.
            Assert.Equal(valid, CustomerRules.IsValidVatNumber(trn));
        }

        [Fact]
        public void NormalizeMakesACustomerWithTrimmedTextAndEmptyOptionalFields()
        {
            var client = new Client { ClientType = enClientType.Vendor, Name = " Sara ", ContactNumber = " 0500 ", TRN = " 300000000000003 " };

            // Normalize forces the type to Customer whatever it was, trims the filled fields and
            // turns the unset Address, Email and Identity into empty strings.
            CustomerRules.Normalize(client);

            Assert.Equal(enClientType.Customer, client.ClientType);
            Assert.Equal(new[] { "Sara", "0500", "300000000000003", "", "", "" },
                new[] { client.Name, client.ContactNumber, client.TRN, client.Address, client.Email, client.Identity });
        }

        [Theory]
        [InlineData(" ", "0500", "Enter the customer's name.")]
        [InlineData("Sara", " ", "Enter a phone number (the POS finds customers by phone).")]
        public void CustomerNeedsANameAndAPhoneBeforeTheDatabaseIsAsked(string name, string phone, string message)
        {
            // A name or phone of only spaces counts as missing; the second row has a valid name,
            // so it reaches the phone check.
            Assert.Equal(message, CustomerRules.Validate(null, new Client { Name = name, ContactNumber = phone }));
        }

        [Fact]
        public void ChoicesLeadWithTheNoneRowAndKeepTheSourceOrder()
        {
            // The none row has a null Id and takes the given label, and the source keeps its order
            // 7, 3 rather than being sorted. Without a label it reads "(none)", and an empty
            // source still gives that one row.
            var choices = Choice.WithNone(new[] { 7, 3 }, x => x, x => "No. " + x, "(all)");

            Assert.Equal(new int?[] { null, 7, 3 }, choices.Select(x => x.Id));
            Assert.Equal(new[] { "(all)", "No. 7", "No. 3" }, choices.Select(x => x.Name));
            Assert.Equal("(none)", Choice.WithNone(new int[0], x => x, x => "").Single().Name);
        }

        [Fact]
        public void ARebuiltChoiceListStillHoldsThePickedChoice()
        {
            // The lists are rebuilt with new objects; a combo keeps its pick only if the new list holds an equal one.
            var picked = Choice.WithNone(new[] { 7, 3 }, x => x, x => "No. " + x)[2];
            var pickedCategory = new CategoryChoice { Id = 4, Name = "Drinks" };

            // picked is the choice for 3 (index 2, after the none row and 7), so a fresh list
            // built from 3 alone still holds an equal one.
            Assert.Contains(picked, Choice.WithNone(new[] { 3 }, x => x, x => "No. " + x));
            Assert.Contains(pickedCategory, new[] { new CategoryChoice { Id = null }, new CategoryChoice { Id = 4, Name = "Drinks" } });
            // Equality and hashing go by Id alone: the two Id 3 choices match despite different
            // names, and the two empty ones match each other, leaving 2 entries; CategoryChoice
            // behaves the same.
            Assert.Equal(2, new HashSet<Choice> { picked, new Choice { Id = 3 }, new Choice(), new Choice() }.Count);
            Assert.Equal(2, new HashSet<CategoryChoice> { pickedCategory, new CategoryChoice { Id = 4 }, new CategoryChoice(), new CategoryChoice() }.Count);
        }

        [Fact]
        public void ModifierSlotsMapOneToNineAndAnyOtherNumberToTheNinth()
        {
            var portion = new MenuItemPortion();
            var raised = new List<string>();
            var first = new ModifierSlot(portion, 1);
            // Subscribed before the loop, yet the list ends with a single GroupId event: the
            // loop's slots are separate objects, and neither their writes nor Set notify this one.
            first.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Slot n writes ModifierGroupIdn, here n × 10; slot 1 is then overwritten with 11, and
            // number 10 falls to slot 9, replacing 90 with 99. Reading number 0 also lands on slot
            // 9.
            for (int n = 1; n <= 9; n++) new ModifierSlot(portion, n).GroupId = n * 10;
            first.GroupId = 11;
            ModifierSlot.Set(portion, 10, 99);

            Assert.Equal(new[] { 11, 20, 30, 40, 50, 60, 70, 80, 99 }, new[] { portion.ModifierGroupId1, portion.ModifierGroupId2,
                portion.ModifierGroupId3, portion.ModifierGroupId4, portion.ModifierGroupId5, portion.ModifierGroupId6,
                portion.ModifierGroupId7, portion.ModifierGroupId8, portion.ModifierGroupId9 });
            Assert.Equal(99, ModifierSlot.Get(portion, 0));
            Assert.Equal(new[] { "GroupId" }, raised);
        }

        [Fact]
        public void TickingAnEligibleGroupAddsThePortionOnceAndUntickingRemovesIt()
        {
            var group = new EligibleItemGroup { Name = "Drinks" };
            var portion = new MenuItemPortion();
            var choice = new EligibleChoice(group, portion);

            // Setting true twice still leaves a single entry in the portion's EligibleItemGroups.
            choice.IsChecked = true;
            choice.IsChecked = true;
            Assert.Single(portion.EligibleItemGroups);
            choice.IsChecked = false;
            Assert.Empty(portion.EligibleItemGroups);
        }

        private class Tables : TablesViewModel
        {
            /// <summary>
            /// Forwards to the protected hooks so the tests can call them.
            /// </summary>
            public void Save(Entity item) { BeforeSave(item, true); }
            public void Delete(Entity item) { BeforeDelete(item); }
        }

        [Fact]
        public void SavingATableForcesTheTableKindAndFillsItsNames()
        {
            // A Room is saved as a Table, the name trimmed, the blank alternate name copied from
            // it and the empty fore colour set to Blue.
            var table = new Entity { EntityType = enEntityType.Room, Name = " T1 ", AlternateName = " ", ForeColor = "" };

            new Tables().Save(table);

            Assert.Equal(enEntityType.Table, table.EntityType);
            Assert.Equal(new[] { "T1", "T1", "Blue" }, new[] { table.Name, table.AlternateName, table.ForeColor });
        }

        [Fact]
        public void AnOpenTableIsNotDeleted()
        {
            // An opened table makes BeforeDelete throw SetupRuleException instead of returning, so
            // the delete stops there.
            var ex = Assert.Throws<SetupRuleException>(() => new Tables().Delete(new Entity { Name = "T1", Opened = true }));
            Assert.Contains("open on a terminal", ex.Message);
        }

        private class Layouts : TableLayoutsViewModel
        {
            public string Check(EntityLayout item) { return Validate(item); }
            public void Save(EntityLayout item) { BeforeSave(item, true); }
        }

        [Fact]
        public void ALayoutNeedsANameACentreAndTheEntityItsTypeSendsOrdersTo()
        {
            var layouts = new Layouts();
            // Revenue center 0 counts as not chosen; quick-service and delivery layouts without
            // their entity id fail, and table service needs neither.
            Func<enEntityLayoutType, string, int?, string> check = (type, name, rc) =>
                layouts.Check(new EntityLayout { EntityLayoutType = type, Name = name, RevenueCenterId = rc });

            Assert.Equal("Enter a name.", check(enEntityLayoutType.TableService, " ", 1));
            Assert.Equal("Select a revenue center.", check(enEntityLayoutType.TableService, "Hall", 0));
            Assert.StartsWith("A quick-service layout needs", check(enEntityLayoutType.QuickService, "Bar", 1));
            Assert.StartsWith("A delivery layout needs", check(enEntityLayoutType.Delivery, "Online", 1));
            Assert.Null(check(enEntityLayoutType.TableService, "Hall", 1));
        }

        [Fact]
        public void SavingALayoutDropsTheOtherTypesEntity()
        {
            // The layout is quick service, so QsEntityId 4 stays and DeliveryEntityId 5 is
            // cleared; the trimmed name also fills AlternateName, and the unset back colour
            // becomes WhiteSmoke.
            var layout = new EntityLayout { EntityLayoutType = enEntityLayoutType.QuickService, Name = " Bar ", QsEntityId = 4, DeliveryEntityId = 5 };

            new Layouts().Save(layout);

            Assert.Equal((4, (int?)null), (layout.QsEntityId.Value, layout.DeliveryEntityId));
            Assert.Equal(new[] { "Bar", "Bar", "WhiteSmoke" }, new[] { layout.Name, layout.AlternateName, layout.BackColor });
        }

        private class Categories : MenuCategoriesViewModel
        {
            public string Check(ScreenMenuCategory item) { return Validate(item); }
            public void Save(ScreenMenuCategory item) { BeforeSave(item, true); }
        }

        [Fact]
        public void MenuCategorySizesAreChecked()
        {
            var categories = new Categories();
            Func<Action<ScreenMenuCategory>, string> check = change =>
            {
                // The base category passes with MainButtonHeight 0; each case below changes one
                // value to one that is refused: 13 columns, an item button of 19, a category
                // button of 301 and font size 73.
                var item = new ScreenMenuCategory { Name = "Drinks", ScreenMenuId = 1, ColumnCount = 4, MenuItemButtonHeight = 60, MainButtonHeight = 0 };
                change(item);
                return categories.Check(item);
            };

            Assert.Null(check(x => { }));
            Assert.StartsWith("Item columns", check(x => x.ColumnCount = 13));
            Assert.StartsWith("Item button height", check(x => x.MenuItemButtonHeight = 19));
            Assert.StartsWith("Category button height", check(x => x.MainButtonHeight = 301));
            Assert.StartsWith("Font sizes", check(x => x.MenuItemFontSize = 73));
        }

        [Fact]
        public void SavingAMenuCategoryFillsButtonTextAndColoursFromEachOther()
        {
            // Both button texts come from the trimmed name, the active back colour copies the back
            // colour Red, unset colours take Black and Ivory, and an empty image path becomes
            // null.
            var category = new ScreenMenuCategory { Name = " Drinks ", LocalButtonText = "", MainButtonBackColor = "Red", ImagePath = "" };

            new Categories().Save(category);

            Assert.Equal(new[] { "Drinks", "Drinks", "Drinks", "Red", "Black", "Black", "Ivory" },
                new[] { category.Name, category.ButtonText, category.LocalButtonText, category.MainButtonActiveBackColor,
                    category.MainButtonForeColor, category.MainButtonActiveForeColor, category.MenuItemButtonBackColor });
            Assert.Null(category.ImagePath);
        }

        private class Taxes : TaxTemplatesViewModel
        {
            public string Check(TaxTemplate item) { return Validate(item); }
            public void Save(TaxTemplate item) { BeforeSave(item, true); }
        }

        [Fact]
        public void TaxRateStaysWithinZeroToHundredAndIsZeroWithoutTax()
        {
            var taxes = new Taxes();
            // Rates of 100.5 and -1 are both refused.
            Assert.StartsWith("Tax rate must be", taxes.Check(new TaxTemplate { Name = "VAT", TaxRate = 100.5m }));
            Assert.StartsWith("Tax rate must be", taxes.Check(new TaxTemplate { Name = "VAT", TaxRate = -1 }));

            var none = new TaxTemplate { Name = " Free ", TaxType = enTaxType.NoTax, TaxRate = 15 };
            // With NoTax the rate of 15 is saved as 0.
            taxes.Save(none);
            Assert.Equal(0, none.TaxRate);
        }

        private class Accounts : AccountsViewModel { public string Check(Account item) { return Validate(item); } }
        private class PaymentModes : PaymentModesViewModel { public string Check(PaymentMode item) { return Validate(item); } }
        private class Events : AppEventsViewModel { public string Check(AppEvent item) { return Validate(item); } }

        [Fact]
        public void RequiredFieldsAreAskedForBeforeTheDatabase()
        {
            var accounts = new Accounts();
            Assert.Equal("Enter an account code.", accounts.Check(new Account { AccName = "Cash" }));
            Assert.Equal("Enter an account name.", accounts.Check(new Account { AccCode = "100" }));
            // A code and name with the type left at its default still fail, so the default account
            // type counts as unchosen.
            Assert.Equal("Select an account type.", accounts.Check(new Account { AccCode = "100", AccName = "Cash" }));
            // A payment mode's font size of 73 is refused, as a category's is.
            Assert.StartsWith("Font size", new PaymentModes().Check(new PaymentMode { Name = "Card", FontSize = 73 }));
            var events = new Events();
            // An event needs both a name and an action id; given both, it passes.
            Assert.Equal("Enter a name.", events.Check(new AppEvent { AppActionId = 1 }));
            Assert.StartsWith("Select the action", events.Check(new AppEvent { Name = "Open" }));
            Assert.Null(events.Check(new AppEvent { Name = "Open", AppActionId = 1 }));
        }

        private class Actions : AppActionsViewModel { public void Save(AppAction item) { BeforeSave(item, true); } }
        private class Promotions : PromotionsViewModel { public void Save(Promotion item) { BeforeSave(item, true); } }

        [Fact]
        public void SavingKeepsOnlyWhatTheChosenTypeUses()
        {
            var print = new AppAction { Name = "Print", Type = enActionType.ExecutePrintJob, PrintJobId = 2 };
            var other = new AppAction { Name = " Other ", Type = enActionType.CloseTicket, PrintJobId = 2 };
            var actions = new Actions();
            // A print-job action keeps its PrintJobId, while any other type, here CloseTicket, has
            // it set to null.
            actions.Save(print);
            actions.Save(other);
            Assert.Equal(2, print.PrintJobId);
            Assert.Null(other.PrintJobId);

            var promotion = new Promotion { Name = " Two for one ", PromotionType = enPromotionType.Combo };
            // Saving turns a Combo promotion into BxGx and fills AltName from the trimmed name.
            new Promotions().Save(promotion);
            Assert.Equal((enPromotionType.BxGx, "Two for one", "Two for one"), (promotion.PromotionType, promotion.Name, promotion.AltName));
        }

        private class Employees : EmployeesViewModel { public void Save(Employee item) { BeforeSave(item, false); } }

        [Fact]
        public void ATypedPinIsStoredEncryptedAndAnEmptyOneKeepsTheOld()
        {
            // The PIN typed on the view model is trimmed, encrypted with the short cipher into
            // LoginPIN and then cleared to empty, so the second save sees no new PIN and leaves
            // the stored value alone.
            var employees = new Employees { NewPin = " 1234 " };
            var employee = new Employee { Code = " 7 ", Name = "Ali", LoginPIN = "old" };

            employees.Save(employee);
            Assert.Equal("1234", new Class_StringCipher().DecryptShort(employee.LoginPIN));
            Assert.Equal("", employees.NewPin);

            string stored = employee.LoginPIN;
            employees.Save(employee);
            Assert.Equal(stored, employee.LoginPIN);
        }

        /// <summary>
        /// Exposes the protected static GetInnermostMessage inherited by this view model.
        /// </summary>
        private class Master : TicketTypesViewModel { public static string Message(Exception ex) { return GetInnermostMessage(ex); } }

        [Fact]
        public void ErrorsShowTheirInnermostMessage()
        {
            // Three levels deep: the message of the last InnerException in the chain is returned,
            // not the outer or middle one.
            var ex = new InvalidOperationException("outer", new Exception("middle", new Exception("the real cause")));
            Assert.Equal("the real cause", Master.Message(ex));
        }
    }
}
