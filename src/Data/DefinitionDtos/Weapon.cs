/*
 * Holds one WEAPON.DAT row: the item and family it belongs to by identifier, eight ammo slots, and
 * firing, cost and accuracy values.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public class Weapon : IxsarixDefinitionBase
    {
        public string Name { get; set; }
        public int WeaponType { get; set; }
        public int WeaponLevel { get; set; }
        public int Family { get; set; }
        public int ItemId { get; set; }
        /// <summary>
        /// The eight slots are separate columns; a row that ends early leaves the later slots at 0.
        /// </summary>
        public int AmmoId01 { get; set; }
        public int AmmoId02 { get; set; }
        public int AmmoId03 { get; set; }
        public int AmmoId04 { get; set; }
        public int AmmoId05 { get; set; }
        public int AmmoId06 { get; set; }
        public int AmmoId07 { get; set; }
        public int AmmoId08 { get; set; }
        public int AmmoIndex { get; set; }
        public int AmmoUse { get; set; }
        public int ClipSize { get; set; }
        public int ShotCount { get; set; }
        public int ItemModFlag { get; set; }
        public int ItemModId { get; set; }
        public int Aggressive { get; set; }
        public int FpsModelId { get; set; }
        /// <summary>
        /// These float columns are written in round-trip format, so a value survives a write and
        /// read unchanged.
        /// </summary>
        public float ShotTime { get; set; }
        public float ShotGap { get; set; }
        public float DamageModifier { get; set; }
        public float PsiUse { get; set; }
        public float StaminaUse { get; set; }
        public float Accuracy { get; set; }
        public float OnTargetAccuracy { get; set; }
        public float MinimalHitChance { get; set; }
        public float MaximalHitChance { get; set; }
    }
}
