using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using PelnoMex.Common;
using PelnoMex.Methods.Windows;
using Xunit;

namespace PelnoMex.Tests {
    /// <summary>
    /// One endpoint: a machine file and an audit file for the host's stand-ins, registry values in
    /// the tests' own Mono registry, and a portal that answers api/checkip. Built once: the
    /// antivirus probe waits ten seconds.
    /// </summary>
    public class MachineFixture : IDisposable {
        /// <summary>
        /// Carol's S-1-12-1 SID differs from the S-1-5-21 local accounts. Only she gets an
        /// IdentityStore cache entry and no Win32_UserAccount instance.
        /// </summary>
        public const string AliceSid = "S-1-5-21-100-1001", BobSid = "S-1-5-21-100-1002", CarolSid = "S-1-12-1-200-300";
        /// <summary>
        /// A unique folder per fixture, removed in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "pelnomex-" + Guid.NewGuid().ToString("N"));

        public GetMachineInfo MachineInfo { get; }

        public MachineFixture() {
            Directory.CreateDirectory(folder);
            var machine = Environment.MachineName;
            // Domain is the machine name, making these local accounts.
            var account = new Func<string, string, string, bool, JObject>((name, sid, fullName, disabled) => new JObject {
                ["Name"] = name, ["SID"] = sid, ["FullName"] = fullName, ["Caption"] = machine + "\\" + name, ["Domain"] = machine,
                ["LocalAccount"] = true, ["SIDType"] = 1, ["Disabled"] = disabled, ["PasswordRequired"] = true });
            // The group as a WMI object path. Win32_GroupUser entries point at it in
            // GroupComponent.
            var administrators = "Win32_Group.Domain='" + machine + "',Name='Administrators'";
            // The data behind the assertions: a padded processor name that must come back trimmed;
            // two monitor services differing only in case plus a keyboard; two chassis types; one
            // hotfix without a date; Dave, disabled and without a profile, who must not be listed;
            // and Carol made an administrator through an AzureAD member entry.
            var machineFile = new JObject {
                ["root\\cimv2"] = new JObject {
                    ["Win32_Processor"] = new JArray(new JObject { ["Name"] = "  Contoso CPU @ 3.00GHz  " }),
                    ["Win32_ComputerSystem"] = new JArray(new JObject { ["Manufacturer"] = "Contoso", ["Model"] = "Book 13", ["SystemSKUNumber"] = "CB13", ["TotalPhysicalMemory"] = 17179869184L }),
                    ["Win32_BIOS"] = new JArray(new JObject { ["SerialNumber"] = "SN-42", ["ReleaseDate"] = "20230115000000.000000+000" }),
                    ["Win32_PnPEntity"] = new JArray(new JObject { ["Service"] = "monitor" }, new JObject { ["Service"] = "Monitor" }, new JObject { ["Service"] = "kbdhid" }),
                    ["Win32_SystemEnclosure"] = new JArray(new JObject { ["ChassisTypes"] = new JArray(40, 10) }),
                    ["Win32_QuickFixEngineering"] = new JArray(new JObject { ["HotFixId"] = "KB5034441", ["InstalledOn"] = "" }, new JObject { ["HotFixId"] = "KB5035853", ["InstalledOn"] = "3/13/2024" }),
                    ["Win32_Battery"] = new JArray(new JObject { ["Name"] = "Primary", ["Status"] = "OK" }),
                    ["Win32_Service"] = new JArray(new JObject { ["Name"] = "WinDefend", ["DisplayName"] = "Microsoft Defender Antivirus Service", ["State"] = "Running" },
                        new JObject { ["Name"] = "Sense", ["DisplayName"] = "Windows Defender Advanced Threat Protection Service", ["State"] = "Stopped" }),
                    ["Win32_UserAccount"] = new JArray(account("alice", AliceSid, "Alice Admin", false), account("bob", BobSid, "Bob User", false), account("dave", "S-1-5-21-100-1003", "Dave Gone", true)),
                    ["Win32_Group"] = new JArray(new JObject { ["Name"] = "Administrators", ["Domain"] = machine }),
                    ["Win32_GroupUser"] = new JArray(
                        new JObject { ["GroupComponent"] = administrators, ["PartComponent"] = "\\\\" + machine + "\\root\\cimv2:Win32_UserAccount.Domain=\"" + machine + "\",Name=\"alice\"" },
                        new JObject { ["GroupComponent"] = administrators, ["PartComponent"] = "\\\\" + machine + "\\root\\cimv2:Win32_UserAccount.Domain=\"AzureAD\",Name=\"carol\"" })
                },
                ["root\\SecurityCenter2"] = new JObject {
                    ["AntiVirusProduct"] = new JArray(new JObject { ["displayName"] = "Contoso AV" }, new JObject { ["displayName"] = "Fabrikam AV" })
                }
            };
            // Both variables must be set before GetMachineInfo is built below, since its
            // constructor runs the probes.
            Environment.SetEnvironmentVariable("PELNOMEX_MACHINE_FILE", Write("machine.json", machineFile.ToString()));
            // Each line is category, subcategory and flags. 3 reads "Success, Failure", 1 reads
            // "Success" and 4 reads "None". Categories keep the file's order.
            Environment.SetEnvironmentVariable("PELNOMEX_AUDIT_FILE", Write("audit.txt", "Account Logon,Credential Validation,3\nLogon/Logoff,Logon,1\nLogon/Logoff,Logoff,4\n"));
            WriteRegistry();

            // Port 0 lets the OS pick a free port. The listener is stopped at once so HttpListener
            // can bind that port.
            var portal = new TcpListener(IPAddress.Loopback, 0);
            portal.Start();
            var portalUrl = "http://127.0.0.1:" + ((IPEndPoint)portal.LocalEndpoint).Port + "/";
            portal.Stop();
            using (var listener = new HttpListener()) {
                // HttpListener prefixes must end with "/".
                listener.Prefixes.Add(portalUrl + "api/checkip/");
                listener.Start();
                // Only one request is answered, and the listener closes when the using block ends,
                // so GetMachineInfo must fetch the external address within its constructor.
                listener.BeginGetContext(result => {
                    var context = listener.EndGetContext(result);
                    var body = Encoding.ASCII.GetBytes("203.0.113.9");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }, null);
                MachineInfo = new GetMachineInfo(portalUrl);
            }
        }

        private string Write(string name, string text) {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static void WriteRegistry() {
            // Stores a copy, so the shared KeyDecoderTests bytes stay unchanged.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion").SetValue("DigitalProductId", KeyDecoderTests.Windows8AndUpId.Clone(), RegistryValueKind.Binary);
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList");
            // Each SID gets a profile entry and a loaded hive, both listed in Windows case.
            foreach (var sid in new[] { AliceSid, BobSid, CarolSid }) {
                ListInWindowsCase("LocalMachine", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList", sid);
                Registry.Users.CreateSubKey(sid);
                ListInWindowsCase("Users", "", sid);
            }
            // Carol's names come only from this cache. SAMName "carol" is what the AzureAD member
            // entry in Win32_GroupUser names.
            var carol = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\IdentityStore\\Cache\\7c9e6679-7425-40de-944b-e07fc1f90ae7\\IdentityCache\\" + CarolSid);
            carol.SetValue("DisplayName", "Carol Cloud");
            carol.SetValue("UserName", "carol@contoso.example");
            carol.SetValue("SAMName", "carol");
            // Alice is active and secure, so 600 is reported. Carol is not secure, so her 900
            // reads 0. Bob has no screen saver values.
            WriteScreenSaver(AliceSid, "1", "1", "600");
            WriteScreenSaver(CarolSid, "1", "0", "900");
            // The session id is taken from the s= argument of ImagePath, giving "0b1e2f3a-4c5d".
            // The key name only needs the listed prefix.
            Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\ScreenConnect Client (1a2b)")
                .SetValue("ImagePath", "\"C:\\Program Files (x86)\\ScreenConnect Client (1a2b)\\ScreenConnect.ClientService.exe\" \"?e=Access&y=Guest&h=relay.example&p=8041&s=0b1e2f3a-4c5d&k=BgIAAACk\"");
            ListInWindowsCase("LocalMachine", "SYSTEM\\CurrentControlSet\\Services", "ScreenConnect Client (1a2b)");
        }

        /// <summary>
        /// Mono's registry folds key names to lower case, where Windows keeps their case, and the
        /// probes compare listed names case-sensitively (SIDs, the ScreenConnect prefix). Such a
        /// key also gets an empty folder in its Windows case in Mono's store: GetSubKeyNames lists
        /// it, and opening it by that name reaches Mono's lower-case key.
        /// </summary>
        private static void ListInWindowsCase(string hive, string parentPath, string name) {
            // Mono keeps keys as folders with lower-case names. For example,
            // "SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList" becomes
            // "software/microsoft/windows nt/currentversion/profilelist", while name keeps its
            // case.
            var parent = parentPath.ToLowerInvariant().Replace('\\', Path.DirectorySeparatorChar);
            // MONO_REGISTRY_PATH must be set; a null first argument makes Path.Combine throw.
            Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), hive, parent, name));
        }

        private static void WriteScreenSaver(string sid, string active, string secure, string timeout) {
            var desktop = Registry.Users.CreateSubKey(sid + "\\Control Panel\\Desktop");
            desktop.SetValue("ScreenSaveActive", active);
            desktop.SetValue("ScreenSaverIsSecure", secure);
            desktop.SetValue("ScreenSaveTimeOut", timeout);
        }

        public void Dispose() {
            // Only the temp files go; registry values written above stay in place.
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// xUnit runs tests of one collection one at a time, which keeps registry writers from
    /// overlapping.
    /// </summary>
    [Collection("Registry")]
    public class GetMachineInfoTests : IClassFixture<MachineFixture> {
        private readonly GetMachineInfo machineInfo;

        public GetMachineInfoTests(MachineFixture fixture) {
            machineInfo = fixture.MachineInfo;
        }

        [Fact]
        public void InventoriesTheEndpoint() {
            Assert.Equal("Contoso CPU @ 3.00GHz", machineInfo.CPU);
            Assert.Equal(17179869184L, machineInfo.Memory);
            Assert.Equal("Contoso", machineInfo.Manufacturer);
            Assert.Equal("CB13", machineInfo.ProductNumber);
            // The BIOS text carries offset +000, so in UTC it is midnight on 2023-01-15 whatever
            // the local zone.
            Assert.Equal(new DateTime(2023, 1, 15, 0, 0, 0, DateTimeKind.Utc), machineInfo.BiosDate.ToUniversalTime());
            Assert.Equal(2, machineInfo.MonitorCount);
            Assert.Equal(EnclosureType.Laptop, machineInfo.Enclosure);
            Assert.Equal("203.0.113.9", machineInfo.ExternalIP);
            // A date with no time: the hotfix with an empty InstalledOn does not count.
            Assert.Equal(new DateTime(2024, 3, 13), machineInfo.LastOSUpdate);

            Assert.Equal("Contoso AV, Fabrikam AV", machineInfo.Antivirus);
            Assert.True(machineInfo.IsWindowsDefender);
            Assert.Equal("0b1e2f3a-4c5d", machineInfo.ScreenConnectId);
            KeyDecoderTests.AssertKeyOfRegistryValue(KeyDecoderTests.Windows8AndUpId, machineInfo.ProductKey);

            var users = machineInfo.UserInfoItems.ToDictionary(user => user.SID);
            // Ordinal order puts "S-1-12-..." before "S-1-5-...", since '1' sorts before '5'. Dave
            // is absent.
            Assert.Equal(new[] { MachineFixture.CarolSid, MachineFixture.AliceSid, MachineFixture.BobSid }, users.Keys.OrderBy(sid => sid, StringComparer.Ordinal));
            Assert.True(users[MachineFixture.AliceSid].IsAdministrator);
            Assert.False(users[MachineFixture.BobSid].IsAdministrator);
            Assert.True(users[MachineFixture.CarolSid].IsAzureAD);
            Assert.True(users[MachineFixture.CarolSid].IsAdministrator);
            Assert.Equal(600, users[MachineFixture.AliceSid].ScreenSaveTimeout);
            Assert.Equal(0, users[MachineFixture.CarolSid].ScreenSaveTimeout);

            var categories = machineInfo.AuditPolicies.AuditPolicyCategories;
            // Categories come back in the audit file's order.
            Assert.Equal(new[] { "Account Logon", "Logon/Logoff" }, categories.Select(category => category.Name));
            Assert.Equal("Success, Failure", categories[0].AuditPolicySubCategories.Single(sub => sub.Name == "Credential Validation").Status);
            Assert.Equal(new[] { "Success", "None" }, categories[1].AuditPolicySubCategories.Select(sub => sub.Status));
        }

        [Fact]
        public void AuditPolicyReadOfAnUnknownSubcategoryThrows() {
            // A fresh GUID names no subcategory, so the query fails and the wrapper throws.
            Assert.Throws<Win32Exception>(() => new AdvancedAuditPolicyWrapper().GetSystemPolicy(Guid.NewGuid()));
        }

        [Fact]
        public void PublicProbesReadTheEnclosureAndBattery() {
            // The chassis reads Notebook here, while the Enclosure property reads Laptop.
            Assert.Equal(GetMachineInfo.ChassisTypes.Notebook, machineInfo.GetCurrentChassisType());
            var battery = machineInfo.GetBatteryInfo();
            Assert.Equal("Primary", battery.Name);
            Assert.Equal("OK", battery.Status);
        }
    }
}
