/*
 * Extends the instant damage rule with a duration and a temporary effect type, and labels itself
 * as over-time damage.
 */
using Ixsarix.Pegasus.Data.Enums;
using uneX.Hurricane.Xaml;

namespace Ixsarix.Pegasus.Game.GamePlay
{
  public class DoTDamageRuleSet : DamageRuleSet
  {
    private float _duration;
    private PlayerTempEffectIdentifiers _effectType;

    public float Duration { get { return _duration; } set { _duration = value; Notify("Duration"); } }
    public PlayerTempEffectIdentifiers EffectType { get { return _effectType; } set { _effectType = value; Notify("EffectType"); } }

    public override string ToString()
    {
      // Duration does not appear in this text, so two rules that differ only in duration display
      // the same.
      return string.Format("Over Time {0} as {1} with {2}%", Target, EffectType, Percentage);
    }
  }
}
