/*
 * Decides whether this computer may take orders, from the licence row stored for its branch.
 * Initialize loads or creates that row, runs Refresh and starts a timer that periodically calls
 * CheckOnlineAsync. Refresh passes the row to Evaluate, which checks for a clock turned back, the
 * RSA signature through Verify, revocation, suspension, the terminal count, and the end date with
 * its warning and grace windows, or else the trial period; the result is published in Current and
 * through StatusChanged. ActivateAsync and CheckOnlineAsync post to the cloud backend and store a
 * returned payload only when it verifies and names this installation. _branchId and _terminalId
 * come only from Initialize, so every other call uses branch 0 and terminal 0 until it runs.
 */
using CalmeVia.Common;
using EvvaTra.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace CalmeVia.Licensing
{
    /// <summary>
    /// One CalmeVia licence for this database.
    /// It works offline on its own: the activation token lives in the database,
    /// is signed by CalmeVia Cloud and verified with the Cloud's public key kept in CalmeVia.
    /// A licence names the installation it was issued for.
    /// CalmeVia Cloud is contacted from the product with the database ids only, to pick up
    /// a new licence, an early end to a plan or a suspension.
    /// </summary>
    public static class LicenceManager
    {
        // ------------------------------------------------------------------
        //  Public key of CalmeVia Cloud - only CalmeVia Cloud's private key can sign a licence
        // ------------------------------------------------------------------
        private const string PublicModulus =
              "oz0J6uuotSgga/2kRtHxjetlx00YrZyOXJSpyx36A16LpvqjZujcQh5/Liw7cm0FWaTRLJ3e"
            + "mWhiT76rPZHYceePiD2FPsRKqFECN0B5+h0CYh7Ek+GAJ5eqH8pjifujxYxiitDZD3z+cwMM"
            + "oS04TN1XyEV6QYRACv/khQYaXhM0vz/GBpRi0EYalE3UOjlDhtg8KI5eN2UWs1LHUruWxJB2"
            + "7bGyblB87XQXGNVyD+uD5fRxpCS9mdjgwCRfUCeXPx/iYyKT+c0kT/YnlPNF4UmX22UdQo4o"
            + "/fk5ZzNU6Iedi3/U/Iox7ClOt5pSJwMNlHEz8CzNafkD3fK4ClH3dw==";
        /// <summary>
        /// Base64 exponent of the CalmeVia Cloud public key; Verify imports it together with
        /// PublicModulus.
        /// </summary>
        private const string PublicExponent = "AQAB";

        /// <summary>
        /// Last fallback of CloudUrl, used only when neither the database row nor the
        /// CalmeViaCloudUrl setting gives an address.
        /// </summary>
        public const string DefaultCloudUrl = "https://calmevia.vendor.example/";
        /// <summary>
        /// Appended to the end-of-plan and trial messages built in Evaluate, so the user sees whom
        /// to contact.
        /// </summary>
        public const string SupportText =
              "POS Support Desk · +1 555 0100 · support@vendor.example";

        // ------------------------------------------------------------------
        //  Current state
        // ------------------------------------------------------------------
        /// <summary>Latest state.</summary>
        public static LicenceStatus Current { get; private set; } =
            new LicenceStatus { State = LicenceState.Trial, CanTakeOrders = true };

        /// <summary>Fired after every refresh, on the UI thread when the application has one.</summary>
        public static event Action<LicenceStatus> StatusChanged;

        /// <summary>
        /// Null until Initialize or a Refresh that finds a row sets it; payload checks compare
        /// against row.InstallationId, not against this property.
        /// </summary>
        public static string InstallationId { get; private set; }

        /// <summary>
        /// Backend address, in priority order: the copy saved in the database (written
        /// when this computer activated), then the optional CalmeViaCloudUrl setting, then
        /// the default hosted backend.
        /// </summary>
        public static string CloudUrl
        {
            // Reads the database on every access through SafeLoad, so a failing or not yet ready
            // database falls through to the setting and the default instead of throwing.
            get
            {
                var row = SafeLoad();
                if (!string.IsNullOrWhiteSpace(row?.CloudUrl)) { return row.CloudUrl; }
                // The setting is trimmed here, while a value from the database is returned exactly
                // as stored.
                string fromSettings = ConfigurationManager.AppSettings["CalmeViaCloudUrl"];
                if (!string.IsNullOrWhiteSpace(fromSettings)) { return fromSettings.Trim(); }
                return DefaultCloudUrl;
            }
        }

        /// <summary>
        /// Period of the background online check; Initialize passes it as the timer period after a
        /// 20-second first delay.
        /// </summary>
        private static readonly TimeSpan CheckEvery = TimeSpan.FromHours(4);
        /// <summary>
        /// Only the assignment of Current in Refresh takes this lock; the assignment in
        /// Initialize's catch and all reads of Current do not.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// Held in a static field so the timer object stays referenced for as long as the
        /// application runs.
        /// </summary>
        private static System.Threading.Timer _timer;
        private static int _branchId;
        private static int _terminalId;

        // Date of the last popup (the window opens at most once a day while there is a problem)
        private static DateTime? _lastAlertDate;

        // ------------------------------------------------------------------
        //  Start-up
        // ------------------------------------------------------------------
        /// <param name="branchId">Branch this computer manages.</param>
        /// <param name="terminalId">This computer's terminal id (1-based).</param>
        public static void Initialize(int branchId, int terminalId)
        {
            _branchId = branchId;
            _terminalId = terminalId;

            // .NET 4.5 defaults to TLS 1.0; CalmeVia Cloud rejects it, so enable TLS 1.2 (OR, never Ssl3)
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

            // Refresh catches its own errors, so this catch mostly covers LoadOrCreate; orders
            // stay allowed with a warning, and the timer below is still started.
            try
            {
                // Must come before Refresh, because Refresh returns Current unchanged when Load
                // finds no row.
                var row = LicenceStore.LoadOrCreate(branchId);   // also records the installation id
                InstallationId = row.InstallationId;
                Refresh();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Licence: start-up check failed");
                // Assigned directly, without RaiseChanged, so StatusChanged handlers are not told
                // about this status.
                Current = new LicenceStatus
                {
                    State = LicenceState.Trial,
                    CanTakeOrders = true,
                    Severity = LicenceSeverity.Warning,
                    Headline = "Licence could not be checked",
                    Message = "The licence could not be read from the database: " + ex.Message,
                };
            }

            // First run after 20 seconds, then every CheckEvery. Offline is fine: the saved token is used.
            _timer = new System.Threading.Timer(
                _ => CheckOnlineInBackground(),
                null,
                TimeSpan.FromSeconds(20),
                CheckEvery);
        }

        /// <summary>
        /// Computes the current state again from the data saved in the database.
        /// Call it after activating and at login; every online check does it too.
        /// </summary>
        public static LicenceStatus Refresh()
        {
            LicenceStatus status;
            try
            {
                var row = LicenceStore.Load(_branchId);
                // With no row the previous status is kept and no event is raised.
                if (row == null) { return Current; }   // no licence row available
                InstallationId = row.InstallationId;
                // Evaluate compares UTC instants for its clock checks but counts days on the local
                // calendar date.
                status = Evaluate(row, DateTime.UtcNow);

                // The furthest date seen: if the computer's date later goes backwards the
                // licence notices it, because this value is hashed in a local table.
                if (status.State != LicenceState.ClockBack)
                {
                    // Skipped on ClockBack so that a turned-back clock cannot overwrite the stored
                    // furthest time and hide itself; once the date is corrected, the next refresh
                    // stores the newer time again. Seconds are dropped and the kind is set to Utc
                    // before saving.
                    LicenceStore.SaveMaxSeen(_branchId, TruncateToMinute(DateTime.UtcNow));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from Load, Evaluate or SaveMaxSeen all keep the previous status and
                // raise no event.
                Logger.Error(ex, "Licence: refresh failed");
                return Current;
            }

            lock (Sync) { Current = status; }
            // RaiseChanged reads Current again when the handler actually runs, which can be later
            // when it is queued to the dispatcher.
            RaiseChanged();
            return status;
        }

        /// <summary>
        /// Works out the state from the stored activation.
        /// </summary>
        public static LicenceStatus Evaluate(LicenceRow row, DateTime utcNow)
        {
            // Local date at midnight; every day count below is a difference between two such
            // dates.
            DateTime today = utcNow.ToLocalTime().Date;
            // Both a device id and a stored payload are needed; a row with a device id but no
            // payload is evaluated as a trial.
            var s = new LicenceStatus
            {
                LastCheckUtc = row.LastCheckUtc,
                LastCheckError = row.LastCheckError,
                CloudUrl = row.CloudUrl,
                IsActivated = row.DeviceId != null && !string.IsNullOrEmpty(row.Payload),
            };

            // --- The computer's date was turned back since CalmeVia last ran -------
            if (row.MaxSeenUtc != null
                && row.MaxSeenSig == LicenceStore.MaxSeenCheck(row.BranchId, row.MaxSeenUtc.Value)
                && utcNow < row.MaxSeenUtc.Value.AddDays(-1))
            {
                // Runs before every other check, so it blocks trial and activated installations
                // alike. A stored time whose signature does not match MaxSeenCheck is ignored, and
                // there is one day of tolerance: with a furthest time of 10 Mar 12:00 UTC, a clock
                // at 9 Mar 11:59 blocks, while 9 Mar 12:01 passes.
                return Block(s, LicenceState.ClockBack, "Check the computer's date",
                    string.Format("The date of this computer ({0:dd MMM yyyy}) is earlier than when CalmeVia last ran ({1:dd MMM yyyy}).\n",
                                  today, row.MaxSeenUtc.Value.ToLocalTime())
                    + "Correct the date and time in Windows, then restart CalmeVia.");
            }

            // --- Activated --------------------------------------------------------
            if (s.IsActivated)
            {
                // The signature is checked on every evaluation, so a payload edited in the
                // database fails here even though it was accepted when it was stored.
                LicencePayload p = Verify(row.Payload, row.Signature);
                if (p == null
                    || !string.Equals(p.InstallationId, row.InstallationId, StringComparison.OrdinalIgnoreCase))
                {
                    // A correctly signed payload issued for another installation id, such as one
                    // copied from another database, is blocked as Invalid.
                    return Block(s, LicenceState.Invalid, "Licence not valid",
                        "The saved licence is not valid for this database. Activate CalmeVia again with a new code.");
                }

                // Set before the remaining checks, so the blocked statuses that follow still carry
                // the plan and company.
                s.Plan = p.Plan;
                s.CompanyName = p.CompanyName;
                s.BranchName = p.BranchName;

                // CalmeVia Cloud no longer accepts this activation (another computer took
                // it over, or it was disconnected). The activation can be done again
                // with a new code.
                if (!string.IsNullOrEmpty(row.Revoked))
                {
                    // Revoked is written by CheckOnlineAsync on a 401 or 409 answer; the payload's
                    // signature and installation are checked before it.
                    return Block(s, LicenceState.Invalid, "Activation no longer valid",
                        row.Revoked + "\nActivate CalmeVia again with a new code.");
                }

                // Licence issued after the computer's clock
                if (utcNow < p.IssuedUtc.AddDays(-1))
                {
                    // The same one-day tolerance, against the signed issue time: a payload issued
                    // 12 Mar 08:00 UTC blocks any clock earlier than 11 Mar 08:00 UTC.
                    return Block(s, LicenceState.ClockBack, "Check the computer's date",
                        "The date of this computer is earlier than the licence. Correct the date and time in Windows, then restart CalmeVia.");
                }

                // Suspended by CalmeVia Cloud
                if (p.Suspended)
                {
                    // Suspension is read only from the signed payload, so it changes only when a
                    // newer payload is stored.
                    return Block(s, LicenceState.Suspended, "CalmeVia is suspended",
                        "This branch is suspended in CalmeVia Cloud. New orders cannot be taken.\nOpen tickets can still be paid and the day closed.");
                }

                // More terminals than the plan covers
                if (p.MaxTerminals > 0)
                {
                    // Item1 is this terminal's rank and Item2 the count of activated terminals in
                    // the branch. A MaxTerminals of zero or less skips the check. With
                    // MaxTerminals 2 and ranks (3, 3), the third terminal is blocked while the
                    // terminals ranked 1 and 2 continue.
                    var ranks = LicenceStore.TerminalRank(_branchId, _terminalId);
                    int rank = ranks.Item1, activated = ranks.Item2;
                    if (rank > p.MaxTerminals)
                    {
                        return Block(s, LicenceState.TerminalLimit, "Terminal not licensed",
                            string.Format("The plan covers {0} terminal(s); this branch has {1}. This terminal cannot take orders.",
                                          p.MaxTerminals, activated));
                    }
                }

                // Only an exact yyyy-MM-dd string parses; null or any other format gives null and
                // takes the no-end-date branch below.
                DateTime? until = ParseDate(p.Until);
                s.Until = until;
                if (until == null)
                {
                    s.State = LicenceState.Active;
                    s.CanTakeOrders = true;
                    s.Severity = LicenceSeverity.None;
                    s.Headline = p.Plan + " licence";
                    s.Message = "Licensed to " + p.CompanyName + ", " + p.BranchName + ". Plan: " + p.Plan + ", no end date.";
                    return s;
                }

                // Whole days from today's local date to the end date, both at midnight: until 20
                // Mar and today 12 Mar give 8.
                int left = (until.Value - today).Days;
                s.DaysLeft = left;

                // With WarnDays 14, 15 days left is still Active, while 14 days left becomes
                // EndingSoon.
                if (left > p.WarnDays)
                {
                    s.State = LicenceState.Active;
                    s.CanTakeOrders = true;
                    s.Severity = LicenceSeverity.None;
                    s.Headline = string.Format("{0} plan until {1:dd MMM yyyy}", p.Plan, until);
                    s.Message = string.Format("Licensed to {0}, {1}. Plan: {2} until {3:dd MMM yyyy}.",
                                              p.CompanyName, p.BranchName, p.Plan, until);
                    return s;
                }

                // Covers 0 to WarnDays days left; 0 means the end date is today, which still
                // works.
                if (left >= 0)
                {
                    s.State = LicenceState.EndingSoon;
                    s.CanTakeOrders = true;
                    s.Severity = LicenceSeverity.Warning;
                    s.Headline = left == 0
                        ? "Subscription ends today"
                        : string.Format("Subscription ends in {0} day{1}", left, left == 1 ? "" : "s");
                    s.Message = string.Format("The {0} subscription of {1} ends on {2:dd MMM yyyy}.\n",
                                              p.Plan, p.BranchName, until)
                              + "Please renew it to keep CalmeVia running. Once renewed, CalmeVia continues by itself.\n\n" + SupportText;
                    return s;
                }

                // With until 20 Mar and GraceDays 7, the days 21 to 27 Mar are Grace (left -1 to
                // -7), stop is 28 Mar, and on 28 Mar left is -8, so 7 - 8 < 0 gives Expired.
                // GraceDays 0 expires the day after the end date.
                if (p.GraceDays + left >= 0)
                {
                    // First day on which orders are blocked, one day after the last grace day.
                    DateTime stop = until.Value.AddDays(p.GraceDays + 1);
                    s.State = LicenceState.Grace;
                    s.CanTakeOrders = true;
                    s.Severity = LicenceSeverity.Danger;
                    s.Headline = string.Format("Subscription expired · orders stop on {0:dd MMM}", stop);
                    s.Message = string.Format("The {0} subscription ended on {1:dd MMM yyyy}.\n", p.Plan, until)
                              + string.Format("CalmeVia keeps working until {0:dd MMM yyyy}; from {1:dd MMM yyyy} it cannot take new orders.\n",
                                              until.Value.AddDays(p.GraceDays), stop)
                              + "Please renew now.\n\n" + SupportText;
                    return s;
                }

                // Reached only once the grace period is over.
                return Block(s, LicenceState.Expired, "Subscription expired",
                    string.Format("The {0} subscription ended on {1:dd MMM yyyy}. New orders cannot be taken.\n", p.Plan, until)
                    + "Open tickets can still be paid and the day closed. Renew the subscription; CalmeVia continues by itself once renewed.\n\n" + SupportText);
            }

            // --- Trial / not activated --------------------------------------------
            DateTime trialEnd = (row.TrialStart != null && row.TrialSig == LicenceStore.TrialCheck(row))
                ? row.TrialStart.Value.Date.AddDays(row.TrialDays - 1)   // last day that works
                : today.AddDays(-1);                   // the trial date has been tampered with: treat as over

            // trialEnd is the last working day: a start of 1 Mar with 30 days gives 30 Mar, and on
            // 28 Mar trialLeft is 2. A missing start or a signature mismatch makes trialEnd
            // yesterday, so trialLeft is -1 and the trial has ended.
            int trialLeft = (trialEnd - today).Days;
            s.Plan = "Trial";
            s.Until = trialEnd;
            s.DaysLeft = trialLeft;
            // Only the day count picks the wording: 30 is labelled as not activated, and any other
            // count as a trial.
            bool notYetActivated = row.TrialDays == 30;

            if (trialLeft >= 0)
            {
                s.State = LicenceState.Trial;
                s.CanTakeOrders = true;
                // Danger in the last four working days (trialLeft 3 down to 0), Warning before
                // that.
                s.Severity = trialLeft <= 3 ? LicenceSeverity.Danger : LicenceSeverity.Warning;
                // Adds one because today still counts: trialLeft 2 shows "3 days left", and
                // trialLeft 0 shows "1 day left".
                s.Headline = (notYetActivated ? "Not activated" : "Trial")
                           + string.Format(" · {0} day{1} left", trialLeft + 1, trialLeft == 0 ? "" : "s");
                s.Message = (notYetActivated
                                 ? string.Format("This CalmeVia has not been activated yet. Activate it by {0:dd MMM yyyy} to keep taking orders.", trialEnd)
                                 : string.Format("CalmeVia is running a {0}-day trial until {1:dd MMM yyyy}.", row.TrialDays, trialEnd))
                          + "\nAsk for an activation code to activate it.\n\n" + SupportText;
                return s;
            }

            // Trial over, or its stored date failed the check.
            return Block(s, LicenceState.TrialEnded,
                notYetActivated ? "CalmeVia is not activated" : "Trial ended",
                (notYetActivated ? "This CalmeVia was not activated in time."
                                 : string.Format("The {0}-day trial ended on {1:dd MMM yyyy}.", row.TrialDays, trialEnd))
                + " New orders cannot be taken.\nActivate CalmeVia with the code you receive from your supplier.\n\n" + SupportText);
        }

        /// <summary>
        /// Changes and returns the same object; every blocked state gets CanTakeOrders false and
        /// Danger, so ShowLoginAlert always opens for it.
        /// </summary>
        private static LicenceStatus Block(LicenceStatus s, LicenceState state, string headline, string message)
        {
            s.State = state;
            s.CanTakeOrders = false;
            s.Severity = LicenceSeverity.Danger;
            s.Headline = headline;
            s.Message = message;
            return s;
        }

        /// <summary>
        /// Gate used by the orders screen before sending an order to the kitchen.
        /// Shows the message and returns false when orders cannot be taken.
        /// </summary>
        public static bool EnsureCanTakeOrders()
        {
            // Reads the cached status without refreshing, so it reflects the last Refresh or
            // background check.
            LicenceStatus s = Current;
            if (s.CanTakeOrders) { return true; }
            // Passes the status message and headline to the message box.
            ExMessageBox.Show(s.Message, s.Headline, MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Shows the licence window when the licence needs attention (ending soon,
        /// grace, suspended, trial, orders blocked). When orders can still be taken it
        /// opens at most once a day.
        /// </summary>
        public static void ShowLoginAlert(Window owner)
        {
            // Refresh also raises StatusChanged before the decision below.
            LicenceStatus s = Refresh();
            bool problem = !s.CanTakeOrders;
            // Depends on the enum order, with None below Warning: allowed statuses with no
            // severity stay silent.
            if (!problem && s.Severity < LicenceSeverity.Warning) { return; }   // nothing to say

            // The daily limit compares local dates held only in memory, so it resets on restart;
            // blocked statuses skip it and open on every call.
            if (!problem && _lastAlertDate == DateTime.Today) { return; }       // already shown today
            _lastAlertDate = DateTime.Today;

            ActivationWindow.Open(owner);
        }

        // ------------------------------------------------------------------
        //  Online check
        // ------------------------------------------------------------------
        private static void CheckOnlineInBackground()
        {
            // Runs on the timer's thread-pool thread and waits there; exceptions thrown by
            // LicenceStore outside CheckOnlineAsync's own catch end up in this log.
            try { CheckOnlineAsync().GetAwaiter().GetResult(); }
            catch (Exception ex) { Logger.Error(ex, "Licence: online check failed"); }
        }

        /// <summary>
        /// Calls CalmeVia Cloud, verifies and stores the licence it returns.
        /// Returns null when the licence is valid, otherwise a message for the user.
        /// An unreachable server changes nothing (offline use).
        /// </summary>
        public static async Task<string> CheckOnlineAsync()
        {
            LicenceRow row = LicenceStore.Load(_branchId);
            // Uses the address saved in the row, not the CloudUrl property. Without an activation,
            // nothing is sent to the network.
            if (row == null || row.DeviceId == null || string.IsNullOrEmpty(row.DeviceSecret) || string.IsNullOrEmpty(row.CloudUrl))
            {
                return "Not activated.";
            }

            // Item2 is the branch's count of activated terminals, reported to the cloud.
            int terminals = LicenceStore.TerminalRank(_branchId, _terminalId).Item2;

            string body = JsonConvert.SerializeObject(new
            {
                installationId = row.InstallationId,
                appVersion = AppVersion,
                terminals = terminals,     // active terminals of this branch
            });

            try
            {
                // A new client per call, with the 30-second timeout from NewClient.
                using (var http = NewClient(row.CloudUrl))
                {
                    // The device is identified by its id and secret joined with a dot.
                    http.DefaultRequestHeaders.Add("X-CalmeVia-Device", row.DeviceId + "." + row.DeviceSecret);
                    using (HttpResponseMessage response = await http.PostAsync(
                               "api/licence/check",
                               new StringContent(body, Encoding.UTF8, "application/json")).ConfigureAwait(false))
                    {
                        // The body is read before any status check, so error answers can supply
                        // their title.
                        string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                        // After the revocation is stored, Evaluate reports Invalid until a new
                        // activation succeeds.
                        if (response.StatusCode == HttpStatusCode.Unauthorized
                         || response.StatusCode == HttpStatusCode.Conflict)
                        {
                            // Another PC took the activation over (409), or it was disconnected
                            // (401). The saved activation is no longer good. A new code activates it again.
                            string revoked = response.StatusCode == HttpStatusCode.Conflict
                                ? (ProblemTitle(text) ?? "This CalmeVia is no longer activated for this branch.")
                                : "CalmeVia Cloud no longer accepts this activation (it was activated on another computer or disconnected).";
                            LicenceStore.SaveRevoked(_branchId, revoked);
                            Logger.Info("Licence: activation refused by CalmeVia Cloud: " + revoked);
                            // Refresh is queued to the UI dispatcher when one exists, so the
                            // returned value can come back before Current is updated.
                            RefreshOnUi();
                            return revoked;
                        }

                        // Other failures only record the error text; the saved licence stays in
                        // force, and Evaluate copies the error into the status.
                        if (!response.IsSuccessStatusCode)
                        {
                            string why = ProblemTitle(text) ?? string.Format("CalmeVia Cloud answered {0}.", (int)response.StatusCode);
                            LicenceStore.SaveCheckError(_branchId, why);
                            RefreshOnUi();
                            return why;
                        }

                        // Payload remains the exact signed string, so its bytes still match the
                        // signature when Verify checks it again in Evaluate.
                        var answer = JsonConvert.DeserializeObject<LicenceResponse>(text);
                        LicencePayload p = Verify(answer?.Payload, answer?.Signature);
                        // A bad signature or a foreign installation id leaves the previous licence
                        // stored.
                        if (p == null || !string.Equals(p.InstallationId, row.InstallationId, StringComparison.OrdinalIgnoreCase))
                        {
                            LicenceStore.SaveCheckError(_branchId, "CalmeVia Cloud sent a licence that is not valid here.");
                            RefreshOnUi();
                            return "The licence from CalmeVia Cloud is not valid here.";
                        }

                        // Only a verified payload for this installation replaces the stored one.
                        LicenceStore.SaveLicence(_branchId, answer.Payload, answer.Signature);
                        RefreshOnUi();
                        return null;
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is WebException)
            {
                // A HttpClient timeout surfaces as TaskCanceledException; Root gives the
                // innermost, most specific message.
                LicenceStore.SaveCheckError(_branchId, "CalmeVia Cloud could not be reached (" + Root(ex).Message + ")");
                RefreshOnUi();
                return "CalmeVia Cloud could not be reached. CalmeVia keeps working on the saved licence.";
            }
        }

        /// <summary>Accepts an activation code, stores the licence signed by CalmeVia Cloud.</summary>
        public static async Task<string> ActivateAsync(string cloudUrl, string code)
        {
            // Trimmed and stripped of trailing slashes; this form is what SaveActivation stores.
            cloudUrl = (cloudUrl ?? "").Trim().TrimEnd('/');
            Uri parsed;
            // Only absolute http or https addresses with a host are accepted.
            if (!Uri.TryCreate(cloudUrl, UriKind.Absolute, out parsed)
                || (parsed.Scheme != "https" && parsed.Scheme != "http") || string.IsNullOrEmpty(parsed.Host))
            {
                return "Enter the CalmeVia Cloud address, for example https://cloud.example.com";
            }
            if (string.IsNullOrWhiteSpace(code))
            {
                return "Enter the activation code.";
            }

            // LoadOrCreate lets a branch without a row activate; the installation id sent below
            // must come back inside the signed payload.
            LicenceRow row = LicenceStore.LoadOrCreate(_branchId);
            string body = JsonConvert.SerializeObject(new
            {
                code = code.Trim(),
                installationId = row.InstallationId,
                machineName = Environment.MachineName,
                appVersion = AppVersion,
            });

            try
            {
                using (var http = NewClient(cloudUrl))
                using (HttpResponseMessage response = await http.PostAsync(
                           "api/licence/activate",
                           new StringContent(body, Encoding.UTF8, "application/json")))
                {
                    // Without ConfigureAwait(false), a call started on the UI thread resumes
                    // there, so Refresh below runs on that thread.
                    string text = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        // The server's problem title comes first; a 429 answer without a title
                        // gets its own hint.
                        return ProblemTitle(text)
                            ?? (response.StatusCode == (HttpStatusCode)429
                                ? "Too many attempts. Wait a minute and try again."
                                : string.Format("CalmeVia Cloud answered {0}. Check the address.", (int)response.StatusCode));
                    }

                    var result = JsonConvert.DeserializeObject<LicenceResponse>(text);
                    LicencePayload p = Verify(result?.Payload, result?.Signature);
                    // The device id and secret are required as well, because CheckOnlineAsync
                    // cannot authenticate without them.
                    if (p == null || result.DeviceId == null || string.IsNullOrEmpty(result.DeviceSecret)
                        || !string.Equals(p.InstallationId, row.InstallationId, StringComparison.OrdinalIgnoreCase))
                    {
                        return "CalmeVia Cloud sent a licence that is not valid. Contact support.";
                    }

                    LicenceStore.SaveActivation(_branchId, cloudUrl, result.DeviceId.Value, result.DeviceSecret,
                                                result.Payload, result.Signature);

                    Logger.Info("Licence: activated for " + p.CompanyName + " / " + p.BranchName + ", "
                                + p.Plan + " until " + (p.Until ?? "no end date"));
                    // Called directly, unlike the dispatcher-queued RefreshOnUi in
                    // CheckOnlineAsync.
                    Refresh();
                    return null;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is WebException)
            {
                Logger.Error(ex, "Licence: activation request failed");
                return "CalmeVia Cloud could not be reached. Check the internet connection and the address.\n(" + Root(ex).Message + ")";
            }
        }

        // ------------------------------------------------------------------
        //  Licence verification (RSA-SHA256)
        // ------------------------------------------------------------------
        /// <summary>Verifies the signed body and its signature and reads the licence. Null when invalid.</summary>
        public static LicencePayload Verify(string payload, string signature)
        {
            // Empty input returns null without logging.
            if (string.IsNullOrEmpty(payload) || string.IsNullOrEmpty(signature)) { return null; }
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.ImportParameters(new RSAParameters
                    {
                        Modulus = Convert.FromBase64String(PublicModulus),
                        Exponent = Convert.FromBase64String(PublicExponent),
                    });
                    // VerifyData hashes the payload's UTF-8 bytes with SHA-256 and checks a PKCS#1
                    // v1.5 signature; malformed Base64 throws, and the catch below turns that into
                    // null.
                    if (!rsa.VerifyData(Encoding.UTF8.GetBytes(payload),
                                        CryptoConfig.MapNameToOID("SHA256"),
                                        Convert.FromBase64String(signature)))
                    {
                        return null;    // forged, or edited after being signed
                    }
                }

                // Read only after the signature check; camel-case names, and dates taken as UTC.
                // Until is a string that ParseDate reads later.
                return JsonConvert.DeserializeObject<LicencePayload>(payload, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Licence: verifying the licence failed");
                return null;
            }
        }

        // ------------------------------------------------------------------
        //  Web client and helpers
        // ------------------------------------------------------------------
        private static HttpClient NewClient(string baseUrl)
        {
            // The trailing slash matters: relative paths such as api/licence/check resolve under a
            // base like /tenant/ only when it ends in a slash; otherwise the last segment is
            // replaced.
            return new HttpClient
            {
                BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/"),
                Timeout = TimeSpan.FromSeconds(30),
            };
        }

        private static string ProblemTitle(string json)
        {
            // Reads the "title" field of a JSON error body; a missing field gives null, and text
            // that is not a JSON object throws and returns null.
            try { return (string)JObject.Parse(json)["title"]; }
            catch { return null; }
        }

        private static Exception Root(Exception ex)
        {
            // Walks down to the innermost exception, whose message is usually the network-level
            // cause.
            while (ex.InnerException != null) { ex = ex.InnerException; }
            return ex;
        }

        private static DateTime? ParseDate(string s)
        {
            DateTime d;
            // Gives midnight with an unspecified kind, which Evaluate compares with the local
            // date.
            return DateTime.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture,
                                          DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        private static DateTime TruncateToMinute(DateTime t)
        {
            // Drops seconds and fractions of a second and marks the result as UTC.
            return new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0, DateTimeKind.Utc);
        }

        private static string AppVersion
        {
            // The four-part assembly version, sent to the cloud with each request.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>Reads the saved licence without throwing when the database is not ready yet.</summary>
        private static LicenceRow SafeLoad()
        {
            // Any error, not only a database that is not ready, gives null.
            try { return LicenceStore.Load(_branchId); } catch { return null; }
        }

        private static void RefreshOnUi()
        {
            Application app = Application.Current;
            // Without a WPF Application, Refresh runs at once on the calling thread; otherwise it
            // is queued without waiting.
            if (app == null) { Refresh(); return; }
            app.Dispatcher.BeginInvoke(new Action(() => Refresh()));
        }

        private static void RaiseChanged()
        {
            // A local copy, so a handler removed meanwhile cannot leave a null delegate between
            // the check and the call.
            Action<LicenceStatus> handler = StatusChanged;
            if (handler == null) { return; }

            Application app = Application.Current;
            // Current is read when the handler runs, not when this method is called.
            if (app == null || app.Dispatcher.CheckAccess()) { handler(Current); }
            else { app.Dispatcher.BeginInvoke((Action)(() => handler(Current))); }
        }

        // Answer of api/licence/activate and api/licence/check
        private class LicenceResponse
        {
            /// <summary>
            /// Kept as the raw string, because the signature covers these exact bytes.
            /// </summary>
            public string Payload { get; set; }
            public string Signature { get; set; }
            /// <summary>
            /// Only the activation answer has to carry the device id and secret; CheckOnlineAsync
            /// ignores them.
            /// </summary>
            public int? DeviceId { get; set; }
            public string DeviceSecret { get; set; }
        }
    }
}
