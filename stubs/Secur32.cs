// Stand-in for the platform's Win32 user-name call: reads the full name from /etc/passwd.
using System;
using System.IO;
using System.Linq;

namespace BrimerelFisher.Foundation.NativeMethods.Win32
{
    /// <summary>
    /// The current user's identity as the operating system keeps it.
    /// </summary>
    public static class Secur32
    {
        /// <summary>
        /// The comment field of the current user's /etc/passwd entry up to the first comma; empty when there is none.
        /// </summary>
        public static string GetCurrentUserFullName()
        {
            if (!File.Exists("/etc/passwd"))
            {
                return string.Empty;
            }

            var fields = File.ReadLines("/etc/passwd")
                .Select(line => line.Split(':'))
                .FirstOrDefault(entry => entry.Length > 4 && entry[0] == Environment.UserName);
            return fields?[4].Split(',')[0] ?? string.Empty;
        }
    }
}
