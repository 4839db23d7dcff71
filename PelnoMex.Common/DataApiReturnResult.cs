/*
 * Holds a result in public fields; message starts empty rather than null.
 */
namespace PelnoMex.Common
{
  public class DataApiReturnResult
  {
    public object data;
    public int total;
    public object extended;
    public string message = "";
  }
}
