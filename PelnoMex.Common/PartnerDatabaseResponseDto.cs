/*
 * Carries the pod, database and uninstall and error flags for a partner database lookup.
 */
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  public class PartnerDatabaseResponseDto
  {
    [JsonProperty("pod")]
    public string Pod { get; set; }

    [JsonProperty("database")]
    public string Database { get; set; }

    [JsonProperty("isUninstall")]
    public bool IsUninstall { get; set; }

    [JsonProperty("isError")]
    public bool IsError { get; set; }

    /// <summary>
    /// The JSON key is "checkinUrl", not "agentURL".
    /// </summary>
    [JsonProperty("checkinUrl")]
    public string AgentURL { get; set; }

  }
}
