/*
 * Seeds default reference rows: one company, seventeen account types, sixteen transaction types
 * and a Cashier order source. Each step checks its own table and adds rows only when that table
 * holds none. A table with any existing row is left untouched, so running this again adds nothing.
 * The private steps only stage rows on the shared context, and InsertDefaultRecords commits them
 * all with one SaveChanges at the end.
 */
using EvvaTra.Domain.Models.Accounts;
using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Models.Trans;
using System.Collections.Generic;
using System.Linq;

namespace EvvaTra.Domain.Lib
{
    public class Initilize
    {
        /// <summary>
        /// One context per instance, shared by every seeding step, so the single SaveChanges in
        /// InsertDefaultRecords persists whatever the steps staged.
        /// </summary>
        DataContext db = new DataContext();

        /// <summary>
        /// If SaveChanges fails, none of the staged rows reach the database, and they stay staged
        /// in this context's change tracker.
        /// </summary>
        public void InsertDefaultRecords()
        {
            CreateDefaultCompany();
            // The steps touch separate tables, so their order among themselves does not matter, as
            // long as all of them run before the save below.
            InsertDefaultAccountTypes();
            AddTransTypes();
            // Count() runs a query against the database, so rows added to the context earlier in
            // this same call are not counted.
            if (db.OrderSourcesList.Count() < 1)
            {
                db.OrderSourcesList.Add(new OrderSource
                {
                    Name = "Cashier",
                    Type = MyEnums.enOrderSourceType.Cashier
                });
            }
            db.SaveChanges();
        }

        private void CreateDefaultCompany()
        {
            // A company is added only when the company table is empty, with Name and
            // RegistrationName both set to "Default Company".
            if (db.CompaniesList.Count() < 1)
            {
                db.CompaniesList.Add(new Company
                {
                    Name = "Default Company",
                    RegistrationName = "Default Company",
                });
            }
        }

        private void InsertDefaultAccountTypes()
        {
            if (db.AccountTypesList.Count() < 1)
            {
                // TypeId runs from 1 to 17 while Id is left unset. Ten types are locked and seven
                // are not. By master type there are six liabilities, six assets, three expenses
                // and two revenues.
                db.AccountTypesList.AddRange(new List<AccountType>
                {
                    new AccountType { TypeId= 1, TypeName= "Accounts Payable", MasterType= MyEnums.enAccountType.Liability, IsLocked= false },
                    new AccountType { TypeId= 2, TypeName= "Accounts Receivable", MasterType= MyEnums.enAccountType.Asset, IsLocked= false },
                    new AccountType { TypeId= 3, TypeName= "Capital / Equity", MasterType= MyEnums.enAccountType.Liability, IsLocked= true },
                    new AccountType { TypeId= 4, TypeName= "Cheque or Saving", MasterType= MyEnums.enAccountType.Asset, IsLocked= true },
                    new AccountType { TypeId= 5, TypeName= "Cost of Goods Sold", MasterType= MyEnums.enAccountType.Expense, IsLocked= true },
                    new AccountType { TypeId= 6, TypeName= "Credit Card Account", MasterType= MyEnums.enAccountType.Liability, IsLocked= true },
                    new AccountType { TypeId= 7, TypeName= "Expense", MasterType= MyEnums.enAccountType.Expense, IsLocked= false },
                    new AccountType { TypeId= 8, TypeName= "Fixed Asset", MasterType= MyEnums.enAccountType.Asset, IsLocked= true },
                    new AccountType { TypeId= 9, TypeName= "Income", MasterType= MyEnums.enAccountType.Revenue, IsLocked= false },
                    new AccountType { TypeId= 10, TypeName= "Long Term Liability", MasterType= MyEnums.enAccountType.Liability, IsLocked= true },
                    new AccountType { TypeId= 11, TypeName= "Other Asset", MasterType= MyEnums.enAccountType.Asset, IsLocked= true },
                    new AccountType { TypeId= 12, TypeName= "Other Current Asset", MasterType= MyEnums.enAccountType.Asset, IsLocked= false },
                    new AccountType { TypeId= 13, TypeName= "Other Current Liability", MasterType= MyEnums.enAccountType.Liability, IsLocked= false },
                    new AccountType { TypeId= 14, TypeName= "Other Expense", MasterType= MyEnums.enAccountType.Expense, IsLocked= true },
                    new AccountType { TypeId= 15, TypeName= "Other Income", MasterType= MyEnums.enAccountType.Revenue, IsLocked= true },
                    new AccountType { TypeId= 16, TypeName= "Bank", MasterType= MyEnums.enAccountType.Asset, IsLocked= false },
                    new AccountType { TypeId= 17, TypeName= "Loan", MasterType= MyEnums.enAccountType.Liability, IsLocked= true },
                });
            }
        }

        private void AddTransTypes()
        {
            if (db.TransTypesList.Count() < 1)
            {
                // TypeId takes each enum member's integer value, except the Deposit row, which
                // sets TypeId to the literal 15.
                db.TransTypesList.AddRange(new List<TransType>
                {
                    new TransType { TypeId = (int)MyEnums.enTransType.Open,                    Name = "Open" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Close,                   Name = "Close" },
                    new TransType { TypeId = (int)MyEnums.enTransType.PurchaseInvoice,         Name = "Purchase Invoice" },
                    new TransType { TypeId = (int)MyEnums.enTransType.PurchaseReturn,          Name = "Purchase Return" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Request,                 Name = "Request" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Receive,                 Name = "Receive" },
                    new TransType { TypeId = (int)MyEnums.enTransType.TransferIn,              Name = "TransferIn" },
                    new TransType { TypeId = (int)MyEnums.enTransType.TransferOut,             Name = "TransferOut" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Production,              Name = "Production" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Waste,                   Name = "Waste" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Usage,                   Name = "Usage" },
                    new TransType { TypeId = (int)MyEnums.enTransType.Sale,                    Name = "Sale" },
                    new TransType { TypeId = (int)MyEnums.enTransType.ClientPayment,           Name = "Customer Payment" },
                    new TransType { TypeId = (int)MyEnums.enTransType.VendorPayment,           Name = "Vendor Payment" },
                    new TransType { TypeId = (int)MyEnums.enTransType.StartingBank,            Name = "Starting Bank" },
                    new TransType { TypeId = 15,                                               Name = "Deposit" },
                });
            }
        }
    }
}
