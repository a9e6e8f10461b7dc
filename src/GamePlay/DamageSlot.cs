/*
 * Groups a slot number, display name and prefix with its damage rule sets, an optional custom shot
 * template and a hit effect. The rule set list can mix instant and over-time entries, since both
 * share the DamageRuleSet base type.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using uneX.Hurricane.Xaml;

namespace Ixsarix.Pegasus.Game.GamePlay
{
  public class DamageSlot : ViewModel<DamageSlot>
  {
    private string _name;
    private int _slotId;
    private ObservableCollection<DamageRuleSet> _damageRuleSets;
    private string _modPrefix;
    private bool _isCustomShot;
    private Shot _customShotTemplate;
    private DamageHitEffect _hitEffect;

    public string Name
    {
      get { return _name; }
      set { _name = value; Notify("Name"); }
    }

    public string ModPrefix
    {
      get { return _modPrefix; }
      set { _modPrefix = value; Notify("ModPrefix"); }
    }

    public int SlotId
    {
      get { return _slotId; }
      set { _slotId = value; Notify("SlotId"); }
    }

    public ObservableCollection<DamageRuleSet> DamageRuleSets
    {
      get { return _damageRuleSets; }
      set { _damageRuleSets = value; Notify("DamageRuleSets"); }
    }

    public bool IsCustomShot
    {
      get { return _isCustomShot; }
      set { _isCustomShot = value; Notify("IsCustomShot"); }
    }

    public Shot CustomShotTemplate
    {
      get { return _customShotTemplate; }
      set { _customShotTemplate = value; Notify("CustomShotTemplate"); }
    }

    public DamageHitEffect HitEffect
    {
      get { return _hitEffect; }
      set { _hitEffect = value; Notify("HitEffect"); }
    }

    public DamageSlot()
    {
      // Starts with an empty rule set list so entries can be added without a null check.
      DamageRuleSets = new ObservableCollection<DamageRuleSet>();
    }

    public override string ToString()
    {
      // Unnamed slots numbered 1 or lower are labelled standard. SlotId 1 with Name null gives
      // "[1] Standard", SlotId 3 with Name null gives "[3] ", and SlotId 0 named "Burst" gives
      // "[0] Burst".
      if (SlotId <= 1 && string.IsNullOrWhiteSpace(Name))
      {
        return string.Format("[{0}] Standard", SlotId);
      }
      return string.Format("[{0}] {1}", SlotId, Name);
    }
  }
}
