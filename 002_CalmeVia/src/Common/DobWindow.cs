using System;

namespace CalmeVia.Common
{
    /// <summary>
    /// Shared DOB matching for barcode scans.
    ///
    /// <para>
    /// A stored date of birth is matched within a few milliseconds either
    /// side, so values that differ only by rounding still match while a
    /// different date never does.
    /// </para>
    /// </summary>
    public static class DobWindow
    {
        /// <summary>
        /// 3 ms either side makes a 6 ms window, for example 00:00:00.000 matches stored values
        /// from 23:59:59.997 the day before up to 00:00:00.003.
        /// </summary>
        private const double ToleranceMs = 3;

        public static DateTime From(DateTime dob) => dob.AddMilliseconds(-ToleranceMs);

        public static DateTime To(DateTime dob) => dob.AddMilliseconds(ToleranceMs);
    }
}
