/*
 * Update DTOs subclass each definition type without adding members and only add the marker
 * interface. They carry the same columns, so treating one as its base entry loses nothing.
 */
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;

namespace Ixsarix.Pegasus.Interop.Dtos
{
    /// <summary>
    /// Marks an entry as one the live updater can send.
    /// </summary>
    public interface IDynamicUpdaterDto : IIxsarixDefinition
    {
    }

    /// <summary>
    /// DefinitionService matches DtoType exactly, so no definition map resolves these subclasses.
    /// </summary>
    public class WeaponUpdateDto : Weapon, IDynamicUpdaterDto
    {
    }

    public class AmmoUpdateDto : Ammo, IDynamicUpdaterDto
    {
    }

    public class DamageUpdateDto : Damage, IDynamicUpdaterDto
    {
    }

    public class ShotUpdateDto : Shot, IDynamicUpdaterDto
    {
    }

    public class WeaponFamilyUpdateDto : WeaponFamily, IDynamicUpdaterDto
    {
    }

    public class ItemUpdateDto : Item, IDynamicUpdaterDto
    {
    }

    public class ItemModUpdateDto : ItemMod, IDynamicUpdaterDto
    {
    }
}
