using System;
using Microsoft.Win32;

namespace PelnoMex.Methods.Windows {
    /// <summary>
    /// Registry reads that never throw: an absent key or value gives "" or 0.
    /// </summary>
    public static class RegistryMethods {
        public static string GetStringValue(RegistryHive hive, string keyPath, string valueName) {
            try {
                using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(keyPath)) {
                    // Only the lookup is guarded here; the key overload below has no catch of its
                    // own.
                    return key == null ? "" : GetStringValue(key, valueName);
                }
            }
            catch {
                return "";
            }
        }

        public static string GetStringValue(RegistryKey key, string valueName) {
            // No catch: a null or disposed key throws to the caller.
            var value = key.GetValue(valueName);
            // Any value kind becomes text. A DWORD gives its decimal digits; a binary value gives
            // "System.Byte[]".
            return value == null ? "" : value.ToString();
        }

        public static int GetIntValue(RegistryHive hive, string keyPath, string valueName) {
            try {
                using (RegistryKey key = OpenBaseKey(hive).OpenSubKey(keyPath)) {
                    var value = key?.GetValue(valueName);
                    // Convert.ToInt32 parses string values too, so "600" reads 600. Text that is
                    // not a number throws, and the catch turns it into 0.
                    return value == null ? 0 : Convert.ToInt32(value);
                }
            }
            catch {
                return 0;
            }
        }

        /// <summary>
        /// True when HKEY_USERS holds the hive of this SID, that is when the user's registry is
        /// loaded.
        /// </summary>
        public static bool IsUserRegistryDataLoaded(string sid) {
            // Null or empty names no user hive, so no lookup is made.
            if (string.IsNullOrEmpty(sid)) {
                return false;
            }
            try {
                using (RegistryKey key = OpenBaseKey(RegistryHive.Users).OpenSubKey(sid)) {
                    return key != null;
                }
            }
            catch {
                return false;
            }
        }

        private static RegistryKey OpenBaseKey(RegistryHive hive) {
            // A 64-bit OS always gets the 64-bit view, even from a 32-bit process, so reads are
            // not redirected under WOW6432Node.
            return RegistryKey.OpenBaseKey(hive, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
        }
    }
}
