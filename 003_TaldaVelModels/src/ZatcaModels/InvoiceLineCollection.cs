/*
 * Holds invoice lines and exposes them to COM only through IInvoiceLineCollection, with no
 * generated class interface; Count and Add forward to the base Collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace TaldaVel.Models.ZatcaModels
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B21BDB8E-BD21-40C4-BC1C-B3F39B651800")]
    public class InvoiceLineCollection : Collection<InvoiceLine>, IInvoiceLineCollection
    {
        int IInvoiceLineCollection.Count => base.Count;

        void IInvoiceLineCollection.Add(InvoiceLine obj)
        {
            base.Add(obj);
        }
    }
}
