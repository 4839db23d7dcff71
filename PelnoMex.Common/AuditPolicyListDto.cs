using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  public class AuditPolicyListDto
  {
    /// <summary>
    /// Root of the audit policy report, serialized as auditPolicyCategories.
    /// </summary>
    [JsonProperty("auditPolicyCategories")]
    public List<AuditPolicyCategoryDto> AuditPolicyCategories { get; set; }
  }
}
