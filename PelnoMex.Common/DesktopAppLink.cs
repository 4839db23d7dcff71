/*
 * Describes one desktop link for JSON exchange, with each property mapped to a camelCase key and
 * URL read from "url". Three flags mark tray, view and tool placement.
 */
using System;
using Newtonsoft.Json;

namespace PelnoMex.Common
{
  public class DesktopAppLink
  {
    [JsonProperty("order")]
    public int Order { get; set; }

    [JsonProperty("text")]
    public string Text { get; set; }

    [JsonProperty("url")]
    public string URL { get; set; }

    /// <summary>
    /// Serialized as the MenuItemExecType number, because no string enum converter is attached.
    /// </summary>
    [JsonProperty("type")]
    public MenuItemExecType Type { get; set; }

    [JsonProperty("script")]
    public string Script { get; set; }

    [JsonProperty("imageUrl")]
    public string ImageUrl { get; set; }

    [JsonProperty("tooltip")]
    public string Tooltip { get; set; }

    [JsonProperty("isTrayLink")]
    public bool IsTrayLink { get; set; }

    [JsonProperty("isViewLink")]
    public bool IsViewLink { get; set; }

    [JsonProperty("isToolLink")]
    public bool IsToolLink { get; set; }

    [JsonProperty("groups")]
    public string Groups { get; set; }

    [JsonProperty("companyGroups")]
    public string CompanyGroups { get; set; }
  }
}
