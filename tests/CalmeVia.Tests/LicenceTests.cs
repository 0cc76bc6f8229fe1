/*
 * Tests LicenceManager.Evaluate on rows signed the same way LicenceStore signs them at start: the
 * trial countdown and its severity, the end of the trial, trial fields changed after signing, a
 * clock turned back, an unsigned activation, and signatures that do not depend on the culture.
 * Trial builds a row and then computes TrialSig over its fields, so any field changed afterwards
 * fails the check. Now is read once, when the class is first used, and Today is its local date, so
 * every test measures days from the same instant.
 */
using System;
using System.Globalization;
using System.Threading;
using CalmeVia.Licensing;
using Xunit;

namespace CalmeVia.Tests
{
    /// <summary>
    /// The licence's own evaluation, on rows signed through LicenceStore as the start signs them.
    /// Only the states reachable without a licence key are reached.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// Evaluate receives the UTC instant, while trial days are counted in local calendar dates.
        /// </summary>
        private static readonly DateTime Now = DateTime.UtcNow;
        private static readonly DateTime Today = Now.ToLocalTime().Date;

        /// <summary>
        /// NewTrialDays gives the 14-day trial that the headlines below expect. The branch and
        /// installation id are fixed so the checks are repeatable.
        /// </summary>
        private static LicenceRow Trial(DateTime start, int days = LicenceStore.NewTrialDays)
        {
            var row = new LicenceRow { BranchId = 3, InstallationId = "0f8e3c1d2b4a4e6f9a7b5c3d1e2f4a6b", TrialStart = start, TrialDays = days };
            // The signature is computed last, after every field it covers has been set.
            row.TrialSig = LicenceStore.TrialCheck(row);
            return row;
        }

        [Fact]
        public void NewTrialTakesOrdersWithAWarning()
        {
            // A trial started today has 14 days left, counting today. Until is today + 13, the
            // last day on which orders can be taken.
            LicenceStatus s = LicenceManager.Evaluate(Trial(Today), Now);

            Assert.Equal(LicenceState.Trial, s.State);
            Assert.True(s.CanTakeOrders);
            Assert.Equal(LicenceSeverity.Warning, s.Severity);
            Assert.Equal("Trial · 14 days left", s.Headline);
            Assert.Equal("Trial", s.Plan);
            Assert.Equal(Today.AddDays(13), s.Until);
            // ExistingInstallDays gives 30 days and a "Not activated" headline instead of "Trial".
            Assert.StartsWith("Not activated · 30 days left", LicenceManager.Evaluate(Trial(Today, LicenceStore.ExistingInstallDays), Now).Headline);
        }

        [Fact]
        public void LastTrialDayIsDangerAndTheDayAfterStopsOrders()
        {
            // A start 13 days back leaves 14 − 13 = 1 day, which is shown as Danger. A start 14
            // days back leaves none, which gives TrialEnded.
            LicenceStatus last = LicenceManager.Evaluate(Trial(Today.AddDays(-13)), Now);
            Assert.True(last.CanTakeOrders);
            Assert.Equal(LicenceSeverity.Danger, last.Severity);
            Assert.Equal("Trial · 1 day left", last.Headline);

            LicenceStatus ended = LicenceManager.Evaluate(Trial(Today.AddDays(-14)), Now);
            Assert.Equal(LicenceState.TrialEnded, ended.State);
            Assert.False(ended.CanTakeOrders);
        }

        [Fact]
        public void TamperedOrMissingTrialDateEndsTheTrial()
        {
            LicenceRow moved = Trial(Today);
            // Each row is changed after signing: the start moved 30 days later, the length raised
            // to 365, or the start removed. The test expects all three to end the trial rather
            // than give Invalid.
            moved.TrialStart = Today.AddDays(30);
            LicenceRow longer = Trial(Today);
            longer.TrialDays = 365;
            LicenceRow noDate = Trial(Today);
            noDate.TrialStart = null;

            foreach (LicenceRow row in new[] { moved, longer, noDate })
            {
                LicenceStatus s = LicenceManager.Evaluate(row, Now);
                Assert.Equal(LicenceState.TrialEnded, s.State);
                Assert.False(s.CanTakeOrders);
            }
        }

        [Fact]
        public void ClockTurnedBackBlocksOnlyWithASignedFurthestDate()
        {
            LicenceRow row = Trial(Today);
            // MaxSeenUtc records the furthest time seen. Two days ahead of now means the clock
            // went back. Its signature covers the branch and that time.
            row.MaxSeenUtc = Now.AddDays(2);
            row.MaxSeenSig = LicenceStore.MaxSeenCheck(row.BranchId, row.MaxSeenUtc.Value);
            LicenceStatus back = LicenceManager.Evaluate(row, Now);
            Assert.Equal(LicenceState.ClockBack, back.State);
            Assert.False(back.CanTakeOrders);

            // A signature made for a time a minute off no longer matches, so the furthest date is
            // ignored and the trial state returns.
            row.MaxSeenSig = LicenceStore.MaxSeenCheck(row.BranchId, row.MaxSeenUtc.Value.AddMinutes(1));
            Assert.Equal(LicenceState.Trial, LicenceManager.Evaluate(row, Now).State);

            // A correctly signed furthest date 12 hours ahead still gives Trial, so a lead that
            // small is tolerated.
            row.MaxSeenUtc = Now.AddHours(12);
            row.MaxSeenSig = LicenceStore.MaxSeenCheck(row.BranchId, row.MaxSeenUtc.Value);
            Assert.Equal(LicenceState.Trial, LicenceManager.Evaluate(row, Now).State);
        }

        [Fact]
        public void UnsignedActivationIsInvalid()
        {
            LicenceRow row = Trial(Today);
            row.DeviceId = 7;
            // The payload names this row's installation and the Pro plan. Only the signature is
            // wrong.
            row.Payload = "{\"installationId\":\"" + row.InstallationId + "\",\"plan\":\"Pro\"}";
            // One signature is not base64 at all and the other is base64 that does not verify.
            // Both must give Invalid rather than an exception.
            foreach (string signature in new[] { "not base64!", Convert.ToBase64String(new byte[256]) })
            {
                row.Signature = signature;
                LicenceStatus s = LicenceManager.Evaluate(row, Now);
                Assert.Equal(LicenceState.Invalid, s.State);
                Assert.Equal("Licence not valid", s.Headline);
                Assert.False(s.CanTakeOrders);
            }

            // Without a device the row is not activated: the trial decides.
            row.DeviceId = null;
            Assert.Equal(LicenceState.Trial, LicenceManager.Evaluate(row, Now).State);
        }

        [Fact]
        public void SignaturesDoNotDependOnTheRegionalFormat()
        {
            // A fixed date and time make the signed text the same on every run.
            LicenceRow row = Trial(new DateTime(2025, 3, 1));
            DateTime seen = new DateTime(2025, 3, 1, 10, 30, 0, DateTimeKind.Utc);
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            try
            {
                // The signatures are made under en-US and then compared with those made under
                // ar-SA, whose default calendar is not Gregorian. They must match, so the signed
                // text cannot use the current culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                string trial = LicenceStore.TrialCheck(row), maxSeen = LicenceStore.MaxSeenCheck(3, seen);
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");
                Assert.Equal(trial, LicenceStore.TrialCheck(row));
                Assert.Equal(maxSeen, LicenceStore.MaxSeenCheck(3, seen));
                // Below a second the signed text is the same; a minute later it is not.
                Assert.Equal(maxSeen, LicenceStore.MaxSeenCheck(3, seen.AddMilliseconds(400)));
                Assert.NotEqual(maxSeen, LicenceStore.MaxSeenCheck(3, seen.AddMinutes(1)));
            }
            finally
            {
                // The culture is restored so the tests that follow keep the thread's original
                // format.
                Thread.CurrentThread.CurrentCulture = before;
            }
        }
    }
}
