/*
 * Holds a party's registration name, exposed to COM through an automatic dual interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("95A866DF-B4E9-44D9-9C2C-2723E41D0295")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PartyLegalEntity
    {
        public string RegistrationName { get; set; }
    }
}
