using Newtonsoft.Json;

namespace PelnoMex.Common
{
  /// <summary>
  /// One account on the endpoint. The tests key these by SID, and an account can appear only once
  /// per SID there.
  /// </summary>
  public class EndpointUserInfoDto
  {
    [JsonProperty("sid")]
    public string SID { get; set; }

    [JsonProperty("domain")]
    public string Domain { get; set; }

    [JsonProperty("caption")]
    public string Caption { get; set; }

    [JsonProperty("samName")]
    public string SAMName { get; set; }

    [JsonProperty("fullName")]
    public string FullName { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }

    /// <summary>
    /// In the tests, true for the S-1-12-1 SID that has an IdentityStore cache entry.
    /// </summary>
    [JsonProperty("isAzureAD")]
    public bool IsAzureAD { get; set; }

    [JsonProperty("isRegistryAvailable")]
    public bool IsRegistryAvailable { get; set; }

    [JsonProperty("isAdministrator")]
    public bool IsAdministrator { get; set; }

    [JsonProperty("isPasswordRequired")]
    public bool IsPasswordRequired { get; set; }

    [JsonProperty("isPasswordExpires")]
    public bool IsPasswordExpires { get; set; }

    [JsonProperty("isPasswordChangeable")]
    public bool IsPasswordChangeable { get; set; }

    [JsonProperty("isDisabled")]
    public bool IsDisabled { get; set; }

    /// <summary>
    /// In the tests, 0 unless the saver is both active and secure: a timeout of 900 with
    /// ScreenSaverIsSecure "0" reads 0.
    /// </summary>
    [JsonProperty("screenSaveTimeout")]
    public int ScreenSaveTimeout { get; set; }
  }
}
