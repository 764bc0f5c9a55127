/*
 * Converts between page-side options and GameOptions. Apply pushes values in, and
 * GetFromCurrentOptions reads them back, reporting HighQuality only for the HQ preset.
 */
using System;

[Serializable]
public class JSWebOptions
{
  public bool HighQuality;
  public bool Sound;

  public void Apply()
  {
    GameOptions.AdjustQuality(this.HighQuality);
    GameOptions.Sound = this.Sound;
  }

  public static JSWebOptions GetFromCurrentOptions() => new JSWebOptions()
  {
    HighQuality = GameOptions.CurrentQuality == GameOptions.QualityPreset.HQ,
    Sound = GameOptions.Sound
  };
}
