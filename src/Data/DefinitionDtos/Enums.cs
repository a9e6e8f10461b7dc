/*
 * Fixes the numbers stored in definition rows for one item type and a range of action-modifier
 * ids.
 */
namespace Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos
{
    public enum ItemType
    {
        WeaponMod = 3
    }

    public enum PegasusActionModifier
    {
        SPEZIALIST_PSY_RESIST = 10,
        SPEZ_PSY_CLASS_MOD = 11,
        SPEZ_KIN_CLASS_MOD = 12,
        SPEZ_DEX_CLASS_MOD = 13,
        SPEZ_PIRC_CLASS_MOD = 14,
        SPEZ_EXPL_CLASS_MOD = 15,
        SPEZ_FIRE_CLASS_MOD = 16,
        SPEZ_ACID_CLASS_MOD = 17
    }
}
