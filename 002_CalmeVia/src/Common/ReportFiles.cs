using System;
using System.IO;

namespace CalmeVia.Common
{
    /// <summary>
    /// Resolves .rdlc definition files, which ship next to the executable
    /// rather than inside the compiled assembly.
    /// </summary>
    public static class ReportFiles
    {
        /// <summary>
        /// Throws FileNotFoundException carrying the full path when the file is absent, rather than
        /// returning a path that does not exist.
        /// </summary>
        public static string PathOf(string fileName)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException(
                    "Report definition '" + fileName + "' was not found next to CalmeVia.exe.", path);
            }
            return path;
        }
    }
}
