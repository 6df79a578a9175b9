/*
 * Defines a three-member enumeration that has no values or behaviour beyond its names.
 */
namespace Welnomex.SpeechScoring.TextAudio
{
  public enum VTypeString
  {
    HyperText,
    TMP,
    Unity
  }
}
