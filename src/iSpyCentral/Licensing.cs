/*
 * Builds this machine's fingerprint once per process and caches it for later reads. The machine
 * name and the MAC addresses of every non-loopback interface are joined and hashed with SHA-1.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace iSpyCentral
{
    public static class Licensing
    {
        private static string _value;

        /// <summary>
        /// This machine's fingerprint, which a licence is bound to.
        /// </summary>
        public static string Value
        {
            get
            {
                if (_value == null)
                {
                    // Sorting the MAC strings keeps the fingerprint the same whatever order the
                    // interfaces are listed in.
                    var macs = NetworkInterface.GetAllNetworkInterfaces()
                        .Where(p => p.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                        .Select(p => p.GetPhysicalAddress().ToString()).OrderBy(p => p);
                    var source = Environment.MachineName + "|" + string.Join(",", macs);
                    using (var sha = SHA1.Create())
                    {
                        // Yields 40 uppercase hex characters, the 20-byte hash with BitConverter's
                        // dashes removed.
                        _value = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(source))).Replace("-", "");
                    }
                }
                return _value;
            }
        }
    }
}
