using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using uneX.Hurricane.Xaml;
using Ixsarix.Pegasus.Data.Enums;

namespace Ixsarix.Pegasus.Game.GamePlay
{
  /// <summary>
  /// Balancing rules for one weapon family: the time to drain the health pool, damage slots and
  /// which weapon stats get scaled.
  /// </summary>
  public class WeaponFamilyRuleSet : ViewModel<WeaponFamilyRuleSet>
  {
    private string _familyName;
    private TimeSpan _timeBoxToReachHealthPool;
    private string _desiredAmmoName;
    private float _shotGapTechLevelModifier;
    private ObservableCollection<DamageSlot> _damageSlotSets;
    private bool _ignoreNullValues;
    private Weapon _weaponTemplate;
    private int _targetFamilyIdentifier;
    private bool _scaleShotGap;
    private bool _scaleStamina;
    private bool _scalePsiUse;
    private bool _overrideDamageCalculation;
    private float _damagePool;
    private byte[] _descriptionDocument;
    private bool _isEnabled;
    private bool _inheritData;

    /// <summary>
    /// When false, the family will not be parsed or balanced. 
    /// We still include the family because we might have some damageslots prepared 
    /// we want to store/distribute
    /// </summary>
    public bool IsEnabled
    {
      get { return _isEnabled; }
      set { _isEnabled = value; Notify("IsEnabled"); }
    }

    /// <summary>
    /// If you have a weaponfamily which is similar but not one of the existing templates or it's a new one (received from the coderteam), you can
    /// set the target family
    /// </summary>
    public int TargetFamilyIdentifier
    {
      get { return _targetFamilyIdentifier; }
      set { _targetFamilyIdentifier = value; Notify("TargetFamilyIdentifier"); }
    }

    /// <summary>
    /// Defines the name which is used to auto balance the weapons
    /// </summary>
    public string FamilyName
    {
      get { return _familyName; }
      set { _familyName = value; Notify("FamilyName"); }
    }

    /// <summary>
    /// Equal or higher to this duration the weapon will get a penalty in damage. Less will result in a boost
    /// </summary>
    [XmlIgnore]
    public TimeSpan TimeBoxToReachHealthPool
    {
      get { return _timeBoxToReachHealthPool; }
      set { _timeBoxToReachHealthPool = value; Notify("TimeBoxToReachHealthPool"); }
    }

    /// <summary>
    /// TimeSpan is not written by XmlSerializer, so this string carries it to and from XML under
    /// the same element name.
    /// </summary>
    [Browsable(false)]
    [XmlElement(DataType = "duration", ElementName = "TimeBoxToReachHealthPool")]
    public string TimeBoxToReachHealthPoolString
    {
      get 
      { 
        // Uses a fixed invariant format with a colon before the fraction, e.g. 1 day 2 h 3 min 4.5
        // s gives "1.02:03:04:5000".
        return TimeBoxToReachHealthPool.ToString(@"d\.hh\:mm\:ss\:ffff", System.Globalization.CultureInfo.InvariantCulture); 
      }
      set 
      { 
        // Empty or null text maps to TimeSpan.Zero; any text not in exactly this format makes
        // ParseExact throw during load.
        TimeBoxToReachHealthPool = string.IsNullOrEmpty(value) ? TimeSpan.Zero : TimeSpan.ParseExact(value, @"d\.hh\:mm\:ss\:ffff", System.Globalization.CultureInfo.InvariantCulture); 
      }
    }

    /// <summary>
    /// The ammo, which has to be selected. When set to null, the ammo will be nullified and not serialized into the weapon.
    /// </summary>
    public string DesiredAmmoName
    {
      get { return _desiredAmmoName; }
      set { _desiredAmmoName = value; Notify("DesiredAmmoName"); }
    }

    /// <summary>
    /// Modify the shot gap between weapons at a generation.
    /// </summary>
    public float ShotGapTechLevelModifier
    {
      get { return _shotGapTechLevelModifier; }
      set { _shotGapTechLevelModifier = value; Notify("ShotGapTechLevelModifier"); }
    }

    public ObservableCollection<DamageSlot> DamageSlotSets
    {
      get { return _damageSlotSets; }
      set { _damageSlotSets = value; Notify("DamageSlotSets"); }
    }

    public bool ScaleShotGap
    {
      get { return _scaleShotGap; }
      set { _scaleShotGap = value; Notify("ScaleShotGap"); }
    }

    public bool ScaleStamina
    {
      get { return _scaleStamina; }
      set { _scaleStamina = value; Notify("ScaleStamina"); }
    }

    public bool ScalePsiUse
    {
      get { return _scalePsiUse; }
      set { _scalePsiUse = value; Notify("ScalePsiUse"); }
    }

    public bool OverrideDamageCalculation
    {
      get { return _overrideDamageCalculation; }
      set { _overrideDamageCalculation = value; Notify("OverrideDamageCalculation"); }
    }

    public float DamagePool
    {
      get { return _damagePool; }
      set { _damagePool = value; Notify("DamagePool"); }
    }

    public bool IgnoreNullValues
    {
      get { return _ignoreNullValues; }
      set { _ignoreNullValues = value; Notify("IgnoreNullValues"); }
    }

    public bool InheritData
    {
      get { return _inheritData; }
      set { _inheritData = value; Notify("InheritData"); }
    }


    public Weapon WeaponTemplate
    {
      get { return _weaponTemplate; }
      set { _weaponTemplate = value; Notify("WeaponTemplate"); }
    }

    /// <summary>
    /// Raw document bytes, stored as serialized by XmlSerializer, with no interpretation here.
    /// </summary>
    public byte[] DescriptionDocument
    {
      get { return _descriptionDocument; }
      set { _descriptionDocument = value; Notify("DescriptionDocument"); }
    }


    public WeaponFamilyRuleSet()
    {
      // Always created empty so slots can be added straight away; a loaded file replaces it
      // through the setter.
      DamageSlotSets = new ObservableCollection<DamageSlot>();
    }
  }
}
