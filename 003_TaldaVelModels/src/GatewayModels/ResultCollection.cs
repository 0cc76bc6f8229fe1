/*
 * Exposes a list of Result objects to COM only through IResultCollection, since no class interface
 * is generated; Count and Add forward to the base Collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.GatewayModels
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("35958A04-FFC8-4392-BC59-F8A457C86DE5")]
    public class ResultCollection : Collection<ZatcaModels.Result>, IResultCollection
    {
        int IResultCollection.Count => base.Count;

        void IResultCollection.Add(ZatcaModels.Result obj)
        {
            base.Add(obj);
        }
    }
}
