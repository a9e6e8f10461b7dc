/*
 * Pairs tables with the update DTO type the live updater sends for them; each map names only that
 * type.
 */
using System;
using Ixsarix.Pegasus.Interop.Dtos;

namespace Ixsarix.Pegasus.Interop.Maps
{
    /// <summary>
    /// Names the update DTO the live updater sends for one table.
    /// </summary>
    public interface IDynamicUpdaterMarshalMap
    {
        Type DataObjectType { get; }
    }

    /// <summary>
    /// There are seven maps, one for each update DTO; ActionMod and GamePlaySetting have a
    /// definition map but neither an update DTO nor a marshal map.
    /// </summary>
    public class WeaponMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(WeaponUpdateDto);
    }

    public class AmmoMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(AmmoUpdateDto);
    }

    public class DamageMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(DamageUpdateDto);
    }

    public class ShotMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(ShotUpdateDto);
    }

    public class WeaponFamilyMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(WeaponFamilyUpdateDto);
    }

    public class ItemMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(ItemUpdateDto);
    }

    public class ItemModMarshalMap : IDynamicUpdaterMarshalMap
    {
        public Type DataObjectType => typeof(ItemModUpdateDto);
    }
}
