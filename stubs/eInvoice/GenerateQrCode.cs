// Stand-in for the e-invoicing QR library: joins the tags as tag, length, value and gives the payload in base64.
using System;
using System.IO;
using eInvoice.Tags;

namespace eInvoice
{
    public class GenerateQrCode
    {
        private readonly byte[] payload;

        private GenerateQrCode(byte[] payload)
        {
            this.payload = payload;
        }

        public static GenerateQrCode FromArray(DynTLV[] tags)
        {
            var stream = new MemoryStream();
            foreach (DynTLV tag in tags)
            {
                if (tag.Value.Length > byte.MaxValue)
                    throw new ArgumentException("A QR tag value is longer than 255 bytes.");
                stream.WriteByte(tag.Tag);
                stream.WriteByte((byte)tag.Value.Length);
                stream.Write(tag.Value, 0, tag.Value.Length);
            }
            return new GenerateQrCode(stream.ToArray());
        }

        public string ToBase64()
        {
            return Convert.ToBase64String(payload);
        }
    }
}
