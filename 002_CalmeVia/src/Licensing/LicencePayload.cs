/*
 * Plain data holder with only auto-properties, carrying the company and branch identity, plan,
 * validity period, limits and flags of one installation; it has no logic of its own.
 */
using System;

namespace CalmeVia.Licensing
{
    /// <summary>
    /// Licence contents for one installation.
    /// </summary>
    public class LicencePayload
    {
        public int V { get; set; }

        public string InstallationId { get; set; }

        public int BranchId { get; set; }

        public string CompanyCode { get; set; }

        public string CompanyName { get; set; }

        public string BranchCode { get; set; }

        public string BranchName { get; set; }

        public string Plan { get; set; }

        /// <summary>
        /// StartDate and Until are held as strings, unlike IssuedUtc, which is a DateTime.
        /// </summary>
        public string StartDate { get; set; }

        public string Until { get; set; }

        public int GraceDays { get; set; }

        public int WarnDays { get; set; }

        public int MaxTerminals { get; set; }

        public bool CloudSync { get; set; }

        public bool Suspended { get; set; }

        public DateTime IssuedUtc { get; set; }
    }
}
