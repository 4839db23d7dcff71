using System;

namespace PelnoMex.Common.ExtensionMethods
{
  public static class StringExtensionMethods
  {
    public static bool IsNotNullOrEmpty(this string source)
    {
      return !string.IsNullOrEmpty(source);
    }

    public static string GetFirstStringInList(this string source)
    {
      if (string.IsNullOrEmpty(source)) return "";
      // Without a comma the whole string is returned untrimmed.
      if (source.Contains(",")) // Is there a comma separator?
      {
        var splits = source.Split(',');
        // Split always yields at least one element, so this check always holds.
        if (splits.Length > 0)
        {
          // Return the first string (not last!) then trim spaces from the raw string.
          return splits[0].Trim();
        }
      }
      return source;
    }
  }
}
