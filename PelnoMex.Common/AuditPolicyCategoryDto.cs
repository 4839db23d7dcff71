using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// One category of the audit policy report with its subcategories.
  /// </summary>
  public class AuditPolicyCategoryDto
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    /// <summary>
    /// The JSON name, not the property name, is what the tests read.
    /// </summary>
    [JsonProperty("auditPolicySubCategories")]
    public List<AuditPolicySubCategoryDto> AuditPolicySubCategories { get; set; }
  }
}
