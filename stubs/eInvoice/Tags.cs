// Stand-in for the e-invoicing QR library: the tags of the QR payload (tag number and UTF-8 value).
using System.Text;

namespace eInvoice.Tags
{
    public abstract class DynTLV
    {
        protected DynTLV(byte tag, string value)
        {
            Tag = tag;
            Value = Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        public byte Tag { get; private set; }

        public byte[] Value { get; private set; }
    }

    public class Seller : DynTLV
    {
        public Seller(string value) : base(1, value) { }
    }

    public class TaxNumber : DynTLV
    {
        public TaxNumber(string value) : base(2, value) { }
    }

    public class InvoiceDate : DynTLV
    {
        public InvoiceDate(string value) : base(3, value) { }
    }

    public class InvoiceTotalAmount : DynTLV
    {
        public InvoiceTotalAmount(string value) : base(4, value) { }
    }

    public class InvoiceTaxAmount : DynTLV
    {
        public InvoiceTaxAmount(string value) : base(5, value) { }
    }
}
