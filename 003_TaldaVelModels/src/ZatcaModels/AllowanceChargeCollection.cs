/*
 * Holds AllowanceCharge items and exposes them to COM only through IAllowanceChargeCollection,
 * with no generated class interface; Count and Add forward to the base Collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("336546CA-41DB-4B2D-98A7-492BC8963257")]
    public class AllowanceChargeCollection : Collection<AllowanceCharge>, IAllowanceChargeCollection
    {
        int IAllowanceChargeCollection.Count => base.Count;

        void IAllowanceChargeCollection.Add(AllowanceCharge obj)
        {
            base.Add(obj);
        }
    }
}
