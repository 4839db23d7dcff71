using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// Everything reported for one endpoint. Nested DTOs and lists serialize under the names shown;
  /// the tests check externalIP and userInfoItems[0].samName.
  /// </summary>
  public class EndpointInfoDto
  {
    [JsonProperty("dnsAddress")]
    public string DNSAddress { get; set; }

    [JsonProperty("dnsSuffix")]
    public string DNSSuffix { get; set; }

    [JsonProperty("manufacturer")]
    public string Manufacturer { get; set; }

    [JsonProperty("model")]
    public string Model { get; set; }

    [JsonProperty("productNumber")]
    public string ProductNumber { get; set; }

    [JsonProperty("serialNumber")]
    public string SerialNumber { get; set; }

    /// <summary>
    /// In the tests this holds local time, converted from the BIOS text's UTC offset, so compare it
    /// in UTC.
    /// </summary>
    [JsonProperty("biosDate")]
    public DateTime BiosDate { get; set; }

    [JsonProperty("is64Bit")]
    public bool Is64Bit { get; set; }

    [JsonProperty("isServerOS")]
    public bool IsServerOS { get; set; }

    [JsonProperty("processorCount")]
    public int ProcessorCount { get; set; }

    [JsonProperty("systemDirectory")]
    public string SystemDirectory { get; set; }

    [JsonProperty("machineName")]
    public string MachineName { get; set; }

    /// <summary>
    /// Every installed antivirus name joined with ", ", such as "Contoso AV, Fabrikam AV" in the
    /// tests.
    /// </summary>
    [JsonProperty("antivirus")]
    public string Antivirus { get; set; }

    [JsonProperty("isWindowsDefender")]
    public bool IsWindowsDefender { get; set; }

    [JsonProperty("isIntune")]
    public bool IsIntune { get; set; }

    /// <summary>
    /// In the tests, PnP entries with service "monitor" and "Monitor" both count, giving 2.
    /// </summary>
    [JsonProperty("monitorCount")]
    public int MonitorCount { get; set; }

    [JsonProperty("timeZone")]
    public string TimeZone { get; set; }

    /// <summary>
    /// In the tests, the body returned by the portal's api/checkip.
    /// </summary>
    [JsonProperty("externalIP")]
    public string ExternalIP { get; set; }

    [JsonProperty("internalIP")]
    public string InternalIP { get; set; }

    [JsonProperty("screenConnectId")]
    public string ScreenConnectId { get; set; }

    [JsonProperty("tpmVersion")]
    public string TPMVersion { get; set; }

    [JsonProperty("graphicCards")]
    public List<GraphicCardDto> GraphicCards { get; set; }

    [JsonProperty("uefiSecureBoot")]
    public bool UEFISecureBoot { get; set; }

    /// <summary>
    /// A long because the byte count overflows int: the test machine has 17179869184 (16 GiB).
    /// </summary>
    [JsonProperty("memory")]
    public long Memory { get; set; }

    [JsonProperty("batteryInfo")]
    public BatteryInfoDto BatteryInfo { get; set; }

    [JsonProperty("shareInfo")]
    public List<EndpointShareInfoDto> ShareInfo { get; set; }

    [JsonProperty("edition")]
    public string Edition { get; set; }

    [JsonProperty("osVersion")]
    public string OSVersion { get; set; }

    [JsonProperty("os")]
    public string OS { get; set; }

    [JsonProperty("build")]
    public string Build { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; }

    [JsonProperty("sid")]
    public string SID { get; set; }

    [JsonProperty("isRegistryAvailable")]
    public bool IsRegistryAvailable { get; set; }

    [JsonProperty("trayDisplay")]
    public string TrayDisplay { get; set; }

    [JsonProperty("trayEmail")]
    public string TrayEmail { get; set; }

    [JsonProperty("trayVersion")]
    public string TrayVersion { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    [JsonProperty("userDomainName")]
    public string UserDomainName { get; set; }

    [JsonProperty("workGroup")]
    public string WorkGroup { get; set; }

    [JsonProperty("productKey")]
    public string ProductKey { get; set; }

    [JsonProperty("userInfoItems")]
    public List<EndpointUserInfoDto> UserInfoItems { get; set; }

    [JsonProperty("auditPolicies")]
    public AuditPolicyListDto AuditPolicies { get; set; }

    [JsonProperty("defenderStatus")]
    public DefenderStatusDto DefenderStatus { get; set; }

    /// <summary>
    /// In the tests, the newest hotfix date (2024-03-13). An entry with an empty InstalledOn does
    /// not win.
    /// </summary>
    [JsonProperty("lastOSUpdate")]
    public DateTime LastOSUpdate { get; set; }

    [JsonProperty("cpu")]
    public string CPU { get; set; }

    /// <summary>
    /// Newtonsoft writes an enum as its number by default, so the values of EnclosureType are part
    /// of the contract.
    /// </summary>
    [JsonProperty("enclosure")]
    public EnclosureType Enclosure { get; set; }

    [JsonProperty("macAddress")]
    public string MACAddress { get; set; }

    [JsonProperty("rmmDeviceId")]
    public string RmmDeviceId { get; set; }
  }
}
