using System;
using System.Globalization;
using System.Windows.Forms;

// This Class just for Handling DT 
namespace Public_Lib
{
    /// <summary>
    /// Class for Date time manipulation
    /// </summary>
    public class Class_DateTime
    {

        // Convert date and time to Different Formats
        #region Date and time conversion methods

        public string SqlDate(DateTime UnformatedDate)
        {
            // Invariant culture keeps digits and separators fixed whatever the machine's regional
            // settings are, so SQL Server always receives the same text.
            return UnformatedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        public string SqlDateTime(DateTime UnFormatedDateTime)
        {
            // HH gives 24-hour time and fff appends three digits of milliseconds.
            return UnFormatedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public string Date_MMMDDYYYY(DateTime UnformatedDate)
        {
            return UnformatedDate.ToString("MMM-dd-yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Under the invariant culture MMM yields English month abbreviations.
        /// </summary>
        public string Date_DDMMMYYYY(DateTime UnformatedDate)
        {
            return UnformatedDate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture);
        }

        #endregion Date and time conversion methods

    }
}
