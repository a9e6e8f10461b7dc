/*
 * Holds a named balancing configuration made of a health pool value and a collection of weapon
 * family rule sets. Each setter stores its value and then passes the property's name to Notify.
 */
using System.Collections.ObjectModel;
using uneX.Hurricane.Xaml;

namespace Ixsarix.Pegasus.Game.GamePlay
{
  public class AutoBalancingRuleSet : ViewModel<AutoBalancingRuleSet>
  {
    private string _ruleSetName;
    private int _healthPool;
    private ObservableCollection<WeaponFamilyRuleSet> _weaponFamilyRuleSets;

    public string RuleSetName
    {
      get { return _ruleSetName; }
      set { _ruleSetName = value; Notify("RuleSetName"); }
    }

    /// <summary>
    /// Sets the health pool where applicable
    /// </summary>
    public int HealthPool
    {
      get { return _healthPool; }
      set { _healthPool = value; Notify("HealthPool"); }
    }

    public ObservableCollection<WeaponFamilyRuleSet> WeaponFamilyRuleSets
    {
      get { return _weaponFamilyRuleSets; }
      set { _weaponFamilyRuleSets = value; Notify("WeaponFamilyRuleSets"); }
    }

    public AutoBalancingRuleSet()
    {
      // The collection is created up front so families can be added right away; assigning through
      // the setter later replaces the whole instance.
      WeaponFamilyRuleSets = new ObservableCollection<WeaponFamilyRuleSet>();
    }

  }
}
