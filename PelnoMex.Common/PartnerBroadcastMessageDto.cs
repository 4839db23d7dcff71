/*
 * Carries a partner broadcast message as JSON with camelCase keys; the date is sent as a string,
 * not a parsed date.
 */
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  public class PartnerBroadcastMessageDto
  {
    [JsonProperty("author")]
    public string Author { get; set; }

    [JsonProperty("category")]
    public string Category { get; set; }

    [JsonProperty("subject")]
    public string Subject { get; set; }

    [JsonProperty("body")]
    public string Body { get; set; }

    [JsonProperty("url")]
    public string Url { get; set; }

    /// <summary>
    /// Stored as a plain int, so values outside 0, 10, 20 and 30 still deserialize.
    /// </summary>
    [JsonProperty("priority")]
    public int Priority { get; set; } // See PelnoMex.Common.PartnerBroadcastPriority

    [JsonProperty("timeout")]
    public int Timeout { get; set; }

    [JsonProperty("date")]
    public string Date { get; set; }

    [JsonProperty("source")]
    public int Source { get; set; }
  }
}
