using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// One share on the endpoint. All fields are text, under lower camel case JSON names.
  /// </summary>
  public class EndpointShareInfoDto
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    [JsonProperty("status")]
    public string Status { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }
  }
}
