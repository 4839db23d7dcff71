using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PelnoMex.Methods.Windows {
    /// <summary>
    /// Reads the advanced audit policy through advapi32's Audit API. A failing call throws
    /// Win32Exception. Every buffer the API returns is freed with AuditFree.
    /// </summary>
    public class AdvancedAuditPolicyWrapper {
        /// <summary>
        /// Enum.ToString of 3 gives "Success, Failure", the status text the tests expect. A value
        /// of 4 gives "None".
        /// </summary>
        [Flags]
        public enum AuditingInformationFlags : uint {
            Success = 1,
            Failure = 2,
            None = 4
        }

        /// <summary>
        /// AUDIT_POLICY_INFORMATION.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AuditPolicyInformation {
            public Guid AuditSubCategoryGuid;
            public AuditingInformationFlags AuditingInformation;
            public Guid AuditCategoryGuid;
        }

        #region externs
        /// <summary>
        /// The native functions return a one-byte BOOLEAN. Without U1, bool marshals as a four-byte
        /// BOOL and reads stray bytes.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AuditEnumerateCategories(out IntPtr ppAuditCategoriesArray, out uint pCountReturned);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AuditEnumerateSubCategories(ref Guid pAuditCategoryGuid, [MarshalAs(UnmanagedType.U1)] bool bRetrieveAllSubCategories, out IntPtr ppAuditSubCategoriesArray, out uint pCountReturned);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AuditLookupCategoryNameW(ref Guid pAuditCategoryGuid, out IntPtr ppszCategoryName);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AuditLookupSubCategoryNameW(ref Guid pAuditSubCategoryGuid, out IntPtr ppszSubCategoryName);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        private static extern bool AuditQuerySystemPolicy(ref Guid pSubCategoryGuids, uint dwPolicyCount, out IntPtr ppAuditPolicy);

        [DllImport("advapi32.dll")]
        private static extern void AuditFree(IntPtr buffer);
        #endregion

        public Guid[] GetCategoryIdentifiers() {
            // GetLastWin32Error must be read straight after the failing call, before any other
            // P/Invoke overwrites the error; SetLastError = true makes it available.
            if (!AuditEnumerateCategories(out IntPtr buffer, out uint count)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return ReadGuids(buffer, count);
        }

        public Guid[] GetSubCategoryIdentifiers(Guid categoryGuid) {
            // With false, only this category's subcategories are returned.
            if (!AuditEnumerateSubCategories(ref categoryGuid, false, out IntPtr buffer, out uint count)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return ReadGuids(buffer, count);
        }

        public string GetCategoryDisplayName(Guid categoryGuid) {
            if (!AuditLookupCategoryNameW(ref categoryGuid, out IntPtr buffer)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return ReadName(buffer);
        }

        public string GetSubCategoryDisplayName(Guid subCategoryGuid) {
            if (!AuditLookupSubCategoryNameW(ref subCategoryGuid, out IntPtr buffer)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return ReadName(buffer);
        }

        public AuditPolicyInformation GetSystemPolicy(Guid subCategoryGuid) {
            // A count of 1 queries one subcategory, so the buffer holds exactly one structure.
            if (!AuditQuerySystemPolicy(ref subCategoryGuid, 1, out IntPtr buffer)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            // The structure is copied into managed memory before AuditFree runs, so the returned
            // value never refers to the freed buffer.
            try {
                return (AuditPolicyInformation)Marshal.PtrToStructure(buffer, typeof(AuditPolicyInformation));
            }
            finally {
                AuditFree(buffer);
            }
        }

        /// <summary>
        /// The buffer holds count GUIDs back to back, 16 bytes each: element 2 starts at offset 32.
        /// The buffer is freed even when reading throws, and a count of 0 gives an empty array.
        /// </summary>
        private static Guid[] ReadGuids(IntPtr buffer, uint count) {
            try {
                var guids = new Guid[count];
                var size = Marshal.SizeOf(typeof(Guid));
                for (var i = 0; i < count; i++) {
                    guids[i] = (Guid)Marshal.PtrToStructure(IntPtr.Add(buffer, i * size), typeof(Guid));
                }
                return guids;
            }
            finally {
                AuditFree(buffer);
            }
        }

        private static string ReadName(IntPtr buffer) {
            try {
                // The name is copied into a managed string before the buffer is freed.
                return Marshal.PtrToStringUni(buffer);
            }
            finally {
                AuditFree(buffer);
            }
        }
    }
}
