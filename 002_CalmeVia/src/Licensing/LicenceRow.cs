using System;
using System.Security.Cryptography;

namespace CalmeVia.Licensing
{
    /// <summary>The licence state saved in the database (one row per branch).</summary>
    public class LicenceRow
    {
        public int BranchId { get; set; }
        public string InstallationId { get; set; }
        /// <summary>
        /// TrialStart is checked against TrialSig; if they do not match, Evaluate treats the trial
        /// as already over.
        /// </summary>
        public DateTime? TrialStart { get; set; }   // the trial date is counted once and hashed
        public int TrialDays { get; set; }
        public string TrialSig { get; set; }
        public string CloudUrl { get; set; }        // address of this branch's CalmeVia Cloud endpoint (saved at activation)
        public int? DeviceId { get; set; }
        public string DeviceSecret { get; set; }
        public string Payload { get; set; }         // licence signed by CalmeVia Cloud (JSON)
        public string Signature { get; set; }
        /// <summary>
        /// Not null means blocked as Invalid even when the signed licence itself is valid.
        /// </summary>
        public string Revoked { get; set; }         // why CalmeVia Cloud refused this activation (null = valid)
        public DateTime? LastCheckUtc { get; set; }
        public string LastCheckError { get; set; }
        /// <summary>
        /// Used only when MaxSeenSig matches; the stored value is never lowered while the clock is
        /// back.
        /// </summary>
        public DateTime? MaxSeenUtc { get; set; }   // furthest date seen (hashed) - turning the clock back is noticed
        public string MaxSeenSig { get; set; }
    }
}
