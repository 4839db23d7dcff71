// Stand-in for System.DirectoryServices.AccountManagement on the local machine (not the real
// thing): accounts and groups are the machine file's Win32_UserAccount and Win32_Group instances,
// and a user is a member of a group when a Win32_GroupUser instance links the two by their Name keys.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using PelnoMex.Stubs.WindowsHost;

namespace System.DirectoryServices.AccountManagement {
    public enum ContextType {
        Machine
    }

    public enum IdentityType {
        SamAccountName
    }

    public class PrincipalContext : IDisposable {
        public PrincipalContext(ContextType contextType) {
        }

        public void Dispose() {
        }
    }

    public class GroupPrincipal {
        internal string Name { get; private set; }

        /// <summary>
        /// Null when the machine has no group of that name.
        /// </summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue) {
            var name = Accounts.FindName("Win32_Group", identityValue);
            return name == null ? null : new GroupPrincipal { Name = name };
        }
    }

    public class UserPrincipal {
        internal string Name { get; private set; }

        /// <summary>
        /// Null when the machine has no account of that name.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) {
            var name = Accounts.FindName("Win32_UserAccount", identityValue);
            return name == null ? null : new UserPrincipal { Name = name };
        }

        public bool IsMemberOf(GroupPrincipal group) {
            return MachineFile.Instances(MachineFile.DefaultScope, "Win32_GroupUser").Any(link =>
                Accounts.SameName(Accounts.NameKey(link["GroupComponent"]), group.Name) && Accounts.SameName(Accounts.NameKey(link["PartComponent"]), Name));
        }
    }

    internal static class Accounts {
        private static readonly Regex NameKeyPattern = new Regex("[.,]Name=[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);

        public static string FindName(string className, string name) {
            return MachineFile.Instances(MachineFile.DefaultScope, className).Select(account => Convert.ToString(account["Name"])).FirstOrDefault(accountName => SameName(accountName, name));
        }

        /// <summary>
        /// The Name key of an object path such as Win32_Group.Domain="PC",Name="Administrators".
        /// </summary>
        public static string NameKey(object path) {
            var match = NameKeyPattern.Match(Convert.ToString(path));
            return match.Success ? match.Groups[1].Value : null;
        }

        public static bool SameName(string first, string second) {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
