/*
 * Holds a party identifier and its schemeID, exposed to COM through an automatically generated
 * dual class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("FB892F0B-43FC-429D-A163-FB752E4898E9")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PartyIdentification
    {
        public string ID { get; set; }
        public string schemeID { get; set; }
    }
}
