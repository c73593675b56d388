/*
 * Static helpers that report the Windows version, whether the OS is 64-bit, and whether the
 * current user is in the Administrators role.
 */
using System;
using System.Security.Principal;

namespace com.dormetro.windows.SystemKit
{
    public class ICSystemInfo
    {
        public static string OSVersion
        {
            // ToString(3) keeps the major, minor and build numbers and drops the revision.
            get { return Environment.OSVersion.Version.ToString(3); }
        }

        public static string AddressWidth
        {
            get { return Environment.Is64BitOperatingSystem ? "64" : "32"; }
        }

        public static void AccessPermission(out bool isAdministrator)
        {
            using (var identity = WindowsIdentity.GetCurrent())
            {
                isAdministrator = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
