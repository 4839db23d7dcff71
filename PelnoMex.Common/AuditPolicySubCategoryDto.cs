using Newtonsoft.Json;

namespace PelnoMex.Common
{
  public class AuditPolicySubCategoryDto
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// The flag names as text, such as "Success, Failure" or "None".
    /// </summary>
    [JsonProperty("status")]
    public string Status { get; set; }
  }
}
