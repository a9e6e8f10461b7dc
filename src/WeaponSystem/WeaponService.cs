using System;
using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Contracts;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using uneX.Hurricane.Extensions;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using System.Drawing;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Extensions;
using Ixsarix.Pegasus.Game.DamageSystem;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Converter;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.Media.ItemImages;
using Ixsarix.Pegasus.Data.Extensions;
using Ixsarix.Pegasus.Data.Enums;

namespace Ixsarix.Pegasus.Game.WeaponSystem
{
    public class WeaponService : IWeaponService
    {
        /// <summary>
        /// Source for LoadDefinitions and default target of Persist; only the file-system
        /// constructor assigns it.
        /// </summary>
        private readonly IVirtualFileSystem _fileSystem;
        private readonly DamageCalculationService _damageCalculationService;
        /// <summary>
        /// Each database reads one definition type in LoadDefinitions and writes it in Persist;
        /// InitializeDefinitionDatabases creates all seven in both constructors.
        /// </summary>
        private DefinitionDatabase<WeaponMap, Weapon> _weaponDefinitionDatabase;
        private DefinitionDatabase<ItemMap, Item> _itemDefinitionDatabase;
        private DefinitionDatabase<AmmoMap, Ammo> _ammoDefinitionDatabase;
        private DefinitionDatabase<DamageMap, Damage> _damageDefinitionDatabase;
        private DefinitionDatabase<ShotMap, Shot> _shotDefinitionDatabase;
        private DefinitionDatabase<WeaponFamilyMap, WeaponFamily> _weaponFamilyDefinitionDatabase;
        private readonly IItemImageExtractionService _iconService;
        /// <summary>
        /// Weapons created or cloned but not yet committed; CreateWeapon adds to it, Commit removes
        /// from it, and id allocation for weapons and items also counts its entries.
        /// </summary>
        private List<WeaponDescription> _weaponDescriptions;
        /// <summary>
        /// Working definition lists; lookups, edits and clones act on these, and nothing reaches
        /// storage until Persist.
        /// </summary>
        private List<Shot> _shots;
        private List<Damage> _damages;
        private List<Ammo> _ammo;
        private List<Item> _items;
        private List<Weapon> _weapons;
        private List<WeaponFamily> _weaponFamilies;
        private DefinitionDatabase<ItemModMap, ItemMod> _itemModDefitinionDatabase;
        /// <summary>
        /// Cloned ammo mods are appended here directly; Commit never merges into this list, but
        /// Persist writes it.
        /// </summary>
        private List<ItemMod> _itemModDefinitions;
        /// <summary>
        /// Built over the weapon, ammo, item mod and item lists to find and create the mods
        /// attached to ammo.
        /// </summary>
        private ItemModService _itemModService;

        public WeaponService(IVirtualFileSystem fileSystem)
        {
            // The databases must exist before Initialize, which reads through them.
            InitializeDefinitionDatabases();

            // Assigned before Initialize, since LoadDefinitions passes it to every database.
            _fileSystem = fileSystem;
            _iconService = new ItemImageExtractionService(_fileSystem);
            _weaponDescriptions = new List<WeaponDescription>();

            // The lists are null until this runs, so both services below must be built after it to
            // receive the loaded lists.
            Initialize();
            _damageCalculationService = new DamageCalculationService(_weapons, _ammo, _damages, _shots, _weaponFamilies);
            _itemModService = new ItemModService(_weapons, _ammo, _itemModDefinitions, _items);
        }

        /// <summary>
        /// Uses the given lists as the working set without reading a file system; with a null image
        /// service GetAmmoIcon returns null and descriptions get no icon.
        /// </summary>
        public WeaponService(List<Item> itemDefinitions, List<Weapon> weaponDefinitions, List<Ammo> ammoDefinitions,
            List<Damage> damageDefinitions, List<Shot> shotDefinitions,
            List<WeaponFamily> weaponFamilyDefinitions, List<ItemMod> itemModDefinitions, IItemImageExtractionService itemImageExtractionService = null)
        {
            InitializeDefinitionDatabases();

            _items = itemDefinitions;
            _shots = shotDefinitions;
            _damages = damageDefinitions;
            _ammo = ammoDefinitions;
            _weapons = weaponDefinitions;
            _weaponFamilies = weaponFamilyDefinitions;
            _iconService = itemImageExtractionService;
            _itemModDefinitions = itemModDefinitions;

            _damageCalculationService = new DamageCalculationService(_weapons, _ammo, _damages, _shots, _weaponFamilies);
            _itemModService = new ItemModService(_weapons, _ammo, _itemModDefinitions, itemDefinitions);

            // Load only starts an empty pending list here.
            Load();
        }

        private void InitializeDefinitionDatabases()
        {
            _weaponDefinitionDatabase = new DefinitionDatabase<WeaponMap, Weapon>();
            _itemDefinitionDatabase = new DefinitionDatabase<ItemMap, Item>();
            _ammoDefinitionDatabase = new DefinitionDatabase<AmmoMap, Ammo>();
            _damageDefinitionDatabase = new DefinitionDatabase<DamageMap, Damage>();
            _shotDefinitionDatabase = new DefinitionDatabase<ShotMap, Shot>();
            _weaponFamilyDefinitionDatabase = new DefinitionDatabase<WeaponFamilyMap, WeaponFamily>();
            _itemModDefitinionDatabase = new DefinitionDatabase<ItemModMap, ItemMod>();
        }

        private void Initialize()
        {
            LoadDefinitions();
            Load();
        }

        private void LoadDefinitions()
        {
            // Each result is turned into a List so entries can later be added, removed and
            // replaced in place.
            _shots = _shotDefinitionDatabase.Get(_fileSystem).ToList();
            _damages = _damageDefinitionDatabase.Get(_fileSystem).ToList();
            _ammo = _ammoDefinitionDatabase.Get(_fileSystem).ToList();
            _items = _itemDefinitionDatabase.Get(_fileSystem).ToList();
            _weapons = _weaponDefinitionDatabase.Get(_fileSystem).ToList();
            _weaponFamilies = _weaponFamilyDefinitionDatabase.Get(_fileSystem).ToList();
            _itemModDefinitions = _itemModDefitinionDatabase.Get(_fileSystem).ToList();
        }

        public void CloneWeaponAmmoShotOrDamageInfo(Weapon weapon, Dictionary<int, string> ammoNames = null, Dictionary<int, string> ammoModPrefixes = null)
        {
            // Keys of ammoNames are slot numbers 1 to 8, since they build the property names
            // AmmoId01 to AmmoId08; any other key finds no property and fails. When
            // ammoModPrefixes is given it needs an entry for every key.
            if (ammoNames == null) return;
            foreach (var ammoName in ammoNames)
            {
                var ammoShotOrDamage = string.Format("AmmoId0{0}", ammoName.Key);
                var ammoShotOrDamageId = (int)weapon.GetType().GetProperty(ammoShotOrDamage).GetValue(weapon, null);

                // Slot 1 is cloned without copying or creating an ammo mod; the other slots may
                // get one.
                if (ammoName.Key == 1)
                {
                    CloneDamageInfo(weapon, ammoShotOrDamageId, 1, ammoName.Value, ammoModPrefixes != null ? ammoModPrefixes[ammoName.Key] : null, true);
                }
                else
                {
                    CloneDamageInfo(weapon, ammoShotOrDamageId, ammoName.Key, ammoName.Value, ammoModPrefixes != null ? ammoModPrefixes[ammoName.Key] : null);
                }
            }
        }

        public void RenameWeaponsAmmo(Weapon weapon, Dictionary<int, string> ammoNames, Dictionary<int, string> ammoModPrefixes)
        {
            // Unlike CloneWeaponAmmoShotOrDamageInfo, ammoModPrefixes must be non-null and hold
            // every key of ammoNames, or the lookup throws.
            if (ammoNames == null) return;
            foreach (var ammoName in ammoNames)
            {
                SetAmmoName(weapon, ammoName.Key, ammoName.Value, ammoModPrefixes[ammoName.Key]);
            }
        }

        private void Load(bool multicore = false)
        {
            // Drops every pending description; the multicore flag is not read.
            _weaponDescriptions = new List<WeaponDescription>();
        }

        public Item GetAmmoItem(int ammoId)
        {
            // The ammo's item is the first item of type 2 whose Spec01 holds the ammo id; inactive
            // items are included here, unlike in CloneDamageInfo. Null when none matches.
            return
                _items.Where(entry => entry.Spec01 == ammoId && entry.ItemType == 2)
                      .FirstOrDefault();
        }

        public Bitmap GetAmmoIcon(int ammoId)
        {
            var ammoItem = GetAmmoItem(ammoId);
            // No matching item or no image service gives null instead of an image.
            if (ammoItem == null || _iconService == null) return null;
            return _iconService.GetImage(ammoItem.Identifier);
        }

        private WeaponDescription BuildWeaponDescription(Weapon weapon)
        {
            // Builds a fresh description from committed data each time: family and item are looked
            // up by id, the icon is loaded when an item and an image service exist, and each
            // nonzero slot adds one damage entry in slot order.
            var description = new WeaponDescription(weapon);
            description.SetFamily(_weaponFamilies.FirstOrDefault(x => x.Identifier == weapon.Family));

            // An ItemId of zero or less means the weapon has no item, and Item stays unset.
            if (weapon.ItemId > 0)
            {
                description.Item = _items.FirstOrDefault(x => x.Identifier == weapon.ItemId);
                if (description.Item != null && _iconService != null)
                {
                    description.Icon = _iconService.GetImage(description.Item.Identifier);
                }
            }

            if (HasShotsDefinition(weapon))
            {
                //Weapons with shot definitions have AmmoId as a ShotId
                AddDamageInfo(description.DamageInformation, weapon.AmmoId01, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId02, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId03, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId04, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId05, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId06, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId07, true);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId08, true);
            }
            else
            {
                // Other weapon types read positive slot values as ammo ids.
                AddDamageInfo(description.DamageInformation, weapon.AmmoId01);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId02);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId03);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId04);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId05);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId06);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId07);
                AddDamageInfo(description.DamageInformation, weapon.AmmoId08);
            }

            return description;
        }

        private void AddDamageInfo(List<IHaveWeaponDamageInfo> damageInformation, int ammoId, bool shotInsteadOfAmmo = false)
        {
            // Zero marks an empty slot and adds nothing.
            if (ammoId == 0) return;

            if (ammoId > 0)
            {
                // Positive ids come from the shot or ammo list; an id missing there still adds a
                // null entry, which Commit later skips.
                if (shotInsteadOfAmmo)
                {
                    damageInformation.Add(_shots.FirstOrDefault(x => x.Identifier == ammoId));
                }
                else
                {
                    damageInformation.Add(_ammo.FirstOrDefault(x => x.Identifier == ammoId));
                }
            }
            else
            {
                // Negative values point at a damage definition whatever the weapon type, e.g. slot
                // value -12 adds damage 12.
                damageInformation.Add(_damages.FirstOrDefault(x => x.Identifier == Math.Abs(ammoId)));
            }
        }

        #region Saving

        public void Persist(IVirtualFileSystem virtualFileSystem = null)
        {
            // Every list is written in full, including clones the clone methods added directly;
            // pending descriptions are only written once Commit has merged them.
            if (virtualFileSystem == null)
            {
                virtualFileSystem = _fileSystem;
            }

            // Each list is written back through its own database.
            _shotDefinitionDatabase.Build(virtualFileSystem, _shots);
            _ammoDefinitionDatabase.Build(virtualFileSystem, _ammo);
            _damageDefinitionDatabase.Build(virtualFileSystem, _damages);
            _weaponDefinitionDatabase.Build(virtualFileSystem, _weapons);
            _itemDefinitionDatabase.Build(virtualFileSystem, _items);
            _weaponFamilyDefinitionDatabase.Build(virtualFileSystem, _weaponFamilies);
            _itemModDefitinionDatabase.Build(virtualFileSystem, _itemModDefinitions);
        }

        private void Merge<T>(IEnumerable<IIxsarixDefinition> source, List<T> to) where T : IIxsarixDefinition
        {
            // Replaces by identifier: for each source entry an existing entry with the same id is
            // removed and the new one appended, so a replaced definition moves to the end of the
            // list. Each source entry must be a T, or the cast throws.
            foreach (var item in source)
            {
                var existingItem = to.AsParallel().FirstOrDefault(x => x.Identifier == item.Identifier);
                if (existingItem != null) to.Remove(existingItem);
                to.Add((T)item);
            }
        }

        public Weapon Commit(WeaponDescription weapon)
        {
            // A description without damage entries is rejected before anything changes.
            if (weapon.DamageInformation.Count == 0) throw new InvalidOperationException("Has no damage information");
            var shotCollection = new List<Shot>();
            var ammoCollection = new List<Ammo>();
            var damageCollection = new List<Damage>();
            var weaponCollection = new List<Weapon>();
            var itemCollection = new List<Item>();
            var familyCollection = new List<WeaponFamily>();

            weaponCollection.Add(weapon.Weapon);
            if (weapon.Item != null)
            {
                itemCollection.Add(weapon.Item);
            }
            if (weapon.Family != null)
            {
                familyCollection.Add(weapon.Family);
            }

            foreach (var entry in weapon.DamageInformation)
            {
                // Nulls come from slots whose id was not found and are skipped; each entry goes to
                // the collection of its runtime type.
                if (entry == null) continue;

                var shot = entry as Shot;
                var ammo = entry as Ammo;
                var damage = entry as Damage;

                if (shot != null) shotCollection.Add(shot);
                if (ammo != null) ammoCollection.Add(ammo);
                if (damage != null) damageCollection.Add(damage);
            }

            // Duplicates are removed by the types' equality, so a definition used in several slots
            // is merged once.
            shotCollection = shotCollection.Distinct().ToList();
            ammoCollection = ammoCollection.Distinct().ToList();
            damageCollection = damageCollection.Distinct().ToList();
            weaponCollection = weaponCollection.Distinct().ToList();
            itemCollection = itemCollection.Distinct().ToList();
            familyCollection = familyCollection.Distinct().ToList();

            // Item mods are not merged here; the clone methods already put them into their list.
            Merge(itemCollection, _items);
            Merge(shotCollection, _shots);
            Merge(damageCollection, _damages);
            Merge(ammoCollection, _ammo);
            Merge(weaponCollection, _weapons);
            Merge(familyCollection, _weaponFamilies);
            // Leaving the pending list is safe for id allocation because the weapon and item ids
            // are now held by the lists themselves.
            _weaponDescriptions.Remove(weapon);

            return weapon.Weapon;
        }

        public WeaponDescription GetWeaponDescription(int weaponId)
        {
            // _weaponDescriptions holds only weapons created and not yet committed, so this usually
            // builds a fresh description. An unknown id passes null to the builder, which then throws.
            return _weaponDescriptions.FirstOrDefault(x => x.Identifier == weaponId) ?? BuildWeaponDescription(_weapons.FirstOrDefault(x => x.Identifier == weaponId));
        }

        public WeaponFamily CreateWeaponFamily(string name)
        {
            // Unlike weapons, a new family goes into the list at once and needs no Commit.
            var family = new WeaponFamily
            {
                Identifier = _weaponFamilies.FindLastFreeId(), Name = name
            };

            _weaponFamilies.Add(family);

            return family;
        }

        /// <summary>
        /// Attention: set instant or dot damage for this weapon!
        /// </summary>
        /// <param name="name"></param>
        /// <param name="techLevel"></param>
        /// <param name="weaponType"></param>
        /// <returns></returns>
        public WeaponDescription CreateWeapon(string name, int techLevel, WeaponTypeIdentifier weaponType, bool isAggressive)
        {
            // The weapon is only added at Commit, so the ids of weapons created but not yet
            // committed are kept free as well.
            var weaponIdentifier = _weapons.Concat(_weaponDescriptions.Select(x => x.Weapon)).FindLastFreeId();
            // The item id is chosen the same way, over committed items plus the items of pending
            // weapons.
            var itemIdentifier = GetItemsWithPendingWeapons().FindLastFreeId();

            // The weapon name gets the tech level appended, e.g. "Laser" at level 3 becomes "Laser
            // TL 3", while the item keeps the plain name; Aggressive is stored as 1 or 0.
            var weapon = new Weapon
            {
                Name = name + " TL " + techLevel,
                Identifier = weaponIdentifier,
                WeaponLevel = techLevel,
                WeaponType = (int)weaponType,
                Aggressive = isAggressive ? 1 : 0
            };

            var description = new WeaponDescription(weapon);

            description.SetItem(new Item
            {
                Name = name, Identifier = itemIdentifier
            });
            // Links the weapon to its new item so GetWeaponItem and BuildWeaponDescription can
            // find it after Commit.
            description.Weapon.ItemId = description.Item.Identifier;
            // The description stays pending; Commit throws while it has no damage entries.
            _weaponDescriptions.Add(description);

            return description;
        }

        public void SetClonedDamageInfo(Weapon weapon, int index, IHaveWeaponDamageInfo damageInfo)
        {
            // The slot value encodes the type: null clears the slot to 0, a Damage is stored
            // negated and anything else keeps its positive id, e.g. damage 15 gives -15 and shot
            // 15 gives 15. index must be 1 to 8.
            var identifier = damageInfo == null ? 0 : damageInfo is Damage ? damageInfo.Identifier * -1 : damageInfo.Identifier;
            var ammoShotOrDamage = string.Format("AmmoId0{0}", index);

            weapon.GetType().GetProperty(ammoShotOrDamage).SetValue(weapon, identifier);
        }

        /// <summary>
        /// Most Weapons Client-Sided has a dependecy to ammoId
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="ammoShotOrDamageId"></param>
        /// <param name="slotId"></param>
        /// <param name="desiredAmmoName"></param>
        /// <param name="noModCreation"></param>
        /// <returns></returns>
        public IHaveWeaponDamageInfo CloneDamageInfo(Weapon weapon, int ammoShotOrDamageId, int slotId, string desiredAmmoName = "", string desiredAmmoModPrefix = null, bool noModCreation = false)
        {
            // Resolves the slot value through the damage calculation service, clones what it
            // returns and writes the clone's id into slot slotId; ammoShotOrDamageId is the slot's
            // current value, not the slot number.
            var damageInfo = (IHaveWeaponDamageInfo)(_damageCalculationService.GetDamageInformation(weapon, ammoShotOrDamageId));
            var cloned = CloneDamageInfo(weapon, damageInfo, slotId, desiredAmmoName, desiredAmmoModPrefix, noModCreation);
            SetClonedDamageInfo(weapon, slotId, cloned);
            return cloned;
        }

        /// <summary>
        /// Attention: Individual-Ammo has a dependency to Weapon
        /// </summary>
        /// <param name="weapon">Weapon or null</param>
        /// <param name="damageInfo"></param>
        /// <param name="desiredAmmoName"></param>
        /// <returns></returns>
        public IHaveWeaponDamageInfo CloneDamageInfo(Weapon weapon, IHaveWeaponDamageInfo damageInfo, int slotId, string desiredAmmoName = "", string desiredAmmoModPrefix = null, bool noModCreation = false)
        {
            // Clones the definition with its dependencies, each clone appended to its list
            // straight away: a damage alone; a shot with its active damage; an ammo with its
            // active damage, its ammo item, a custom shot and, for a given weapon, an ammo mod.
            // Any other input, null included, returns null.
            if (damageInfo is Damage)
            {
                //Damage are single objects and won't have dependecies
                var cloned = (damageInfo as Damage).Clone(_damages);
                // A null clone is returned as is and nothing is added.
                if (cloned != null)
                {
                    _damages.Add(cloned);
                }
                return cloned;
            }
            
            if (damageInfo is Shot)
            {
                var shot = (damageInfo as Shot);
                // The shot's damage is cloned first; with no active damage of that id the
                // recursion gets null and the cloned shot's DamageId becomes 0.
                var newDamage = CloneDamageInfo(weapon, _damages.FirstOrDefault(x => (x.Identifier == shot.DamageId) && x.IsActive), slotId);

                var cloned = shot.Clone(_shots);
                if (cloned != null)
                {
                    _shots.Add(cloned);
                }
                cloned.DamageId = newDamage != null ? newDamage.Identifier : 0;
                return cloned;
            }

            if (damageInfo is Ammo)
            {
                var ammo = (damageInfo as Ammo);
                //clone dependecy
                var newDamage = CloneDamageInfo(weapon, _damages.FirstOrDefault(x => (x.Identifier == ammo.DamageId) && x.IsActive), slotId);
               
                var cloned = ammo.Clone(_ammo);
                if (cloned != null)
                {
                    _ammo.Add(cloned);
                }

                //clone ammo dependencies
                var clonedAmmoItem = _items.Where(entry => entry.Spec01 == ammo.Identifier && entry.ItemType == 2 && entry.IsActive).FirstOrDefault().Clone(GetItemsWithPendingWeapons());
                if (clonedAmmoItem != null)
                {
                    _items.Add(clonedAmmoItem);
                    clonedAmmoItem.Spec01 = cloned.Identifier;
                    Console.WriteLine("Ammo created: '{0}' - '{1}", clonedAmmoItem.Name, cloned.Identifier);
                }

                // As with shots, the clone gets the cloned damage id or 0.
                cloned.DamageId = newDamage != null ? newDamage.Identifier : 0;

                // Only custom-shot ammo, such as ammo given a shot by AttachCustomShot, carries
                // its own shot; that shot and its damage are cloned too, so the cloned ammo gets
                // its own copy.
                if (ammo.ShotId > 0 && ammo.ShotType == (int)AmmoShotType.Custom)
                {
                    var shot = _shots.FirstOrDefault(x => x.Identifier == ammo.ShotId && x.IsActive);

                    if (shot != null)
                    {
                        var newShot = CloneDamageInfo(weapon, shot, slotId);
                        cloned.ShotId = newShot != null? newShot.Identifier : 0;
                    }
                }

                //clone ammo mod dependencies
                if (weapon != null && noModCreation == false)
                {
                    // Mods are only touched when a weapon is given and noModCreation is false; an
                    // existing mod and its item are copied, otherwise a new mod is created for the
                    // weapon's slot.
                    var ammoMod = _itemModService.GetMod(ammo);
                    var ammoModItem = _itemModService.GetModItem(ammo);

                    if (ammoMod != null && ammoModItem != null)
                    {
               
                        var ammoModClone = ammoMod.Clone(_itemModDefinitions);
                        // The weapon's ItemModId becomes its own identifier and the mod copy's
                        // ItemType its negation, e.g. weapon 340 gives ItemType -340.
                        weapon.ItemModId = weapon.Identifier;
                        ammoModClone.ItemType = weapon.ItemModId * -1;
                        _itemModDefinitions.Add(ammoModClone);

                        var clonedItem = ammoModItem.Clone(GetItemsWithPendingWeapons());
                        // The copied mod item is relinked to the mod copy through Spec01.
                        clonedItem.Spec01 = ammoModClone.Identifier;

                        if (desiredAmmoModPrefix != null)
                        {
                            ammoModClone.Prefix = desiredAmmoModPrefix;
                        }
                        Console.WriteLine("AmmoMod created: '{0}' - '{1}", clonedItem.Name, clonedItem.Identifier);
                        _items.Add(clonedItem);
                    }
                    else
                    {
                        // Without an existing mod, a new one is created and named from the ammo
                        // name.
                        _itemModService.CreateMod(weapon, slotId, GetAmmoModName(desiredAmmoName), desiredAmmoModPrefix, 1, (int)ItemModType.MiscAmmo);
                    }
                }
                
                // Renames the cloned ammo's item when a name is given; the id is resolved as in
                // SetAmmoName, so only an id that resolves to an Ammo for this weapon is renamed.
                SetAmmoNameByAmmoId(weapon, cloned.Identifier, desiredAmmoName);

                return cloned;
            }
            return null;
        }

        public void SetAmmoName(Weapon weapon, int slotId, string desiredName, string ammoModPrefix = null)
        {
            // A blank name leaves everything unchanged.
            if (string.IsNullOrWhiteSpace(desiredName)) return;

            var ammoShotOrDamage = string.Format("AmmoId0{0}", slotId);
            // Reads the slot's current value by property name, so slotId must be 1 to 8.
            var ammoShotOrDamageId = (int)weapon.GetType().GetProperty(ammoShotOrDamage).GetValue(weapon, null);

            SetAmmoNameByAmmoId(weapon, ammoShotOrDamageId, desiredName, ammoModPrefix);
        }

        private void SetAmmoNameByAmmoId(Weapon weapon, int ammoId, string desiredName, string ammoModPrefix = null)
        {
            // Renames the ammo's item and, when the ammo has a mod item, that item too, using the
            // converter-mod name.
            if (string.IsNullOrWhiteSpace(desiredName)) return;

            var ammo = _damageCalculationService.GetDamageInformation(weapon, ammoId) as Ammo;
            if (ammo == null) return;

            var ammoItem =
                _items.Where(entry => entry.Spec01 == ammo.Identifier && entry.ItemType == 2)
                      .FirstOrDefault();

            // A missing ammo or ammo item skips the rename.
            if (ammoItem == null) return;
            Console.WriteLine("Ammo renamed: from '{0}' to '{1}' - {2}", ammoItem.Name, desiredName, ammoItem.Identifier);
            ammoItem.Name = desiredName;

            var ammoModItem = _itemModService.GetModItem(ammo);
            // Without a mod item only the ammo item is renamed.
            if (ammoModItem == null) return;

            var desiredAmmoModName = GetAmmoModName(desiredName);
            var ammoMod = _itemModService.GetMod(ammo);

            // The prefix changes only when both a mod and a prefix exist; a null prefix keeps the
            // old one.
            if (ammoMod != null && ammoModPrefix != null)
            {
                ammoMod.Prefix = ammoModPrefix;
            }

            Console.WriteLine("AmmoMod renamed: from '{0}' to '{1}' - {2}", ammoModItem.Name, desiredAmmoModName, ammoModItem.Identifier);
            ammoModItem.Name = desiredAmmoModName;
        }

        /// <summary>
        /// Returns a new list on each call, so anything added to it does not reach _items.
        /// </summary>
        private List<Item> GetItemsWithPendingWeapons()
        {
            // The items of weapons created and not yet committed keep their ids taken as well.
            return _items.Concat(_weaponDescriptions.Select(x => x.Item).Where(x => x != null)).ToList();
        }

        private static string GetAmmoModName(string desiredName)
        {
            // Appends a fixed suffix, e.g. "Plasma" becomes "Plasma converter mod".
            return desiredName + " converter mod";
        }

        public WeaponDescription CloneWeapon(int sourceWeaponId, string newName, int newTechLevel, bool isAggressive)
        {
            // The other overload needs a non-null weapon, so the id must be in the committed list.
            return CloneWeapon(_weapons.FirstOrDefault(x => x.Identifier == sourceWeaponId), newName, newTechLevel, isAggressive);
        }

        public WeaponDescription CloneWeapon(Weapon sourceWeapon, string newName, int newTechLevel, bool isAggressive)
        {
            // A pending source description is reused so its uncommitted edits carry over;
            // otherwise one is built from committed data.
            var sourceWeaponDescription = _weaponDescriptions.FirstOrDefault(x => x.Identifier == sourceWeapon.Identifier);
            if (sourceWeaponDescription == null)
            {
                sourceWeaponDescription = BuildWeaponDescription(sourceWeapon);
                if (sourceWeaponDescription == null)
                    return null;
            }
            // CreateWeapon reserves fresh weapon and item ids and registers the new description as
            // pending.
            var newWeapon = CreateWeapon(newName, newTechLevel, sourceWeaponDescription.WeaponType, isAggressive);
            var itemCopy = new Item();
            var weaponCopy = new Weapon();

            var newWeaponId = newWeapon.Identifier;
            var newWeaponName = newWeapon.Weapon.Name;
            // The source must have an item; its properties are copied into a new item that takes
            // the reserved id and the plain new name.
            sourceWeaponDescription.Item.CopyPropertiesTo(itemCopy);
            itemCopy.Identifier = newWeapon.Item.Identifier;
            itemCopy.Name = newName;

            // The copied weapon keeps the source's slot values, so it shares the source's ammo,
            // shots and damage until a clone method points its slots elsewhere.
            sourceWeaponDescription.Weapon.CopyPropertiesTo(weaponCopy);
            weaponCopy.Identifier = newWeaponId;
            weaponCopy.Name = newWeaponName;
            weaponCopy.WeaponLevel = newTechLevel;
            weaponCopy.Aggressive = isAggressive ? 1 : 0;
            weaponCopy.ItemId = itemCopy.Identifier;

            // Description-level properties are copied before the Set calls, so the weapon, item
            // and family set next are the ones the result keeps.
            sourceWeaponDescription.CopyPropertiesTo(newWeapon);

            newWeapon.SetWeapon(weaponCopy);
            newWeapon.SetItem(itemCopy);
            newWeapon.SetFamily(_weaponFamilies.FirstOrDefault(x => x.Identifier == sourceWeapon.Family));

            return newWeapon;
        }

        public Weapon GetHighestWeaponOf(WeaponFamily family, bool includeInactiveWeapons = false)
        {
            // The highest WeaponLevel wins, and among equal levels the first in list order, as
            // OrderByDescending is stable. Null when the family has no weapon, or no active one
            // unless inactive weapons are included.
            var weapons = GetWeaponsOfFamily(family);
            if (includeInactiveWeapons == false)
            {
                return weapons.Where(x => x.IsActive).OrderByDescending(x => x.WeaponLevel).FirstOrDefault();
            }
            return weapons.OrderByDescending(x => x.WeaponLevel).FirstOrDefault();
        }

        public List<Weapon> GetWeaponsOfFamily(WeaponFamily family)
        {
            return _weapons.Where(x => x.Family == family.Identifier).ToList().Where(weapon => weapon != null).ToList();
        }

        public List<Weapon> GetHighestWeapons()
        {
            // One active top weapon per family, families without one dropped, sorted by level
            // ascending; e.g. families topping out at levels 5, 2 and 8 give 2, 5, 8.
            return _weaponFamilies.Select(x => GetHighestWeaponOf(x)).Where(x => x != null).OrderBy(x => x.WeaponLevel).ToList();
        }

        public void SetWeaponShotDamage(Weapon weapon, int ammoShotOrDamageId, double damage)
        {
            // Resolves the slot value to its Damage, then makes it a single instant hit of the
            // given amount with every damage-over-time value cleared, e.g. 250 gives
            // InstantDamageValue1 250 and one instant damage. The lookup must find a damage.
            var tmpDamageInfo = GetDamageInformation(GetDamageInformation(weapon, ammoShotOrDamageId));
            tmpDamageInfo.InstantDamageValue1 = (float)damage;
            tmpDamageInfo.InstantDamageValue2 = 0;
            tmpDamageInfo.InstantDamageValue3 = 0;
            tmpDamageInfo.InstantDamageValue4 = 0;
            tmpDamageInfo.NumberOfInstantDamages = 1;

            tmpDamageInfo.DamageOverTimeValue1 = 0;
            tmpDamageInfo.DamageOverTimeValue2 = 0;
            tmpDamageInfo.DamageOverTimeValue3 = 0;
            tmpDamageInfo.DamageOverTimeValue4 = 0;
            tmpDamageInfo.NumberOfDamageOverTimes = 0;
        }

        public IIxsarixDefinition GetDamageInformation(Weapon weapon, int ammoId)
        {
            // Returns what a slot value points at: for shot weapons a Damage, through the shot for
            // positive values; for other weapons an Ammo for positive values and a Damage
            // otherwise. E.g. 7 on a beam weapon gives shot 7's damage and on other types ammo 7,
            // while -7 gives damage 7 on both.
            if (HasShotsDefinition(weapon))
            {
                if (ammoId < 0)
                {
                    //has no shot, only damage
                    return GetDamageDefinition(Math.Abs(ammoId));
                }
                
                var shot = _shots.Where(entry => entry.Identifier == ammoId).FirstOrDefault();
                return GetDamageDefinition(Math.Abs(shot.DamageId));
            }

            if (ammoId > 0)
            {
                return GetAmmo(ammoId);
            }

            return GetDamageDefinition(Math.Abs(ammoId));
        }

        private bool HasShotsDefinition(Weapon weapon)
        {
            // Beam, missile, rocket and melee-rotate weapons read positive slot values as shot
            // ids; every other type reads them as ammo ids.
            return weapon.WeaponType == (int)WeaponType.Beam ||
                   weapon.WeaponType == (int)WeaponType.Missile ||
                   weapon.WeaponType == (int)WeaponType.Rocket ||
                   weapon.WeaponType == (int)WeaponType.MeleeRotate;
        }

        public Damage GetDamageInformation(IIxsarixDefinition ammoOrDamageDefinition)
        {
            // A Damage is returned unchanged, and an Ammo or Shot yields the damage with its
            // DamageId, or null if none. Types are compared exactly, so other types, subclasses of
            // Ammo or Shot included, give null unless they are a Damage.
            if (ammoOrDamageDefinition == null) return null;

            Damage damageInfo = ammoOrDamageDefinition as Damage;

            if (ammoOrDamageDefinition.GetType() == typeof(Ammo))
            {
                damageInfo = _damages.Where(entry => entry.Identifier == (ammoOrDamageDefinition as Ammo).DamageId).FirstOrDefault();
            }
            else if (ammoOrDamageDefinition.GetType() == typeof(Shot))
            {
                damageInfo = _damages.Where(entry => entry.Identifier == (ammoOrDamageDefinition as Shot).DamageId).FirstOrDefault();
            }
            return damageInfo;
        }

        private Damage GetDamageDefinition(int damageId)
        {
            return
                _damages.Where(entry => entry.Identifier == damageId).FirstOrDefault();
        }

        public Ammo GetAmmo(int ammoId)
        {
            return
                _ammo.Where(entry => entry.Identifier == ammoId).FirstOrDefault();
        }

        public IEnumerable<Weapon> FindWeaponsByUnsortedAmmoSlotId(int ammoShotOrNegativeDamageId)
        {
            // Matches any of the eight slots regardless of weapon type, so the value may hit shot
            // and ammo ids alike; PLINQ without ordering gives no fixed result order.
            return
                _weapons.AsParallel()
                    .Where(
                        x =>
                            x.AmmoId01 == ammoShotOrNegativeDamageId || x.AmmoId02 == ammoShotOrNegativeDamageId ||
                            x.AmmoId03 == ammoShotOrNegativeDamageId || x.AmmoId04 == ammoShotOrNegativeDamageId ||
                            x.AmmoId05 == ammoShotOrNegativeDamageId || x.AmmoId06 == ammoShotOrNegativeDamageId ||
                            x.AmmoId07 == ammoShotOrNegativeDamageId || x.AmmoId08 == ammoShotOrNegativeDamageId).ToList();
        }

        public IEnumerable<Weapon> FindWeaponsByShotOrNegativeDamageId(int shotOrNegativeDamageId)
        {
            // Only shot weapons, whose positive slot values are shot ids.
            return
                _weapons.AsParallel()
                    .Where(x => HasShotsDefinition(x) &&
                        (x.AmmoId01 == shotOrNegativeDamageId || x.AmmoId02 == shotOrNegativeDamageId ||
                            x.AmmoId03 == shotOrNegativeDamageId || x.AmmoId04 == shotOrNegativeDamageId ||
                            x.AmmoId05 == shotOrNegativeDamageId || x.AmmoId06 == shotOrNegativeDamageId ||
                            x.AmmoId07 == shotOrNegativeDamageId || x.AmmoId08 == shotOrNegativeDamageId)).ToList();
        }

        public IEnumerable<Weapon> FindWeaponsByAmmoOrNegativeDamageId(int ammoOrNegativeDamageId)
        {
            // Only non-shot weapons, whose positive slot values are ammo ids.
            return
                _weapons.AsParallel()
                    .Where(x => !HasShotsDefinition(x) &&  
                        (x.AmmoId01 == ammoOrNegativeDamageId || x.AmmoId02 == ammoOrNegativeDamageId ||
                            x.AmmoId03 == ammoOrNegativeDamageId || x.AmmoId04 == ammoOrNegativeDamageId ||
                            x.AmmoId05 == ammoOrNegativeDamageId || x.AmmoId06 == ammoOrNegativeDamageId ||
                            x.AmmoId07 == ammoOrNegativeDamageId || x.AmmoId08 == ammoOrNegativeDamageId)).ToList();
        }

        public IEnumerable<Weapon> FindWeaponsBySharedDamage(int damageId)
        {
            // Collects weapons that reach the damage in three ways: a slot holding its negated id,
            // e.g. -5 for damage 5, an active ammo using it, or an active shot using it. A weapon
            // reached in more than one way appears more than once.
            var foundWeapons = new List<Weapon>();
            var matchingAmmos = _ammo.Where(x => x.DamageId == damageId && x.IsActive).ToList();
            var matchingShots = _shots.Where(x => x.DamageId == damageId && x.IsActive).ToList();
  
            var weaponsByUnsortedList = FindWeaponsByUnsortedAmmoSlotId(damageId*-1);
            foundWeapons.AddRange(weaponsByUnsortedList);

            foreach (var ammo in matchingAmmos)
            {
                foundWeapons.AddRange(FindWeaponsByAmmoOrNegativeDamageId(ammo.Identifier));
            }
       
            foreach (var shot in matchingShots)
            {
                foundWeapons.AddRange(FindWeaponsByShotOrNegativeDamageId(shot.Identifier));
            }
            return foundWeapons;
        }
        
        public WeaponFamily GetFamily(Weapon weapon)
        {
            // Null when no family has the weapon's Family id.
            return _weaponFamilies.FirstOrDefault(x => x.Identifier == weapon.Family);
        }

        public void SetWeaponShotDamage(Weapon weapon, DamageSlot damageSlot, double damage)
        {
            // Reads the slot's current value by property name, so SlotId must be 1 to 8.
            var ammoShotOrDamageId = (int)weapon.GetType().GetProperty(string.Format("AmmoId0{0}", damageSlot.SlotId)).GetValue(weapon, null);
            var tmpDamageInfo = GetDamageInformation(GetDamageInformation(weapon, ammoShotOrDamageId));

            // A slot whose damage cannot be resolved is left untouched.
            if (tmpDamageInfo == null) return;

            // Every rule set whose exact type is not DoTDamageRuleSet counts as instant,
            // subclasses of DoTDamageRuleSet included.
            var instantDamages = damageSlot.DamageRuleSets.Where(x => x.GetType() != typeof(DoTDamageRuleSet)).ToList();
            var damageOverTimeDamages = damageSlot.DamageRuleSets.Where(x => x.GetType() == typeof(DoTDamageRuleSet)).Cast<DoTDamageRuleSet>().ToList();

            if (instantDamages.Any())
            {
                for (var x = 0; x < instantDamages.Count; x++)
                {
                    var damageEntry = instantDamages[x];
                    // Only four instant slots exist. Extra rule sets are skipped.
                    if (x > 3) continue; //Only 4 instant damage

                    // Each instant slot gets its share of the total, e.g. damage 200 at 25 percent
                    // gives 50.
                    var p = damageEntry.Percentage / 100.0f;
                    var value = damage * p;

                    tmpDamageInfo.GetType().GetProperty(string.Format("InstantDamageValue{0}", x + 1)).SetValue(tmpDamageInfo, (float)value);
                    tmpDamageInfo.GetType().GetProperty(string.Format("InstantDamageTarget{0}", x + 1)).SetValue(tmpDamageInfo, (int)damageEntry.Target);
                }
            }

            if (damageOverTimeDamages.Any())
            {
                for (var x = 0; x < damageOverTimeDamages.Count; x++)
                {
                    var dotRuleSet = damageOverTimeDamages[x];
                    if (x > 3) continue; //Only 4 dot damage

                    if ((int)dotRuleSet.EffectType != (int)DamageEffectTypeIdentifier.Health && (int)dotRuleSet.EffectType != (int)DamageEffectTypeIdentifier.Absorption)
                    {
                        //DamageOverTime-Mod

                        var numberOfDamageTicks = dotRuleSet.Duration / 2.0f; //this is why slow-ticking weapons does less damage
                        // The share is spread over Duration / 2 ticks, e.g. damage 200 at 50
                        // percent over duration 10 gives 5 ticks of 20.
                        var p = dotRuleSet.Percentage / 100.0f;
                        var value = (damage * p) / numberOfDamageTicks;
                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeValue{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (float)value);

                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeTarget{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (int)dotRuleSet.Target);

                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeDuration{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (int)dotRuleSet.Duration);

                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeType{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (int)dotRuleSet.EffectType);
                    }
                    else //Special handling
                    {
                        // Health and absorption effects store the raw percentage as their value,
                        // not a share of the damage.
                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeValue{0}", x + 1))
                                     .SetValue(tmpDamageInfo, dotRuleSet.Percentage);

                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeTarget{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (int)dotRuleSet.Target);

                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeDuration{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (int)dotRuleSet.Duration);

                        tmpDamageInfo.GetType().GetProperty(string.Format("DamageOverTimeType{0}", x + 1))
                                     .SetValue(tmpDamageInfo, (int)dotRuleSet.EffectType);
                    }
                }
            }

            // Only the four slots that were written are counted.
            tmpDamageInfo.NumberOfInstantDamages = Math.Min(instantDamages.Count, 4);
            // Value slots beyond these counts keep whatever they held before.
            tmpDamageInfo.NumberOfDamageOverTimes = Math.Min(damageOverTimeDamages.Count, 4);
        }

        public Shot GetShot(int shotId)
        {
            return
                _shots.Where(entry => entry.Identifier == shotId).FirstOrDefault();
        }

        public void AttachCustomShot(Ammo ammo, CustomShotType customShotType, string frameAnimation, string hitAnimation, int soundId = 0, int mass = 10, int radius = 5, int speed = 4000)
        {
            // Creates an active shot with a free id that shares the ammo's damage, adds it at once
            // and makes it the ammo's custom shot.
            var shot = new Shot
            {
                Identifier = _shots.FindLastFreeId(), DamageId = ammo.DamageId, HitSound = 0, Mass = mass, Radius = radius, Speed = speed
            };

            shot.IsActive = true;
            _shots.Add(shot);

            // With no animations, or a type value above 7, the type is stored negated and both
            // effects cleared, e.g. type 9 gives CustomType -9; otherwise the type and both
            // animation names are stored as given.
            if ((string.IsNullOrWhiteSpace(frameAnimation) && string.IsNullOrWhiteSpace(hitAnimation)) || ((int)customShotType > 7))
            {
                shot.CustomType = (int)customShotType * -1;
                shot.FrameFx = string.Empty;
                shot.HitFx = string.Empty;
            }
            else
            {
                shot.FrameFx = frameAnimation;
                shot.HitFx = hitAnimation;
                shot.CustomType = (int)customShotType;
            }

            // Setting ShotType to Custom is what makes CloneDamageInfo clone this shot along with
            // the ammo.
            ammo.ShotId = shot.Identifier;
            ammo.ShotType = (int)AmmoShotType.Custom;
        }

        public Item GetWeaponItem(Weapon weapon)
        {
            return GetWeaponItem(weapon.Identifier);
        }
        
        public Item GetWeaponItem(int weaponIdentifier)
        {
            // Only committed weapons are searched, so a pending weapon's item gives null here.
            Weapon matchingWeapon = _weapons.FirstOrDefault(x => x.Identifier == weaponIdentifier);

            if (matchingWeapon != null)
            {
                return
                    _items.FirstOrDefault(x => x.Identifier == matchingWeapon.ItemId);
            }
            return null;
        }
      #endregion       
    }
}
