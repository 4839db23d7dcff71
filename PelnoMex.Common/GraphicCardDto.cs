using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// Adapter RAM and the resolutions are kept as text, so consumers must parse them.
  /// </summary>
  public class GraphicCardDto
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("driverVersion")]
    public string DriverVersion { get; set; }

    [JsonProperty("adapterRAM")]
    public string AdapterRAM { get; set; }

    [JsonProperty("horizontalResolution")]
    public string HorizontalResolution { get; set; }

    [JsonProperty("verticalResolution")]
    public string VerticalResolution { get; set; }
  }
}
