using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using CalmeVia.CustomerModule;
using EvvaTra.Domain.Models.Clients;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// The cashier's customer picker rules that run without WPF and the database: its search filter,
    /// the new customer prefilled from the search, and what counts as an edit. The view model is made
    /// without its constructor, which loads the customers from the database into a WPF view.
    /// </summary>
    public class CashierTests
    {
        private static CustomerPickerViewModel Picker(string search, params Client[] loaded)
        {
            var vm = (CustomerPickerViewModel)RuntimeHelpers.GetUninitializedObject(typeof(CustomerPickerViewModel));
            Set(vm, "_searchText", search);
            Set(vm, "_all", new List<Client>(loaded));
            return vm;
        }

        private static void Set(object o, string field, object value) =>
            typeof(CustomerPickerViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);

        private static bool Call(CustomerPickerViewModel vm, string method, params object[] args) =>
            (bool)typeof(CustomerPickerViewModel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, args);

        private static readonly Client Ali = new Client { Id = 7, Name = "Ali Hassan", ContactNumber = "+966 (55) 123-4567", Address = "Street 12, Riyadh", TRN = "300012345600003" };

        [Fact]
        public void SearchMatchesPhoneDigitsOnlyFromThreeDigitsElseText()
        {
            Assert.True(Call(Picker(null), "Matches", Ali));
            Assert.True(Call(Picker("  "), "Matches", Ali));
            // Three digits or more, with only spaces, + and - beside them, search the phone's digits.
            Assert.True(Call(Picker("+966 55"), "Matches", Ali));
            Assert.True(Call(Picker("551-23"), "Matches", Ali));
            Assert.False(Call(Picker("3000"), "Matches", Ali));
            // Fewer digits, or digits with letters, are plain text: name, phone, address or TRN.
            Assert.True(Call(Picker("12"), "Matches", Ali));
            Assert.True(Call(Picker("street 12"), "Matches", Ali));
            Assert.True(Call(Picker("hASSan"), "Matches", Ali));
            Assert.False(Call(Picker("Omar"), "Matches", Ali));
            Assert.False(Call(Picker("x"), "Matches", new Client { Name = null, ContactNumber = null }));
        }

        [Fact]
        public void NewCustomerTakesTheSearchAsPhoneOrName()
        {
            var vm = Picker(" +1 555 ");
            vm.StartNew();
            Assert.Equal("+1 555", vm.Editing.ContactNumber);
            Assert.Equal("", vm.Editing.Name);
            Assert.True(vm.IsEditingNew);
            Assert.Equal("NEW CUSTOMER", vm.EditorTitle);
            Assert.Equal("SAVE AND USE", vm.ChooseText);

            vm = Picker("5");
            vm.StartNew();
            Assert.Equal("5", vm.Editing.ContactNumber);

            vm = Picker("Sara 2");
            vm.StartNew();
            Assert.Equal("Sara 2", vm.Editing.Name);
            Assert.Equal("", vm.Editing.ContactNumber);
        }

        [Fact]
        public void AnEditCountsOnlyWhenAFieldReallyChanged()
        {
            var stored = new Client { Id = 3, Name = "Mona", ContactNumber = "0501234567", Email = null, TRN = "" };
            var vm = Picker(null, stored);
            Assert.False(Call(vm, "HasChanges"));

            // The editor holds a copy; null and "" are the same value.
            typeof(CustomerPickerViewModel).GetProperty("Editing").SetValue(vm, new Client { Id = 3, Name = "Mona", ContactNumber = "0501234567", Email = "", TRN = null });
            Assert.False(Call(vm, "HasChanges"));
            // The identity is an editor field too: changing only it must still be saved on choose.
            vm.Editing.Identity = "1012345678";
            Assert.True(Call(vm, "HasChanges"));
            vm.Editing.Identity = "";
            vm.Editing.Address = "Jeddah";
            Assert.True(Call(vm, "HasChanges"));

            // A customer gone from the list, or a new one, always counts as changed.
            typeof(CustomerPickerViewModel).GetProperty("Editing").SetValue(vm, new Client { Id = 9, Name = "Mona" });
            Assert.True(Call(vm, "HasChanges"));
            vm.StartNew();
            Assert.True(Call(vm, "HasChanges"));
        }
    }
}
