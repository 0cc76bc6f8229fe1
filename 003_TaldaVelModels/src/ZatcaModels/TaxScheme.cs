/*
 * Names a tax scheme whose ID is VAT unless set otherwise; exposed to COM through a dual
 * interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("97D3BDD3-F053-4DAE-90A1-FE325D11C0BF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class TaxScheme
    {
        public string ID { get; set; }="VAT";
    }
}
