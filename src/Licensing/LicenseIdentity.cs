using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ReviewSheet.Licensing
{
    // Snapshot of the machine + user identity used for identity-based
    // entitlement matching. Values come from the logged-on account and the
    // operating system.
    public sealed class LicenseIdentity
    {
        /// <summary>
        /// EXTENDED_NAME_FORMAT value passed to GetUserNameEx.
        /// </summary>
        const int NameDnsDomain = 12;

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetUserNameEx(int nameFormat, StringBuilder userName, ref uint userNameSize);
        public string UserName { get; set; }       // e.g. jdoe, SYSTEM
        public string UserDomain { get; set; }     // e.g. EXAMPLEDOMAIN, NT AUTHORITY
        public string UserDnsDomain { get; set; }  // e.g. CORP.EXAMPLE (missing on a local machine)
        public string ComputerName { get; set; }   // e.g. WORKSTATION01

        /// <summary>
        /// Values are read once at call time and are not refreshed afterwards.
        /// </summary>
        public static LicenseIdentity Current()
        {
            return new LicenseIdentity
            {
                UserName = Environment.UserName,
                UserDomain = Environment.UserDomainName,
                UserDnsDomain = CurrentUserDnsDomain(),
                ComputerName = Environment.MachineName
            };
        }

        static string CurrentUserDnsDomain()
        {
            // Buffer size is in characters, and GetUserNameEx updates it on return.
            uint size = 1024;
            var buffer = new StringBuilder((int)size);
            // Fails for accounts without a DNS domain, such as local accounts. The resulting null
            // means DNS domain rules never match.
            if (!GetUserNameEx(NameDnsDomain, buffer, ref size))
            {
                return null;
            }

            var value = buffer.ToString();
            var slash = value.IndexOf('\\');
            // Keeps the part before the backslash: "CORP.EXAMPLE\jdoe" gives "CORP.EXAMPLE". No
            // backslash, or one in first place, gives null.
            return slash > 0 ? value.Substring(0, slash) : null;
        }
    }
}
