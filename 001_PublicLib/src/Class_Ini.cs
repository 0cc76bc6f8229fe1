/*
 * Reads and writes key/value entries in a Windows INI file through the kernel32 profile-string
 * functions, keeping the target path in one field. The parameterless constructor points at
 * setup.ini in the application base directory, and the other constructor takes any path. FilePath
 * can change the path later, and every read and write goes to whichever path is current at the
 * time of the call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Public_Lib
{
    /// <summary>
    /// Class for Writing and Reading From Ini files
    /// </summary>
    public class Class_Ini
    {
        private string filePath = "";

        /// <summary>
        /// Required For windows api for ini internall operation
        /// </summary>
        #region Windows API Declerations

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #endregion Windows API Declerations

        #region Regular Constructor

        public Class_Ini(string filePath)
        {
            this.filePath = filePath;
        }

        public Class_Ini()
        {
            this.filePath = AppDomain.CurrentDomain.BaseDirectory + "\\setup.ini";
        }

        #endregion Regular Constructor

        #region Required Methods for write and read

        /// <summary>
        /// Method for Writing Ini file
        /// </summary>
        public void Write(string section, string key, string value)
        {
            // Sends the call straight to the API; its return value is ignored, so a failed write
            // is not reported to the caller.
            WritePrivateProfileString(section, key, value, filePath);
        }

        /// <summary>
        /// Method for Reading Ini file
        /// </summary>
        public string Read(string section, string key, string DefaultValue = "")
        {
            StringBuilder temp = new StringBuilder(255);
            // The API default passed here is empty, so a missing key and a key with an empty value
            // give the same result; the 255-character buffer holds at most 254 characters of
            // value.
            GetPrivateProfileString(section, key, "", temp, 255, filePath);
            // A caller default replaces the read only when the read is empty and the default is
            // non-empty; with DefaultValue left at "" the empty read is returned unchanged.
            if (temp.ToString() == "" && DefaultValue != "")
            {
                return DefaultValue;
            }
            else
            {
                return temp.ToString();
            }
        }

        public int ReadInteger(string section, string key, int DefaultValue = 0 )
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", temp, 255, filePath);
            // A missing or empty key returns DefaultValue; any other text goes to int.Parse, so
            // "12" gives 12 while "12a" throws FormatException to the caller.
            if (string.IsNullOrEmpty(temp.ToString()))
            {
                return DefaultValue;
            }
            else
            {
                return int.Parse(temp.ToString());
            }

        }
        #endregion Required Methods for write and read

        public string FilePath
        {
            get
            {
                return filePath;
            }

            set
            {
                filePath = value;
            }
        }
    }
}
