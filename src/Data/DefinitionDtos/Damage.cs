/*
 * Holds one DAMAGE.DAT row. It has four instant-damage slots and four damage-over-time slots, each
 * spread over parallel numbered columns, plus two counts and a graphics type.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class Damage : IxsarixDefinitionBase, IHaveWeaponDamageInfo
    {
        public float InstantDamageValue1 { get; set; }
        public float InstantDamageValue2 { get; set; }
        public float InstantDamageValue3 { get; set; }
        public float InstantDamageValue4 { get; set; }
        /// <summary>
        /// Slot n pairs InstantDamageValuen with InstantDamageTargetn; the digit ties the columns
        /// together, not their position.
        /// </summary>
        public int InstantDamageTarget1 { get; set; }
        public int InstantDamageTarget2 { get; set; }
        public int InstantDamageTarget3 { get; set; }
        public int InstantDamageTarget4 { get; set; }
        public float DamageOverTimeValue1 { get; set; }
        public float DamageOverTimeValue2 { get; set; }
        public float DamageOverTimeValue3 { get; set; }
        public float DamageOverTimeValue4 { get; set; }
        public int DamageOverTimeTarget1 { get; set; }
        public int DamageOverTimeTarget2 { get; set; }
        public int DamageOverTimeTarget3 { get; set; }
        public int DamageOverTimeTarget4 { get; set; }
        /// <summary>
        /// Duration n and type n belong to damage-over-time slot n, next to its value and target.
        /// </summary>
        public int DamageOverTimeDuration1 { get; set; }
        public int DamageOverTimeDuration2 { get; set; }
        public int DamageOverTimeDuration3 { get; set; }
        public int DamageOverTimeDuration4 { get; set; }
        public int DamageOverTimeType1 { get; set; }
        public int DamageOverTimeType2 { get; set; }
        public int DamageOverTimeType3 { get; set; }
        public int DamageOverTimeType4 { get; set; }
        /// <summary>
        /// Both counts are stored columns; nothing here derives them from the slots.
        /// </summary>
        public int NumberOfInstantDamages { get; set; }
        public int NumberOfDamageOverTimes { get; set; }
        public int GfxType { get; set; }
    }
}
