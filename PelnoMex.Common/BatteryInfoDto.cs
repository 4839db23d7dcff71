using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// Battery fields are all text, and the JsonProperty names form the wire contract.
  /// </summary>
  public class BatteryInfoDto
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("caption")]
    public string Caption { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("errorDescription")]
    public string ErrorDescription { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }
  }
}
