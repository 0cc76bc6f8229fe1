using EvvaTra.Domain.Models.Settings;
using EvvaTra.Domain.Objects;
using EvvaTra.MyEnums;
using System;
using System.Globalization;
using System.Linq;

namespace EvvaTra.Domain.Actions
{
    public static class StaticFunctions
    {
        /// <summary>
        /// Today's master password: the current calendar date as eight digits, yyyyMMdd (for
        /// example 20240506 on 6 May 2024). It opens the program, and Setup, on a new database
        /// that has no employee yet. Any other text is refused.
        /// </summary>
        public static bool IsMasterLoggin(string password)
        {
            return password == DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The tax of a line of the menu item, from the item's tax template. The template is read
        /// once per item and kept until StaticData.Clear(). An item without a template pays no tax.
        /// </summary>
        public static TaxObject GetTaxOfItem(int menuItemId, decimal amount)
        {
            return ApplyTax(StaticData.GetItemTaxTemplate(menuItemId), amount);
        }

        /// <summary>
        /// At 15%: exclusive 100 gives tax 15 and 115 after tax; inclusive 115 gives tax 15 and
        /// 100 before tax; no tax passes the amount through. Any other tax type leaves the three
        /// amounts 0. A null template counts as no tax.
        /// </summary>
        internal static TaxObject ApplyTax(TaxTemplate taxTemplate, decimal amount)
        {
            TaxObject taxObject = new TaxObject { TaxType = enTaxType.NoTax };
            if (taxTemplate != null)
            {
                taxObject.TaxId = taxTemplate.Id;
                taxObject.TaxName = taxTemplate.Name;
                taxObject.TaxType = taxTemplate.TaxType;
                taxObject.TaxRate = taxTemplate.TaxRate;
            }

            if (taxObject.TaxType == enTaxType.NoTax)
            {
                taxObject.AmountBeforeTax = amount;
                taxObject.AmountAfterTax = amount;
                taxObject.TaxAmount = 0;
            }
            else if (taxObject.TaxType == enTaxType.Exclusive)
            {
                taxObject.AmountBeforeTax = amount;
                taxObject.TaxAmount = (amount * taxObject.TaxRate) / 100;
                taxObject.AmountAfterTax = amount + taxObject.TaxAmount;
            }
            else if (taxObject.TaxType == enTaxType.Inclusive)
            {
                taxObject.AmountAfterTax = amount;
                taxObject.TaxAmount = amount * taxObject.TaxRate / (taxObject.TaxRate + 100);
                taxObject.AmountBeforeTax = amount * 100 / (taxObject.TaxRate + 100);
            }
            return taxObject;
        }
    }
}
