/*
 * Byte-sized agent info kinds, numbered in tens from 10 to 30.
 */
namespace PelnoMex.Common
{
  public enum AgentInfoType : byte
  {
    Full = 10,
    Partial = 20,
    Health = 30
  }
}
