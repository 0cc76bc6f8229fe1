/*
 * Holds a payee account ID and a payment note, exposed to COM through an automatically generated
 * dual class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("B8033279-34A0-49A4-B590-713D5F965AFB")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PayeeFinancialAccount
    {
        public string ID { get; set; }
        public string paymentnote { get; set; }
    }
}
