/*
 * Describes one instant share of damage as a target and a percentage, with a readable text form
 * for display.
 */
using System.Xml.Serialization;
using Ixsarix.Pegasus.Data.Enums;
using uneX.Hurricane.Xaml;

namespace Ixsarix.Pegasus.Game.GamePlay
{
  /// <summary>
  /// Lets XmlSerializer read and write DoTDamageRuleSet objects wherever a DamageRuleSet is
  /// declared, such as in a slot's rule set list.
  /// </summary>
  [XmlInclude(typeof(DoTDamageRuleSet))]
  public class DamageRuleSet : ViewModel<DamageRuleSet>
  {
    private DamageTarget _target;
    private float _percentage;

    public DamageTarget Target { get { return _target; } set { _target = value; Notify("Target"); } }
    public float Percentage { get { return _percentage; } set { _percentage = value; Notify("Percentage"); } }

    public override string ToString()
    {
      return string.Format("Instant {0} with {1}%", Target, Percentage);
    }

    public DamageRuleSet()
    {

    }
  }
}
