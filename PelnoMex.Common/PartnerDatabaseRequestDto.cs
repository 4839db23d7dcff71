/*
 * Wraps one URL under the JSON key "url" for a partner database request.
 */
namespace PelnoMex.Common
{
  using Newtonsoft.Json;

  public class PartnerDatabaseRequestDto
  {
    [JsonProperty("url")]
    public string Url { get; set; }

  }
}
