/*
 * Ties each definition entry type to its table file. DefinitionService finds a map by scanning
 * this assembly for concrete IDefinitionMap classes, which need a parameterless constructor.
 * DefinitionDatabase uses FileName as a path relative to the file system's root.
 */
using System;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;

namespace Ixsarix.Pegasus.Data.DefinitionDatabase.Maps
{
    /// <summary>
    /// Names a table's entry type and its file in the file system.
    /// </summary>
    public interface IDefinitionMap
    {
        /// <summary>
        /// Lookup takes the first map whose DtoType matches, so two maps with the same type would
        /// compete.
        /// </summary>
        Type DtoType { get; }
        /// <summary>
        /// FolderVirtualFileSystem combines this with its root folder, so the case must match on a
        /// case-sensitive disk.
        /// </summary>
        string FileName { get; }
    }

    public class WeaponMap : IDefinitionMap
    {
        public Type DtoType => typeof(Weapon);
        public string FileName => "WEAPON.DAT";
    }

    public class AmmoMap : IDefinitionMap
    {
        public Type DtoType => typeof(Ammo);
        public string FileName => "AMMO.DAT";
    }

    public class DamageMap : IDefinitionMap
    {
        public Type DtoType => typeof(Damage);
        public string FileName => "DAMAGE.DAT";
    }

    public class ShotMap : IDefinitionMap
    {
        public Type DtoType => typeof(Shot);
        public string FileName => "SHOT.DAT";
    }

    public class WeaponFamilyMap : IDefinitionMap
    {
        public Type DtoType => typeof(WeaponFamily);
        public string FileName => "WEAPONFAMILY.DAT";
    }

    public class ItemMap : IDefinitionMap
    {
        public Type DtoType => typeof(Item);
        public string FileName => "ITEM.DAT";
    }

    public class ItemModMap : IDefinitionMap
    {
        public Type DtoType => typeof(ItemMod);
        public string FileName => "ITEMMOD.DAT";
    }

    public class ActionModMap : IDefinitionMap
    {
        public Type DtoType => typeof(ActionMod);
        public string FileName => "ACTIONMOD.DAT";
    }

    public class GamePlaySettingMap : IDefinitionMap
    {
        public Type DtoType => typeof(GamePlaySetting);
        public string FileName => "GAMEPLAYSETTING.DAT";
    }
}
