/*
 * Pairs a party's CompanyID with its own tax scheme, whose ID starts as VAT; exposed to COM
 * through a dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("26F69FFE-4B04-4DAB-99BD-652649CBD4B8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PartyTaxScheme
    {
        public string CompanyID { get; set; }
        public TaxScheme taxScheme = new TaxScheme();
    }
}
