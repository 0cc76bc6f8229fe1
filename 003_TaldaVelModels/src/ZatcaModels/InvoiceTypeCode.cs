/*
 * Pairs a numeric invoice type id with a name, exposed to COM through an automatic dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("3F2C46B0-9CFE-4B45-A7D6-45ED8D7103F2")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class InvoiceTypeCode
    {
        public int id { get; set; }
        public string Name { get; set; }
    }
}
