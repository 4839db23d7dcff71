using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace PelnoMex.Methods.Windows {
    /// <summary>
    /// Endpoint probes shared with other callers. Each swallows its own errors and leaves the
    /// fields it could not read at "" or DateTime.MinValue.
    /// </summary>
    public static class GetEndpointMethods {
        /// <summary>
        /// The first DNS server of the first interface that is up and has one, with that
        /// interface's DNS suffix.
        /// </summary>
        public static (string IpAddress, string Suffix) GetDnsAdress() {
            try {
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up)) {
                    var properties = nic.GetIPProperties();
                    var dns = properties.DnsAddresses.FirstOrDefault();
                    if (dns != null) {
                        return (dns.ToString(), properties.DnsSuffix ?? "");
                    }
                }
            }
            catch {
            }

            return ("", "");
        }

        public static (string Manufacturer, string Model, string ProductNumber) GetManufacturer() {
            try {
                using (ManagementClass moClass = new ManagementClass("Win32_ComputerSystem")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        return (Utility.WmiToString(wmi, "Manufacturer"), Utility.WmiToString(wmi, "Model"), Utility.WmiToString(wmi, "SystemSKUNumber"));
                    }
                }
            }
            catch {
            }

            return ("", "", "");
        }

        public static (string SerialNumber, DateTime BiosDate) GetBiosInfo() {
            try {
                using (ManagementClass moClass = new ManagementClass("Win32_BIOS")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        return (Utility.WmiToString(wmi, "SerialNumber"), Utility.WmiToDate(wmi, "ReleaseDate"));
                    }
                }
            }
            catch {
            }

            return ("", DateTime.MinValue);
        }
    }
}
