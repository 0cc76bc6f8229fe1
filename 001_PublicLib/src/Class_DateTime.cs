using System;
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
            return UnformatedDate.ToString("yyyy-MM-dd");
        }

        public string SqlDateTime(DateTime UnFormatedDateTime)
        {
            return UnFormatedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        public string Date_MMMDDYYYY(DateTime UnformatedDate)
        {
            return UnformatedDate.ToString("MMM-dd-yyyy");
        }

        public string Date_DDMMMYYYY(DateTime UnformatedDate)
        {
            return UnformatedDate.ToString("dd-MMM-yyyy");
        }

        #endregion Date and time conversion methods

    }
}
