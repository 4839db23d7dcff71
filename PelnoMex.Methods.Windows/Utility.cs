using System;
using System.Management;

namespace PelnoMex.Methods.Windows {
    /// <summary>
    /// Reads one WMI property as a plain value. A missing or null property gives "", false, 0 or
    /// DateTime.MinValue.
    /// </summary>
    public static class Utility {
        public static string WmiToString(ManagementObject wmi, string propertyName) {
            var value = WmiValue(wmi, propertyName);
            return value == null ? "" : value.ToString();
        }

        public static bool WmiToBool(ManagementObject wmi, string propertyName) {
            var value = WmiValue(wmi, propertyName);
            return value != null && Convert.ToBoolean(value);
        }

        public static int WmiToInt(ManagementObject wmi, string propertyName) {
            var value = WmiValue(wmi, propertyName);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        public static long WmiToLong(ManagementObject wmi, string propertyName) {
            var value = WmiValue(wmi, propertyName);
            return value == null ? 0 : Convert.ToInt64(value);
        }

        /// <summary>
        /// WMI dates are CIM datetime text, such as "20240131120000.000000+060".
        /// </summary>
        public static DateTime WmiToDate(ManagementObject wmi, string propertyName) {
            var value = WmiValue(wmi, propertyName);
            return value == null ? DateTime.MinValue : ManagementDateTimeConverter.ToDateTime(value.ToString());
        }

        private static object WmiValue(ManagementObject wmi, string propertyName) {
            try {
                return wmi[propertyName];
            }
            catch (ManagementException) {
                // WMI throws "Not found" for a property the class does not have.
                return null;
            }
        }
    }
}
