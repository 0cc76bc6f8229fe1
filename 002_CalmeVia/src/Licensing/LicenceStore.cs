/*
 * Keeps one licence row per branch in a SQL Server table, creating the table and the row on demand
 * and recording activation, licence refresh, revocation and check-error results against it.
 * LoadOrCreate has to run for a branch before the Save methods have any effect, because each of
 * them is a plain UPDATE keyed on BranchId and matches nothing when the row is missing. The trial
 * fields and the furthest clock value seen are each stamped with an HMAC-SHA256 over a fixed text
 * layout, and TrialCheck and MaxSeenCheck are public so the same value can be recomputed from a
 * row. TerminalRank orders terminal ids to give a caller its position and the total count.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EvvaTra.Domain;
using CalmeVia.Common;

namespace CalmeVia.Licensing
{
    /// <summary>The trial clock, any activation, the caller's rank</summary>
    public static class LicenceStore
    {
        public const string Table = "TblCalmeViaLicence";

        // A new installation gets 14 days. One that already has tickets -
        // existing data, not a demo - gets 30, because the customer did
        // not choose to try the product.
        public const int NewTrialDays = 14;
        public const int ExistingInstallDays = 30;

        /// <summary>
        /// HMAC key behind both TrialCheck and MaxSeenCheck; a different key gives different
        /// signatures, so values stored under the old key no longer equal a recomputed one.
        /// </summary>
        static readonly byte[] CheckKey = Encoding.UTF8.GetBytes("REPLACE_WITH_TRIAL_CHECK_KEY");

        /// <summary>
        /// The OBJECT_ID guard creates the table only when it is missing, so the statement can run
        /// on every LoadOrCreate. The TrialDays default is never used by the insert below, which
        /// always supplies a value.
        /// </summary>
        const string CreateSql = @"
IF OBJECT_ID(N'dbo.TblCalmeViaLicence', N'U') IS NULL
CREATE TABLE dbo.TblCalmeViaLicence (
    BranchId int NOT NULL CONSTRAINT PK_TblCalmeViaLicence PRIMARY KEY,
    InstallationId nvarchar(40) NOT NULL,
    TrialStart date NULL,
    TrialDays int NOT NULL CONSTRAINT DF_TblCalmeViaLicence_TrialDays DEFAULT 14,
    TrialSig nvarchar(100) NULL,
    CloudUrl nvarchar(300) NULL,
    DeviceId int NULL,
    DeviceSecret nvarchar(200) NULL,
    Payload nvarchar(max) NULL,
    Signature nvarchar(max) NULL,
    Revoked nvarchar(400) NULL,
    LastCheckUtc datetime2 NULL,
    LastCheckError nvarchar(400) NULL,
    MaxSeenUtc datetime2 NULL,
    MaxSeenSig nvarchar(100) NULL,
    CreatedUtc datetime2 NOT NULL CONSTRAINT DF_TblCalmeViaLicence_Created DEFAULT SYSUTCDATETIME())";

        /// <summary>Loads this branch's row, creating it - with the trial
        /// started - on first run after the upgrade.</summary>
        public static LicenceRow LoadOrCreate(int branchId)
        {
            using (var db = new DataContext())
            {
                db.Database.ExecuteSqlCommand(CreateSql);
                var row = Read(db, branchId);
                if (row != null) return row;

                // Any row at all in TblTickets counts as an existing installation and selects
                // ExistingInstallDays over NewTrialDays.
                var existing = db.Database.SqlQuery<int>(
                    "SELECT CASE WHEN EXISTS (SELECT 1 FROM dbo.TblTickets) THEN 1 ELSE 0 END").First() == 1;
                // TrialStart is the local date with no time part, and InstallationId is a
                // 32-character hex Guid with no dashes.
                row = new LicenceRow
                {
                    BranchId = branchId,
                    InstallationId = Guid.NewGuid().ToString("N"),
                    TrialStart = DateTime.Today,
                    TrialDays = existing ? ExistingInstallDays : NewTrialDays,
                };
                // The signature is computed before the insert so the stored TrialSig matches the
                // exact values inserted with it.
                row.TrialSig = TrialCheck(row);
                try
                {
                    // WHERE NOT EXISTS makes the insert write nothing when a row for this branch
                    // already exists. A clash on the primary key still raises SqlException, which
                    // is caught below.
                    db.Database.ExecuteSqlCommand(
                        @"INSERT dbo.TblCalmeViaLicence (BranchId, InstallationId, TrialStart, TrialDays, TrialSig)
                          SELECT @b, @i, @s, @d, @g WHERE NOT EXISTS (SELECT 1 FROM dbo.TblCalmeViaLicence WHERE BranchId = @b)",
                        new SqlParameter("@b", row.BranchId), new SqlParameter("@i", row.InstallationId),
                        new SqlParameter("@s", row.TrialStart.Value), new SqlParameter("@d", row.TrialDays),
                        new SqlParameter("@g", row.TrialSig));
                    Logger.Info("Licence: " + (existing ? "existing installation, " + ExistingInstallDays + " days to activate" : NewTrialDays + "-day trial started"));
                }
                catch (SqlException ex)
                {
                    // Another terminal won by a moment. Whatever it wrote
                    // is what we want to read next.
                    Logger.Error(ex, "Licence: creating the row failed; reading it again");
                }
                // Re-reading returns whichever row was stored, possibly another terminal's. The
                // in-memory row is returned only when no row can be read, and its InstallationId
                // then exists nowhere in the table.
                return Read(db, branchId) ?? row;
            }
        }

        /// <summary>Read without side effects - no row, no row.</summary>
        public static LicenceRow Load(int branchId)
        {
            // Returns null when the branch has no row; unlike LoadOrCreate it never runs CreateSql
            // or inserts.
            using (var db = new DataContext()) return Read(db, branchId);
        }

        static LicenceRow Read(DataContext db, int branchId)
        {
            // TrialStart is stored as date and cast to datetime here before it reaches
            // LicenceRow.TrialStart. FirstOrDefault gives null for an unknown branch.
            return db.Database.SqlQuery<LicenceRow>(
                @"SELECT BranchId, InstallationId, CAST(TrialStart AS datetime) AS TrialStart, TrialDays, TrialSig,
                         CloudUrl, DeviceId, DeviceSecret, Payload, Signature, Revoked, LastCheckUtc, LastCheckError,
                         MaxSeenUtc, MaxSeenSig
                  FROM dbo.TblCalmeViaLicence WHERE BranchId = @b", new SqlParameter("@b", branchId)).FirstOrDefault();
        }

        /// <summary>
        /// Activation stores the device identity together with the signed payload, clears Revoked
        /// and LastCheckError, and stamps LastCheckUtc with the server's UTC clock.
        /// </summary>
        public static void SaveActivation(int branchId, string cloudUrl, int deviceId, string secret, string payload, string signature)
        {
            Execute(@"UPDATE dbo.TblCalmeViaLicence SET CloudUrl = @u, DeviceId = @d, DeviceSecret = @s, Payload = @p, Signature = @g,
                      Revoked = NULL, LastCheckUtc = SYSUTCDATETIME(), LastCheckError = NULL WHERE BranchId = @b",
                new SqlParameter("@b", branchId), new SqlParameter("@u", cloudUrl), new SqlParameter("@d", deviceId),
                new SqlParameter("@s", secret), new SqlParameter("@p", payload), new SqlParameter("@g", signature));
        }

        /// <summary>
        /// A refresh replaces only Payload and Signature; CloudUrl, DeviceId and DeviceSecret stay
        /// as activation left them.
        /// </summary>
        public static void SaveLicence(int branchId, string payload, string signature)
        {
            Execute(@"UPDATE dbo.TblCalmeViaLicence SET Payload = @p, Signature = @g, Revoked = NULL,
                      LastCheckUtc = SYSUTCDATETIME(), LastCheckError = NULL WHERE BranchId = @b",
                new SqlParameter("@b", branchId), new SqlParameter("@p", payload), new SqlParameter("@g", signature));
        }

        /// <summary>
        /// Only the error text changes, so LastCheckUtc keeps the time of the last check that got
        /// an answer. Trim keeps the text within the nvarchar(400) column.
        /// </summary>
        public static void SaveCheckError(int branchId, string error)
        {
            Execute("UPDATE dbo.TblCalmeViaLicence SET LastCheckError = @e WHERE BranchId = @b", new SqlParameter("@b", branchId), new SqlParameter("@e", Trim(error, 400)));
        }

        /// <summary>
        /// A revocation counts as a completed check: LastCheckUtc is stamped and any error is
        /// cleared, while Payload and Signature are left in place.
        /// </summary>
        public static void SaveRevoked(int branchId, string reason)
        {
            Execute(@"UPDATE dbo.TblCalmeViaLicence SET Revoked = @r, LastCheckUtc = SYSUTCDATETIME(), LastCheckError = NULL
                      WHERE BranchId = @b", new SqlParameter("@b", branchId), new SqlParameter("@r", Trim(reason, 400)));
        }

        /// <summary>Only ever written forward.</summary>
        public static void SaveMaxSeen(int branchId, DateTime utc)
        {
            // The WHERE clause keeps MaxSeenUtc from moving back. With 10:00 stored, saving 09:59
            // or 10:00 updates nothing and saving 10:05 writes the new time with its signature.
            Execute("UPDATE dbo.TblCalmeViaLicence SET MaxSeenUtc = @t, MaxSeenSig = @g WHERE BranchId = @b AND (MaxSeenUtc IS NULL OR MaxSeenUtc < @t)",
                new SqlParameter("@b", branchId), new SqlParameter("@t", utc), new SqlParameter("@g", MaxSeenCheck(branchId, utc)));
        }

        public static string TrialCheck(LicenceRow r)
        {
            // Invariant culture keeps the text the same under any machine locale, giving for
            // example "trial|3|<installation id>|yyyy-MM-dd|14".
            return Mac(string.Format(CultureInfo.InvariantCulture, "trial|{0}|{1}|{2:yyyy-MM-dd}|{3}", r.BranchId, r.InstallationId, r.TrialStart, r.TrialDays));
        }

        public static string MaxSeenCheck(int branchId, DateTime utc)
        {
            // Only whole seconds enter the text, so two times within the same second produce the
            // same signature.
            return Mac(string.Format(CultureInfo.InvariantCulture, "seen|{0}|{1:yyyy-MM-ddTHH:mm:ss}", branchId, utc));
        }

        static string Mac(string text)
        {
            // A new HMAC instance per call; the 32-byte hash becomes 44 Base64 characters, which
            // fits the nvarchar(100) signature columns.
            using (var mac = new HMACSHA256(CheckKey)) return Convert.ToBase64String(mac.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>1-based position among the terminals this branch has;
        /// a terminal not among them comes after the last.</summary>
        public static (int Rank, int Count) TerminalRank(int branchId, int terminalId)
        {
            using (var db = new DataContext())
            {
                // Terminals with a null BranchId are counted with the branch's own, and ordering
                // by Id fixes each terminal's position.
                var ids = db.Database.SqlQuery<int>(
                    "SELECT Id FROM dbo.TblTerminals WHERE BranchId = @b OR BranchId IS NULL ORDER BY Id",
                    new SqlParameter("@b", branchId)).ToArray();
                int at = Array.IndexOf(ids, terminalId);
                // With ids [4, 7, 9], terminal 7 gives (2, 3) and terminal 12 gives (4, 3); with
                // no terminals any caller gets (1, 0).
                return (at < 0 ? ids.Length + 1 : at + 1, ids.Length);
            }
        }

        static void Execute(string sql, params SqlParameter[] p)
        {
            // Each call opens its own context, so consecutive Save calls do not share a
            // transaction.
            using (var db = new DataContext()) db.Database.ExecuteSqlCommand(sql, p);
        }

        /// <summary>
        /// Null passes through unchanged; a 500-character string is cut to its first 400.
        /// </summary>
        static string Trim(string s, int max) { return s == null || s.Length <= max ? s : s.Substring(0, max); }
    }
}
