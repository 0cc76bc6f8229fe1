/*
 * Flat result object with no logic, describing licence state for display; ActivationWindow builds
 * its status box from the headline, message, severity, activation flag and last-check fields.
 */
using System;

namespace CalmeVia.Licensing
{
    /// <summary>
    /// Licence state as shown to the user.
    /// </summary>
    public class LicenceStatus
    {
        public LicenceState State { get; set; }

        public bool CanTakeOrders { get; set; }

        public LicenceSeverity Severity { get; set; }

        public string Headline { get; set; }

        public string Message { get; set; }

        public bool IsActivated { get; set; }

        public string Plan { get; set; }

        public DateTime? Until { get; set; }

        public int? DaysLeft { get; set; }

        public string CompanyName { get; set; }

        public string BranchName { get; set; }

        /// <summary>
        /// Held in UTC; ActivationWindow converts it with ToLocalTime before display and shows "not
        /// checked online yet" when it is null.
        /// </summary>
        public DateTime? LastCheckUtc { get; set; }

        public string LastCheckError { get; set; }

        public string CloudUrl { get; set; }
    }
}
