using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using PelnoMex.Common;
using System.Net;
using System.Net.Sockets;
using System.DirectoryServices.AccountManagement;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace PelnoMex.Methods.Windows {
    public class GetMachineInfo : EndpointInfoDto {
        public enum ChassisTypes {
            Other = 0x01,
            Unknown = 0x02,
            Desktop = 0x03,
            LowProfileDesktop = 0x04,
            PizzaBox = 0x05,
            MiniTower = 0x06,
            Tower = 0x07,
            Portable = 0x08,
            Laptop = 0x09,
            Notebook = 0x0A,
            Handheld = 0x0B,
            DockingStation = 0x0C,
            AllInOne = 0x0D,
            SubNotebook = 0x0E,
            SpaceSaving = 0x0F,
            LunchBox = 0x10,
            MainSystemChassis = 0x11,
            ExpansionChassis = 0x12,
            SubChassis = 0x13,
            BusExpansionChassis = 0x14,
            PeripheralChassis = 0x15,
            StorageChassis = 0x16,
            RackMountChassis = 0x17,
            SealedCasePC = 0x18,
            MultiSystemChasis = 0x19,
            CompactPCI = 0x1A,
            AdvancedTCA = 0x1B,
            Blade = 0x1C,
            BladeEnclosure = 0x1D,
            Tablet = 0x1E,
            Convertible = 0x1F,
            Detachable = 0x20,
            IoTGateway = 0x21,
            EmbeddedPC = 0x22,
            MiniPC = 0x23,
            StickPC = 0x24,
        }

        /// <summary>
        /// The order matters. MachineName must be set before GetUsers, which uses it in the
        /// Administrators group query. GetUsers must run before GetScreenSaverInfo, which walks
        /// UserInfoItems. Almost every step swallows its own errors, so one failing probe leaves
        /// its field at a default and the rest still run.
        /// </summary>
        public GetMachineInfo(string portalUrl) {
            var dns = GetEndpointMethods.GetDnsAdress();
            DNSAddress = dns.IpAddress;
            DNSSuffix = dns.Suffix;

            var man = GetEndpointMethods.GetManufacturer();
            Manufacturer = man.Manufacturer;
            Model = man.Model;
            ProductNumber = man.ProductNumber;

            var bios = GetEndpointMethods.GetBiosInfo();
            SerialNumber = bios.SerialNumber;
            BiosDate = bios.BiosDate;

            Is64Bit = Environment.Is64BitOperatingSystem;
            IsServerOS = ServerOS.IsWindowsServer();
            ProcessorCount = Environment.ProcessorCount;
            SystemDirectory = Environment.SystemDirectory;
            MachineName = Environment.MachineName;
            // GetAntivirus blocks for ten seconds before querying, so building this object always
            // takes at least that long.
            Antivirus = GetAntivirus();
            IsWindowsDefender = GetWindowsDefenderStatus();
            IsIntune = GetIntune();
            MonitorCount = GetMonitorCount();
            TimeZone = GetTimeZone();
            // This makes a synchronous web call to the portal. A slow portal delays the
            // constructor, and any failure yields an empty string.
            ExternalIP = GetExternalIP(portalUrl);
            InternalIP = GetInternalIP();
            ScreenConnectId = GetScreenConnectId();
            TPMVersion = GetTPMVersion();
            GraphicCards = GetGraphicCards();
            UEFISecureBoot = GetUEFISecureBoot();
            Memory = GetMemory();
            BatteryInfo = GetBatteryInfo();
            ShareInfo = GetShareInfo();

            GetOSInfo();
            GetUser();
            GetProductKey();
            GetUsers();
            GetAuditPolicies();
            GetDefenderInfo();
            GetScreenSaverInfo();
            LastOSUpdate = GetLastOSUpdate();
            CPU = GetCPU();
            Enclosure = GetEnclosure();

            // Takes the first interface that is up, in the order the platform returns them. This
            // can be a virtual or loopback adapter. It is null when no interface is up.
            MACAddress = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                    .Select(nic => nic.GetPhysicalAddress().ToString())
                    .FirstOrDefault();

            RmmDeviceId = GetRmmDeviceId();
        }

        private List<EndpointShareInfoDto> GetShareInfo() {
            var items = new List<EndpointShareInfoDto>();

            try {
                using (ManagementClass moClass = new ManagementClass("Win32_Share")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        var item = new EndpointShareInfoDto {
                            Name = Utility.WmiToString(wmi, "name"),
                            Description = Utility.WmiToString(wmi, "description"),
                            Status = Utility.WmiToString(wmi, "status"),
                            Path = Utility.WmiToString(wmi, "path")
                        };
                        items.Add(item);
                    }
                }
            }
            catch {
            }

            return items;
        }
        private bool GetUEFISecureBoot() {
            // True only when the registry value is exactly 1.
            return 1 == RegistryMethods.GetIntValue(RegistryHive.LocalMachine, "SYSTEM\\CurrentControlSet\\Control\\SecureBoot\\State", "UEFISecureBootEnabled");
        }

        private double GetWDDMGraphicsVersion() {
            return 0.0;
        }

        private List<GraphicCardDto> GetGraphicCards() {
            List<GraphicCardDto> graphicsCards = new List<GraphicCardDto>();

            try {
                using (ManagementClass moClass = new ManagementClass("Win32_VideoController")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        var card = new GraphicCardDto {
                            Name = Utility.WmiToString(wmi, "name"),
                            DriverVersion = Utility.WmiToString(wmi, "DriverVersion"),
                            AdapterRAM = Utility.WmiToString(wmi, "AdapterRam"),
                            HorizontalResolution = Utility.WmiToString(wmi, "CurrentHorizontalResolution"),
                            VerticalResolution = Utility.WmiToString(wmi, "CurrentVerticalResolution")
                        };
                        graphicsCards.Add(card);
                    }
                }
            }
            catch {
            }

            return graphicsCards;
        }

        private string GetTPMVersion() {
            try {
                // Returns SpecVersion of the first TPM instance. The result is "" when the
                // namespace is missing or access is denied.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2\\Security\\MicrosoftTpm", "SELECT * from Win32_Tpm")) {
                    foreach (ManagementObject wmi in searcher.Get()) {
                        return Utility.WmiToString(wmi, "SpecVersion");
                    }
                }
            }
            catch {
            }

            return "";
        }

        private string GetRmmDeviceId() {
            return RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\CentraStage", "DeviceId");
        }

        private void GetDefenderInfo() {
            try {
                // Stays null when the Defender namespace is unavailable or empty. Only the first
                // status instance is read.
                this.DefenderStatus = null;

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\Microsoft\\Windows\\Defender", "SELECT * from MSFT_MpComputerStatus")) {
                    foreach (ManagementObject wmi in searcher.Get()) {
                        this.DefenderStatus = new DefenderStatusDto {
                            EngineVersion = Utility.WmiToString(wmi, "AMEngineVersion"),
                            ProductVersion = Utility.WmiToString(wmi, "AMProductVersion"),
                            RunningMode = Utility.WmiToString(wmi, "AMRunningMode"),
                            ServiceEnabled = Utility.WmiToBool(wmi, "AMServiceEnabled"),
                            ServiceVersion = Utility.WmiToString(wmi, "AMServiceVersion"),

                            AntispywareEnabled = Utility.WmiToBool(wmi, "AntispywareEnabled"),
                            AntispywareSignatureAge = Utility.WmiToInt(wmi, "AntispywareSignatureAge"),
                            AntispywareSignatureLastUpdated = Utility.WmiToDate(wmi, "AntispywareSignatureLastUpdated"),
                            AntispywareSignatureVersion = Utility.WmiToString(wmi, "AntispywareSignatureVersion"),
                            AntivirusEnabled = Utility.WmiToBool(wmi, "AntivirusEnabled"),
                            AntivirusSignatureAge = Utility.WmiToInt(wmi, "AntivirusSignatureAge"),
                            AntivirusSignatureLastUpdated = Utility.WmiToDate(wmi, "AntivirusSignatureLastUpdated"),
                            AntivirusSignatureVersion = Utility.WmiToString(wmi, "AntivirusSignatureVersion"),
                            BehaviorMonitorEnabled = Utility.WmiToBool(wmi, "BehaviorMonitorEnabled"),
                            ComputerId = Utility.WmiToString(wmi, "ComputerID"),
                            ComputerState = Utility.WmiToInt(wmi, "ComputerState"),
                            FullScanAge = Utility.WmiToInt(wmi, "FullScanAge"),
                            FullScanStartTime = Utility.WmiToDate(wmi, "FullScanStartTime"),
                            FullScanEndTime = Utility.WmiToDate(wmi, "FullScanEndTime"),

                            IOavProtectionEnabled = Utility.WmiToBool(wmi, "IoavProtectionEnabled"),
                            IsTamperProtected = Utility.WmiToBool(wmi, "IsTamperProtected"),
                            IsVirtualMachine = Utility.WmiToBool(wmi, "IsVirtualMachine"),

                            LastFullScanSource = Utility.WmiToInt(wmi, "LastFullScanSource"),
                            LastQuickScanSource = Utility.WmiToInt(wmi, "LastQuickScanSource"),
                            NISEnabled = Utility.WmiToBool(wmi, "NISEnabled"),
                            NISSignatureAge = Utility.WmiToInt(wmi, "NISSignatureAge"),
                            NISSignatureLastUpdated = Utility.WmiToDate(wmi, "NISSignatureLastUpdated"),
                            NISEngineVersion = Utility.WmiToString(wmi, "NISEngineVersion"),
                            NISSignatureVersion = Utility.WmiToString(wmi, "NISSignatureVersion"),

                            OnAccessProtectionEnabled = Utility.WmiToBool(wmi, "OnAccessProtectionEnabled"),
                            QuickScanAge = Utility.WmiToInt(wmi, "QuickScanAge"),
                            QuickScanStartTime = Utility.WmiToDate(wmi, "QuickScanStartTime"),
                            QuickScanEndTime = Utility.WmiToDate(wmi, "QuickScanEndTime"),
                            RealTimeProtectionEnabled = Utility.WmiToBool(wmi, "RealTimeProtectionEnabled"),
                            RealTimeScanDirection = Utility.WmiToInt(wmi, "RealTimeScanDirection")
                        };
                        break;
                    }
                }
            }
            catch {
            }
        }

        private void GetAuditPolicies() {
            this.AuditPolicies = new AuditPolicyListDto();
            this.AuditPolicies.AuditPolicyCategories = new List<AuditPolicyCategoryDto>();

            var wrapper = new AdvancedAuditPolicyWrapper();
            var auditCategories = wrapper.GetCategoryIdentifiers();

            foreach (var auditCategoryId in auditCategories) {
                var category = new AuditPolicyCategoryDto();
                category.Name = wrapper.GetCategoryDisplayName(auditCategoryId);
                category.AuditPolicySubCategories = new List<AuditPolicySubCategoryDto>();
                var subCategories = wrapper.GetSubCategoryIdentifiers(auditCategoryId);
                foreach (var auditSubCategoryId in subCategories) {
                    var subCategory = new AuditPolicySubCategoryDto();
                    // A subcategory that fails to read is left out. Its category is still added,
                    // even if every subcategory failed.
                    try {
                        subCategory.Name = wrapper.GetSubCategoryDisplayName(auditSubCategoryId);
                        subCategory.Status = wrapper.GetSystemPolicy(auditSubCategoryId).AuditingInformation.ToString();
                        category.AuditPolicySubCategories.Add(subCategory);
                    }
                    catch {
                    }
                }

                this.AuditPolicies.AuditPolicyCategories.Add(category);
            }
        }

        private string GetScreenConnectId() {
            try {
                string servicesPath = "SYSTEM\\CurrentControlSet\\Services";

                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)) {
                    RegistryKey servicesKey = baseKey.OpenSubKey(servicesPath);

                    if (servicesKey == null) {
                        return "";
                    }

                    var keyNames = servicesKey.GetSubKeyNames();

                    foreach (var keyName in keyNames) {
                        // The first service whose name has this prefix and whose ImagePath
                        // contains "&s=" wins. The value runs up to the next '&' or to the end of
                        // the string.
                        if (keyName.StartsWith("ScreenConnect")) {
                            var connectKey = servicesKey.OpenSubKey(keyName);
                            // Throws when ImagePath is missing. The outer catch then returns ""
                            // without checking the remaining services.
                            var value = connectKey.GetValue("ImagePath").ToString();

                            var start = value.IndexOf("&s=");
                            // A match at index 0 is not accepted. There must be a character before
                            // "&s=".
                            if (start > 0) {
                                var ssid = new StringBuilder();
                                for (var i = start + 3; i < value.Length; i++) {
                                    var c = value[i];
                                    if (c == '&') {
                                        break;
                                    }
                                    ssid.Append(c);
                                }
                                return ssid.ToString();
                            }
                        }
                    }
                }
            }
            catch {
            }

            return "";
        }

        private string GetInternalIP() {
            string localIP = "";
            try {
                var host = Dns.GetHostEntry(Dns.GetHostName());

                foreach (IPAddress ip in host.AddressList) {
                    if (ip.AddressFamily == AddressFamily.InterNetwork) {
                        if (string.IsNullOrEmpty(localIP) == false) {
                            localIP += ", ";
                        }
                        localIP += ip.ToString();
                    }
                }
            }
            catch {
            }
            return localIP;
        }

        private string GetExternalIP(string portalUrl) {
            try {
                string url = portalUrl;
                if (url.EndsWith("/")) {
                    url += "api/checkip";
                }
                else {
                    url += "/api/checkip";
                }
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream())) {
                    return reader.ReadToEnd();
                }
            }
            catch {
            }
            return "";
        }

        private string GetTimeZone() {
            try {
                return TimeZoneInfo.Local.DisplayName;
            }
            catch {
            }
            return "";
        }

        private int GetMonitorCount() {
            try {
                // Counts PnP devices served by the monitor driver. On any failure it reports 1
                // rather than 0.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity where service=\"monitor\"")) {
                    return searcher.Get().Count;
                }
            }
            catch {
                return 1;
            }
        }

        private bool GetIntune() {
            try {
                // True when any local-machine root certificate has an issuer containing the
                // checked text, compared lower-cased. A store that fails to open gives false.
                using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine)) {
                    store.Open(OpenFlags.ReadOnly);
                    var certs = store.Certificates.GetEnumerator();
                    while (certs.MoveNext()) {
                        var cert = certs.Current;
                        string name = cert.Issuer;
                        if (string.IsNullOrEmpty(name) == false && name.ToLower().Contains("intune")) {
                            return true;
                        }
                    }
                }
            }
            catch {
            }
            return false;
        }

        private long GetMemory() {
            try {
                using (ManagementClass moClass = new ManagementClass("Win32_ComputerSystem")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        // Uses the first instance only. The result is 0 when WMI fails or has no
                        // instance.
                        return Utility.WmiToLong(wmi, "TotalPhysicalMemory");
                    }
                }
            }
            catch {
            }

            return 0;
        }

        /// <summary>
        /// Needs UserInfoItems to be filled first. It reads each enabled user's hive under
        /// HKEY_USERS by SID, so only loaded hives give a value.
        /// </summary>
        private void GetScreenSaverInfo() {
            try {
                using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.Users, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)) {
                    foreach (var user in this.UserInfoItems) {
                        if (user.IsDisabled == false) {
                            using (var desktopKey = regKey.OpenSubKey(user.SID + "\\Control Panel\\Desktop")) {
                                if (desktopKey != null) {
                                    var timeout = Convert.ToInt32(desktopKey.GetValue("ScreenSaveTimeOut", "0"));
                                    var saveActive = Convert.ToInt32(desktopKey.GetValue("ScreenSaveActive", "0"));
                                    var isSecure = Convert.ToInt32(desktopKey.GetValue("ScreenSaverIsSecure", "0"));
                                    // The product is zero unless the screen saver is both active and
                                    // secure. For example, 1 × 1 × 600 = 600 seconds, but
                                    // 1 × 0 × 600 = 0. A non-numeric value throws and stops the
                                    // remaining users.
                                    user.ScreenSaveTimeout = saveActive * isSecure * timeout;
                                }
                            }
                        }
                    }
                }
            }
            catch {
            }
        }

        /// <summary>
        /// Builds the user list in two passes. First come cached Azure AD identities from the
        /// identity store, marked as administrators by SAM name. Then come local WMI accounts that
        /// are not already present by SID. A single try covers the whole method, so an exception
        /// partway keeps only the users added so far.
        /// </summary>
        private void GetUsers() {
            this.UserInfoItems = new List<EndpointUserInfoDto>();

            try {
                string profileListRK = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList";
                string idStoreCacheRK = "SOFTWARE\\Microsoft\\IdentityStore\\Cache";
                using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32)) {
                    RegistryKey regProfileList = regKey.OpenSubKey(profileListRK);
                    RegistryKey regCaches = regKey.OpenSubKey(idStoreCacheRK);
                    // Throws, and leaves the list empty, if either the profile list key or the
                    // cache key is missing.
                    foreach (var profile in regProfileList.GetSubKeyNames()) {
                        foreach (var name in regCaches.GetSubKeyNames()) {
                            try {
                                // Looks up the profile SID under this cache subkey's identity
                                // cache. Profiles without such an entry are skipped.
                                var cacheUser = regKey.OpenSubKey(idStoreCacheRK + "\\" + name + "\\IdentityCache\\" + profile);
                                if (cacheUser != null) {
                                    var displayName = RegistryMethods.GetStringValue(cacheUser, "DisplayName");
                                    var userName = RegistryMethods.GetStringValue(cacheUser, "UserName");
                                    var samName = RegistryMethods.GetStringValue(cacheUser, "SAMName");

                                    if (displayName != "") {
                                        // Skips SIDs already added. This keeps one entry per
                                        // profile even when several cache subkeys hold it.
                                        if (this.UserInfoItems.Where(p => p.SID == profile).Any() == false) {
                                            var userInfo = new EndpointUserInfoDto();
                                            userInfo.SID = profile;
                                            userInfo.Domain = "AzureAD";
                                            userInfo.IsAzureAD = true;
                                            userInfo.Caption = userName;
                                            userInfo.SAMName = samName;
                                            userInfo.FullName = displayName;
                                            userInfo.IsRegistryAvailable = RegistryMethods.IsUserRegistryDataLoaded(userInfo.SID);
                                            this.UserInfoItems.Add(userInfo);
                                        }
                                    }
                                }
                            }
                            catch {
                            }
                        }
                    }

                    // Builds the WQL condition
                    // GroupComponent="Win32_Group.Domain='<machine>',Name='Administrators'". This
                    // only finds the group when its name is literally "Administrators".
                    var sb = new StringBuilder("GroupComponent=");
                    sb.Append("\"");
                    sb.Append("Win32_Group.Domain=");
                    sb.Append("'");
                    sb.Append(this.MachineName);
                    sb.Append("'");
                    sb.Append(",Name=");
                    sb.Append("'");
                    sb.Append("Administrators");
                    sb.Append("'");
                    sb.Append("\"");
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Win32_GroupUser", sb.ToString()))) {
                        var adminNames = new List<string>();
                        foreach (ManagementObject groupUser in searcher.Get()) {
                            var partPath = new ManagementPath(Utility.WmiToString(groupUser, "PartComponent"));
                            var path = partPath.RelativePath.Split(',');
                            // Each PartComponent relative path looks like
                            // Win32_UserAccount.Domain="X",Name="Y". This takes the text after '='
                            // in the second part and strips the quotes, leaving the bare account
                            // name.
                            adminNames.Add(path[1].Substring(path[1].IndexOf("=") + 1).Replace('"', ' ').Trim());
                        }

                        foreach (var item in this.UserInfoItems) {
                            foreach (var admin in adminNames) {
                                // Members are matched on SAMName only, so this pass can only flag
                                // users from the identity cache.
                                if (admin == item.SAMName) {
                                    item.IsAdministrator = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // GetRegistryUserList returns null on failure. The loop over sids below then
                // throws, and the outer catch ends the method.
                string[] sids = GetRegistryUserList();
                using (ManagementClass moClass = new ManagementClass("Win32_UserAccount")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        if (this.UserInfoItems.Where(p => p.SID == Utility.WmiToString(wmi, "SID")).Any() == false) {
                            var userInfo = new EndpointUserInfoDto();
                            userInfo.SID = Utility.WmiToString(wmi, "SID");

                            bool isRegFound = false;
                            foreach (var sid in sids) {
                                if (sid == userInfo.SID) {
                                    isRegFound = true;
                                    break;
                                }
                            }

                            // Only accounts whose SID has a loaded hive under HKEY_USERS are
                            // reported.
                            if (isRegFound) {
                                using (var pc = new PrincipalContext(ContextType.Machine)) {
                                    string sGroupName = "Administrators";
                                    // Membership is checked only for local accounts of the user
                                    // SID type. int.Parse throws if SIDType is empty, which aborts
                                    // the rest of the method.
                                    if (Utility.WmiToBool(wmi, "LocalAccount") && int.Parse(Utility.WmiToString(wmi, "SIDType")) == (int)SidType.SidTypeUser) {
                                        var user = UserPrincipal.FindByIdentity(pc, IdentityType.SamAccountName, Utility.WmiToString(wmi, "Name"));
                                        var group = GroupPrincipal.FindByIdentity(pc, sGroupName);

                                        // Throws if either principal cannot be found, which ends
                                        // the method.
                                        userInfo.IsAdministrator = user.IsMemberOf(group);
                                    }
                                }

                                // Disabled accounts are never added, so IsDisabled below is always
                                // false for accounts from this pass.
                                if (Utility.WmiToBool(wmi, "Disabled") == false) {
                                    userInfo.Caption = Utility.WmiToString(wmi, "Caption");
                                    userInfo.Description = Utility.WmiToString(wmi, "Description");
                                    userInfo.Domain = Utility.WmiToString(wmi, "Domain");
                                    userInfo.FullName = Utility.WmiToString(wmi, "FullName");
                                    userInfo.IsPasswordRequired = Utility.WmiToBool(wmi, "PasswordRequired");
                                    userInfo.IsPasswordExpires = Utility.WmiToBool(wmi, "PasswordExpires");
                                    userInfo.IsPasswordChangeable = Utility.WmiToBool(wmi, "PasswordChangeable");
                                    userInfo.IsDisabled = Utility.WmiToBool(wmi, "Disabled");
                                    userInfo.IsRegistryAvailable = RegistryMethods.IsUserRegistryDataLoaded(userInfo.SID);
                                    this.UserInfoItems.Add(userInfo);
                                }
                            }
                        }
                    }
                }
            }
            catch {
            }
        }

        private void GetOSInfo() {
            // DisplayVersion is preferred. ReleaseId is used only when DisplayVersion is empty.
            this.Edition = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CompositionEditionID");
            this.OSVersion = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "DisplayVersion"); //2004
            if (String.IsNullOrEmpty(this.OSVersion)) {
                this.OSVersion = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ReleaseId");
            }

            try {
                using (ManagementClass moClass = new ManagementClass("Win32_OperatingSystem")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        this.OS = Utility.WmiToString(wmi, "Caption"); //Microsoft Windows 10 Pro
                        this.Build = Utility.WmiToString(wmi, "BuildNumber");
                        break;
                    }
                }
            }
            catch {
            }
        }

        private void GetProductKey() {
            try {
                this.ProductKey = KeyDecoder.GetWindowsProductKeyFromRegistry();
            }
            catch {
            }
        }

        public BatteryInfoDto GetBatteryInfo() {
            var battery = new BatteryInfoDto();
            try {
                using (ManagementClass moClass = new ManagementClass("Win32_Battery")) {
                    // If several batteries exist, the fields end up with the values of the last
                    // one.
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        battery.Name = Utility.WmiToString(wmi, "Name");
                        battery.Caption = Utility.WmiToString(wmi, "Caption");
                        battery.Description = Utility.WmiToString(wmi, "Description");
                        battery.ErrorDescription = Utility.WmiToString(wmi, "ErrorDescription");
                        battery.Status = Utility.WmiToString(wmi, "Status");
                    }
                }
            }
            catch {
            }

            return battery;
        }
        public ChassisTypes GetCurrentChassisType() {
            try {
                using (ManagementClass moEnclosure = new ManagementClass("Win32_SystemEnclosure")) {
                    foreach (ManagementBaseObject instance in moEnclosure.GetInstances()) {
                        ushort[] chassisTypes = (ushort[])instance["ChassisTypes"];

                        foreach (var type in chassisTypes) {
                            int i = type;

                            // Only values from 1 to 36 map to the enum. The first value in range
                            // is used, and anything else falls back to Unknown.
                            if (i > 0 && i <= (int)ChassisTypes.StickPC) {
                                return (ChassisTypes)i;
                            }
                        }
                    }
                }
            }
            catch {
            }

            return ChassisTypes.Unknown;
        }

        private EnclosureType GetEnclosure() {
            var chassisType = GetCurrentChassisType();

            // Only the portable-style chassis types listed here count as Physical. Every other
            // type, including desktops and Unknown, is reported as Virtual.
            if (chassisType == ChassisTypes.Laptop || chassisType == ChassisTypes.Notebook || chassisType == ChassisTypes.SubNotebook ||
                chassisType == ChassisTypes.Portable || chassisType == ChassisTypes.Convertible || chassisType == ChassisTypes.Tablet ||
                chassisType == ChassisTypes.Detachable) {
                return EnclosureType.Laptop;
            }

            return EnclosureType.Virtual;
        }

        private DateTime GetLastOSUpdate() {
            // 1900-01-01 is returned when no update date could be read.
            DateTime latest = new DateTime(1900, 1, 1);

            try {
                using (ManagementClass moClass = new ManagementClass("Win32_QuickFixEngineering")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        // Dates are parsed with the invariant culture. An empty or unparsable
                        // InstalledOn is skipped.
                        if (DateTime.TryParse(Utility.WmiToString(wmi, "InstalledOn"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime installed) == false) {
                            continue;
                        }
                        // if this update was installed later, then make note of it
                        if (installed > latest) {
                            latest = installed;
                        }
                    }
                }
            }
            catch {
            }

            return latest;
        }

        private string GetAntivirus() {
            // A fixed ten-second wait runs before any security-center query, on every call.
            Task.Delay(10 * 1000).Wait();
            string antivirus = "";

            // Appends to the enclosing antivirus string, so results from both namespaces are
            // joined with ", ". The return value is not used.
            string ReadFromSecurityCenters(string scope) {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, "SELECT * FROM AntiVirusProduct")) {
                    foreach (ManagementObject product in searcher.Get()) {
                        var productName = Utility.WmiToString(product, "displayName");

                        if (string.IsNullOrEmpty(productName) == false) {
                            if (string.IsNullOrEmpty(antivirus) == false) {
                                antivirus += ", ";
                            }
                            antivirus += productName;
                        }
                    }
                    return antivirus;
                }
            }

            // Each namespace has its own try: current Windows has no root\SecurityCenter, and its
            // failure must not stop the read of root\SecurityCenter2.
            try {
                ReadFromSecurityCenters("root\\SecurityCenter");
            }
            catch (Exception) {
            }
            try {
                ReadFromSecurityCenters("root\\SecurityCenter2");
            }
            catch (Exception) {
            }

            // An agent for advanced Defender threat protection is added to the list even when no
            // security center reports it.
            if (GetWindowsDefenderAdvancedStatus()) {
                if (string.IsNullOrEmpty(antivirus) == false) {
                    antivirus += ", ";
                }
                antivirus += "Windows Defender ATP";
            }

            return antivirus;
        }

        private bool GetWindowsDefenderStatus() {
            bool isWDRunning = false;
            try {
                foreach (var sc in ServiceController.GetServices()) {
                    if (sc.Status == ServiceControllerStatus.Running) {
                        // The display names are compared lower-cased, so any casing of the two
                        // listed names counts. WinDefend is matched exactly.
                        if (sc.ServiceName == "WinDefend" || sc.DisplayName.ToLower() == "windows defender antivirus service" || sc.DisplayName.ToLower() == "windows defender service") {
                            isWDRunning = true;
                            break;
                        }
                    }
                }
            }
            catch {
            }

            return isWDRunning;
        }
        private bool GetWindowsDefenderAdvancedStatus() {
            bool isAtpRunning = false;
            try {
                foreach (var sc in ServiceController.GetServices()) {
                    if (sc.Status == ServiceControllerStatus.Running) {
                        // Matches the service name case-insensitively, or a display name
                        // containing the advanced-threat-protection text.
                        if (sc.ServiceName.ToLower() == "sense" || sc.DisplayName.ToLower().Contains("windows defender advanced threat protection")) {
                            isAtpRunning = true;
                            break;
                        }
                    }
                }
            }
            catch {
            }

            return isAtpRunning;
        }

        private string GetCPU() {
            string cpu = "";
            try {
                using (ManagementClass moClass = new ManagementClass("Win32_Processor")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        // With several processors, the name of the last one is kept.
                        cpu = Utility.WmiToString(wmi, "Name").Trim();
                    }
                }
            }
            catch {
            }
            return cpu;
        }

        private void GetUser() {
            this.DisplayName = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI", "LastLoggedOnDisplayName");
            this.SID = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\LogonUI", "LastLoggedOnUserSID");
            // Checks whether the last logged-on user's hive is loaded, using the SID read just
            // above.
            this.IsRegistryAvailable = RegistryMethods.IsUserRegistryDataLoaded(this.SID);

            try {
                // These values are read from the hive of the account running this process, not
                // from the last logged-on user's hive.
                this.TrayDisplay = RegistryMethods.GetStringValue(RegistryHive.CurrentUser, "SOFTWARE\\Tortalia\\PelnoMex", "UserDisplay");
                this.TrayEmail = RegistryMethods.GetStringValue(RegistryHive.CurrentUser, "SOFTWARE\\Tortalia\\PelnoMex", "UserEmail");
                this.TrayVersion = RegistryMethods.GetStringValue(RegistryHive.CurrentUser, "SOFTWARE\\Tortalia\\PelnoMex", "DesktopVersion");
            }
            catch {
            }

            try {
                using (ManagementClass moClass = new ManagementClass("Win32_ComputerSystem")) {
                    foreach (ManagementObject wmi in moClass.GetInstances()) {
                        this.UserName = Utility.WmiToString(wmi, "UserName");
                        this.UserDomainName = Utility.WmiToString(wmi, "Domain");
                        this.WorkGroup = Utility.WmiToString(wmi, "Workgroup");
                        break;
                    }
                }
            }
            catch {
            }
        }

        private string[] GetRegistryUserList() {
            try {
                // Returns the SIDs of loaded user hives. It returns null on failure, and callers
                // must handle that.
                RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.Users, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                return regKey.GetSubKeyNames();
            }
            catch {
                return null;
            }
        }

        private string FriendlyName() {
            string friendlyName = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "ProductName");
            string sp = RegistryMethods.GetStringValue(RegistryHive.LocalMachine, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CSDVersion");

            if (friendlyName != "") {
                // Adds a "Microsoft " prefix when the product name lacks one, and appends the
                // service pack when present. For example, "Windows 7" plus "Service Pack 1" gives
                // "Microsoft Windows 7 Service Pack 1".
                return (friendlyName.StartsWith("Microsoft") ? "" : "Microsoft ") + friendlyName + (sp != "" ? " " + sp : "");
            }

            return "";
        }

        private static class ServerOS {
            #region externs
            const int OS_ANYSERVER = 29;

            /// <summary>
            /// The function is imported by ordinal, not by name. If the import fails,
            /// IsWindowsServer returns false.
            /// </summary>
            [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
            private static extern bool IsOS(int os);
            #endregion

            // If main OS can operate as a server
            public static bool IsWindowsServer() {
                try {
                    return IsOS(OS_ANYSERVER);
                }
                catch {
                    return false;
                }
            }
        }
        public static class KeyDecoder {
            public enum DigitalProductIdVersion {
                UpToWindows7 = 0,
                Windows8AndUp = 1
            }

            public static string GetWindowsProductKeyFromRegistry() {
                RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
                RegistryKey subKey = regKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");

                if (subKey == null) {
                    // Failures are returned as message text rather than thrown, so ProductKey can
                    // hold this text instead of a key.
                    return "Failed to get DigitalProductId from registry";
                }

                var digitalProductIdObj = subKey.GetValue("DigitalProductId");

                if (digitalProductIdObj == null) {
                    return "Failed to get DigitalProductId from registry";
                }

                // Throws if the registry value is not binary. GetProductKey swallows that and
                // leaves ProductKey unset.
                byte[] digitalProductId = (byte[])digitalProductIdObj;
                regKey.Close();

                // Version 6.2 and higher, or any major version above 6, selects the newer layout.
                // Environment.OSVersion can report a lower version to processes without a
                // compatibility manifest, which would select the older decoder.
                var isWin8OrUp = (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2) || Environment.OSVersion.Version.Major > 6;
                return GetWindowsProductKeyFromDigitalProductId(digitalProductId, isWin8OrUp ? DigitalProductIdVersion.Windows8AndUp : DigitalProductIdVersion.UpToWindows7);
            }

            public static string GetWindowsProductKeyFromDigitalProductId(byte[] digitalProductId, DigitalProductIdVersion digitalProductIdVersion) {
                if (digitalProductIdVersion == DigitalProductIdVersion.Windows8AndUp) {
                    return DecodeProductKeyWin8AndUp(digitalProductId);
                }

                return DecodeProductKey(digitalProductId);
            }
            /// <summary>
            /// Decodes the older layout. The 15 bytes starting at offset 52 are divided by 24 over
            /// and over, once per key character. Each remainder picks a character from the digit
            /// table. The result is always 29 characters: 25 key characters plus 4 dashes.
            /// </summary>
            private static string DecodeProductKey(byte[] digitalProductId) {
                const int keyOffset = 52;
                char[] digits = new[]
                {
                'B', 'C', 'D', 'F', 'G', 'H', 'J', 'K', 'M', 'P', 'Q', 'R', 'T', 'V', 'W', 'X', 'Y', '2', '3', '4', '6', '7', '8', '9',
            };
                char[] decodedChars = new char[29];
                ArrayList hexPid = new ArrayList();
                for (int i = keyOffset; i <= keyOffset + 15; i++) {
                    hexPid.Add(digitalProductId[i]);
                }

                // Fills the key from the end backwards. Positions where (i + 1) is a multiple of 6
                // (indexes 5, 11, 17 and 23) hold dashes and take no division step.
                for (int i = 28; i >= 0; i--) {
                    if ((i + 1) % 6 == 0) // Every sixth char is a separator.
                    {
                        decodedChars[i] = '-';
                    }
                    else {
                        int digitMapIndex = 0;
                        // This is one long-division pass over the bytes from most to least
                        // significant. Each byte is replaced by its quotient, and the final
                        // remainder becomes the character. The pass changes the byte copies in
                        // hexPid, so the next character sees the reduced number.
                        for (int j = 14; j >= 0; j--) {
                            int byteValue = (digitMapIndex << 8) | (byte)hexPid[j];
                            hexPid[j] = (byte)(byteValue / 24);
                            digitMapIndex = byteValue % 24;
                            decodedChars[i] = digits[digitMapIndex];
                        }
                    }
                }

                return new string(decodedChars);
            }

            /// <summary>
            /// Decodes the newer layout. It changes the caller's array in place: byte 66 is
            /// rewritten, and bytes 52 to 66 are overwritten by the divisions. Callers that need
            /// the raw value must pass a copy. The array must hold at least 67 bytes.
            /// </summary>
            public static string DecodeProductKeyWin8AndUp(byte[] digitalProductId) {
                var key = String.Empty;
                // Takes a flag bit out of byte 66 and clears bit 3 of that byte before the
                // division. This keeps the flag out of the numeric value being decoded.
                byte b = (byte)((digitalProductId[66] / 6) & 1);
                digitalProductId[66] = (byte)((digitalProductId[66] & 0xf7) | (b & 2) * 4);

                int last = 0;
                // Runs 25 long-division passes by 24, one for each key character. Each character
                // is prepended, so the most significant character ends up first.
                for (int i = 24; i >= 0; i--) {
                    int current = 0;
                    for (int j = 14; j >= 0; j--) {
                        current = current * 256;
                        current = digitalProductId[j + 52] + current;
                        digitalProductId[j + 52] = (byte)(current / 24);
                        current = current % 24;
                        // After the last pass, this holds the remainder of the final division. It
                        // decides where the 'N' is placed below.
                        last = current;
                    }
                    key = "BCDFGHJKMPQRTVWXY2346789"[current] + key;
                }

                // Drops the first character and inserts 'N' after the next "last" characters. For
                // example, with last = 3 and key "ABCDE...", the result is "BCD" + "N" + "E...".
                // The length stays at 25.
                string keypart1 = key.Substring(1, last);
                string keypart2 = key.Substring(last + 1, key.Length - (last + 1));
                key = keypart1 + "N" + keypart2;

                // Inserts a dash before every sixth position, counted on the growing string. This
                // gives five groups of five characters separated by dashes, 29 characters in all.
                for (int i = 5; i < key.Length; i += 6) {
                    key = key.Insert(i, "-");
                }
                return key;
            }
        }
    }
}
