/*
 * Reads the current user name, the full name from Secur32 and the machine name once, when
 * constructed, and exposes them as read-only values.
 */
using System;

using BrimerelFisher.Foundation.NativeMethods.Win32;

namespace Brimerel.Xcalibur.Service.Auditing
{
    public class BaseAuditInformation
    {
        public BaseAuditInformation()
        {
            UserName = Environment.UserName;
            UserFullName = Secur32.GetCurrentUserFullName();
            ComputerName = Environment.MachineName;
        }

        public string UserName { get; }

        public string UserFullName { get; }

        public string ComputerName { get; }
    }
}
