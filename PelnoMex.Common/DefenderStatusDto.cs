using System;
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// Defender state sent with the endpoint. The JsonProperty names are the contract, so renaming a
  /// property leaves the JSON unchanged, but editing an attribute breaks readers.
  /// </summary>
  public class DefenderStatusDto
  {
    [JsonProperty("engineVersion")]
    public string EngineVersion { get; set; }

    [JsonProperty("productVersion")]
    public string ProductVersion { get; set; }

    [JsonProperty("runningMode")]
    public string RunningMode { get; set; }

    [JsonProperty("serviceEnabled")]
    public bool ServiceEnabled { get; set; }

    [JsonProperty("serviceVersion")]
    public string ServiceVersion { get; set; }

    [JsonProperty("antispywareEnabled")]
    public bool AntispywareEnabled { get; set; }

    /// <summary>
    /// Ages are plain ints: an absent value deserializes to 0, which cannot be told apart from a
    /// real age of zero.
    /// </summary>
    [JsonProperty("antispywareSignatureAge")]
    public int AntispywareSignatureAge { get; set; }

    /// <summary>
    /// A non-nullable DateTime: when absent from the JSON it stays default(DateTime), 0001-01-01,
    /// and a JSON null fails deserialization. The same holds for every DateTime here.
    /// </summary>
    [JsonProperty("antispywareSignatureLastUpdated")]
    public DateTime AntispywareSignatureLastUpdated { get; set; }

    [JsonProperty("antispywareSignatureVersion")]
    public string AntispywareSignatureVersion { get; set; }

    [JsonProperty("antivirusEnabled")]
    public bool AntivirusEnabled { get; set; }

    [JsonProperty("antivirusSignatureAge")]
    public int AntivirusSignatureAge { get; set; }

    [JsonProperty("antivirusSignatureLastUpdated")]
    public DateTime AntivirusSignatureLastUpdated { get; set; }

    [JsonProperty("antivirusSignatureVersion")]
    public string AntivirusSignatureVersion { get; set; }

    [JsonProperty("behaviorMonitorEnabled")]
    public bool BehaviorMonitorEnabled { get; set; }

    [JsonProperty("computerId")]
    public string ComputerId { get; set; }

    [JsonProperty("computerState")]
    public int ComputerState { get; set; }

    [JsonProperty("fullScanAge")]
    public int FullScanAge { get; set; }

    [JsonProperty("fullScanStartTime")]
    public DateTime FullScanStartTime { get; set; }

    [JsonProperty("fullScanEndTime")]
    public DateTime FullScanEndTime { get; set; }

    [JsonProperty("ioavProtectionEnabled")]
    public bool IOavProtectionEnabled { get; set; }

    [JsonProperty("isTamperProtected")]
    public bool IsTamperProtected { get; set; }

    [JsonProperty("isVirtualMachine")]
    public bool IsVirtualMachine { get; set; }

    [JsonProperty("lastFullScanSource")]
    public int LastFullScanSource { get; set; }

    [JsonProperty("lastQuickScanSource")]
    public int LastQuickScanSource { get; set; }

    /// <summary>
    /// The JSON uses lower-case "nis" where the properties use NIS, so the attributes keep the wire
    /// names.
    /// </summary>
    [JsonProperty("nisEnabled")]
    public bool NISEnabled { get; set; }

    [JsonProperty("nisSignatureAge")]
    public int NISSignatureAge { get; set; }

    [JsonProperty("nisSignatureLastUpdated")]
    public DateTime NISSignatureLastUpdated { get; set; }

    [JsonProperty("nisEngineVersion")]
    public string NISEngineVersion { get; set; }

    [JsonProperty("nisSignatureVersion")]
    public string NISSignatureVersion { get; set; }

    [JsonProperty("onAccessProtectionEnabled")]
    public bool OnAccessProtectionEnabled { get; set; }

    [JsonProperty("quickScanAge")]
    public int QuickScanAge { get; set; }

    [JsonProperty("quickScanStartTime")]
    public DateTime QuickScanStartTime { get; set; }

    [JsonProperty("quickScanEndTime")]
    public DateTime QuickScanEndTime { get; set; }

    [JsonProperty("realTimeProtectionEnabled")]
    public bool RealTimeProtectionEnabled { get; set; }

    [JsonProperty("realTimeScanDirection")]
    public int RealTimeScanDirection { get; set; }
  }
}
