/*
 * Holds a country identification code, exposed to COM through an automatically generated dual
 * class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [Guid("A77FBE1C-D268-4E6D-AEF4-56A8F59012CE")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class Country
    {
        public string IdentificationCode { get; set; }
    }
}
