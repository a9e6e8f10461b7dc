/*
 * Models a character for balancing simulations, holding a class, a skill provider, a world and
 * current health, stamina and psi pools, and applies incoming weapon damage. Setup stores the
 * class and the skill provider. CalculatePool builds a pool calculator from this object and sets
 * each current pool to its computed maximum, while AddReduction stacks damage reduction layers.
 * TakeDamageFrom gets the weapon's damage detail from the balancing service and passes it through
 * the layers. It then scales it by hit zone, attacker skill and a PvP or non-PvP setting from the
 * definition pool, and subtracts it from Health.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.Contracts;
using Ixsarix.Pegasus.Game.DamageSystem;
using uneX.Hurricane;
using uneX.Hurricane.Attributes;

namespace Ixsarix.Pegasus.Game.GamePlay.Simulation
{
    [DefaultImplementationOf(InstanceType = InstanceType.NewInstance, Type = typeof(IBalancingSimulationObject))]
    public class SimulationObject : IBalancingSimulationObject
    {
        private ICharacterSkillInformationProvider _characterSkillInformationProvider;
        private CharacterClass _class;

        /// <summary>
        /// Maximum pools as last computed by CalculatePool; they stay zero until it runs.
        /// </summary>
        private float _maxPsiPool = 0f;
        private float _maxStamina = 0f;
        private float _maxHealth = 0f;

        private ICharacterPoolCalculator _poolCalculatorInstance;

        /// <summary>
        /// Reduction layers in the order they were added; TakeDamageFrom passes the damage detail
        /// through each in that order.
        /// </summary>
        private readonly List<IDamageReductionLayer> _reductionLayer = new List<IDamageReductionLayer>();

        private readonly IBalancingService _balancingService;
        private readonly IDefinitionPoolService _poolService;

        public ICharacterSkillInformationProvider CharacterSkillInformationProvider => _characterSkillInformationProvider;
        public CharacterClass Class => _class;
        public float Health { get; set; }
        public float Stamina { get; set; }
        public float PsiPool { get; set; }
        public int World { get; set; }

        public SimulationObject(IBalancingService balancingService)
        {
            _balancingService = balancingService;
            _poolService = IoC.Get<IDefinitionPoolService>(false);
        }

        /// <summary>
        /// world defaults to 0. The provider stored here is the one read through
        /// CharacterSkillInformationProvider when this object is the attacker of another.
        /// </summary>
        public void Setup(CharacterClass characterClass, ICharacterSkillInformationProvider informationProvider, int world = 0)
        {
            _class = characterClass;
            World = world;

            _characterSkillInformationProvider = informationProvider;
        }

        public void AddReduction<T>() where T : IDamageReductionLayer
        {
            // The layer type needs a constructor taking this object as its only argument. Every
            // call adds a new layer, even for a type already added.
            var instance = (T)Activator.CreateInstance(typeof(T), this);
            _reductionLayer.Add(instance);
        }

        public void CalculatePool<T>() where T : ICharacterPoolCalculator
        {
            // Same constructor rule as AddReduction. Recomputes the maxima and refills Health,
            // Stamina and PsiPool to them, so calling it again also restores full pools.
            var instance = (T)Activator.CreateInstance(typeof(T), this);
            _poolCalculatorInstance = instance;

            _maxHealth = instance.GetHealth();
            _maxStamina = instance.GetStamina();
            _maxPsiPool = instance.GetPsiPool();

            Health = _maxHealth;
            Stamina = _maxStamina;
            PsiPool = _maxPsiPool;
        }

        public float TakeDamageFrom(Weapon weapon, int ammoShotOrDamageId, DamageZone zone = DamageZone.Body, bool isPvp = true, SimulationObject attacker = null)
        {
            var detailedWeaponDamage = _balancingService.DamageService.GetTotalDamageDetailPerClick(weapon, ammoShotOrDamageId, -1f);
            // Without an attacker the skill factor is 1; with one, the attacker's skill levels
            // decide it.
            var attackerDamageFactor = attacker == null ? 1f : GetSkillDamageFactor(weapon, attacker);

            float calculatedAbsoluteDamage = 0f;

            var damageInformation = _balancingService.DamageService.GetDamageInformation(weapon, ammoShotOrDamageId);
            var damageDefinition = _balancingService.DamageService.GetDamageDefinition(damageInformation);

            // Layers receive the weapon, the damage definition and the detail object, and run
            // before the totals are read from the detail below.
            foreach (var layer in _reductionLayer)
            {
              layer.GetRemainingDamage(weapon, damageDefinition, detailedWeaponDamage);
            }

            // Only instant damage gets the zone factor. Example: instant 100, zone factor 2,
            // over-time 10, attacker factor 1.375 and setting 0.5 give (100 × 2 + 10) × 1.375 ×
            // 0.5 = 144.375.
            calculatedAbsoluteDamage = detailedWeaponDamage.GetInstantDamage() * GetDamageZoneFactor(zone) + detailedWeaponDamage.GetOverTimeDamage();
            // Setting identifier 50 applies in PvP and 51 otherwise; unlike the zone lookups,
            // these two do not filter on IsActive.
            var extraSetting = isPvp ? _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 50).Value : _poolService.GetEntries<GamePlaySetting>().FirstOrDefault(x => x.Identifier == 51).Value;

            calculatedAbsoluteDamage *= attackerDamageFactor;
            calculatedAbsoluteDamage *= extraSetting;

            // Health is not floored, so it can fall below zero; the amount dealt is returned.
            Health -= calculatedAbsoluteDamage;
            return calculatedAbsoluteDamage;
        }

        private float GetDamageZoneFactor(DamageZone zone)
        {
            // Head reads setting 268, Butt reads 270 and every other zone reads 269, each taking
            // the first active entry with that identifier.
            var collection = _poolService.GetEntries<GamePlaySetting>();
            if (zone == DamageZone.Head) return collection.FirstOrDefault(x => x.Identifier == 268 && x.IsActive).Value;
            if (zone == DamageZone.Butt) return collection.FirstOrDefault(x => x.Identifier == 270 && x.IsActive).Value;
            return collection.FirstOrDefault(x => x.Identifier == 269 && x.IsActive).Value;
        }

        /// <summary>
        /// Result is at least 0.25 before the softcap, except for the early 0. Example: sub-skill
        /// 10, main skill 20, weapon level 2 gives (int)Round(14) / 5.2 = 2.69, which softcaps to
        /// about 1.375.
        /// </summary>
        private float GetSkillDamageFactor(Weapon weapon, IBalancingSimulationObject simulationObject)
        {
            int weaponLevel = weapon.WeaponLevel;
            float WeaponModifier = 1.0f;

            // A weapon with neither a level nor a damage modifier gets no skill-scaled damage.
            // Otherwise level 0 counts as 1, so the divisor below is never zero.
            if (weaponLevel == 0 && weapon.DamageModifier == 0)
            {
                return 0;
            }
            else if (weaponLevel == 0)
            {
                weaponLevel = 1;
            }

            // In TakeDamageFrom, simulationObject is the attacker, so the attacker's skills are
            // read; this object's own provider is used only when null is passed.
            int subSkillLevel = simulationObject != null ? simulationObject.CharacterSkillInformationProvider.GetSubSkillLevel(GetWeaponSubSkill(weapon)) : this.CharacterSkillInformationProvider.GetSubSkillLevel(GetWeaponSubSkill(weapon));
            int skillLevel = simulationObject != null ? simulationObject.CharacterSkillInformationProvider.GetMainSkillLevel(GetWeaponSkill(weapon)) : this.CharacterSkillInformationProvider.GetMainSkillLevel(GetWeaponSkill(weapon));

            // The sum is rounded to two decimals and then truncated by the int cast. So 10 + 3 ×
            // 0.2 = 10.6 becomes 10 before it is divided by weaponLevel × 2.6.
            var modifier = ((int)Math.Round(subSkillLevel + (skillLevel * 0.2f), 2)) / (weaponLevel * 2.6f);
            modifier = modifier < 0.25f ? 0.25f : modifier;
            modifier = CalculateSoftcap(modifier);
            // WeaponModifier is fixed at 1, so this factor is 1 - 0 / 5 = 1 and leaves the value
            // unchanged.
            modifier = modifier * (1.0f - ((1.0f - WeaponModifier) / 5));

            return modifier;
        }

        /// <summary>
        /// Values below 1 pass through unchanged. Above 1, the excess is spent in 0.2 slices, with
        /// slice n adding 0.2 / (n + 1), so each slice adds less. Example: 1.5 becomes 1 + 0.1 +
        /// 0.0667 + 0.1 / 4 ≈ 1.19.
        /// </summary>
        private float CalculateSoftcap(float modifier)
        {
            if (modifier < 1f) return modifier;

            float excess = modifier - 1f;
            modifier = 1f;

            int step = 1;

            while (excess > 0)
            {
                step++;

                if (excess > 0.2)
                {
                    modifier += 0.2f / step;
                    excess -= 0.2f;
                }
                else
                {
                    modifier += excess / step;
                    excess = 0;
                }
            }

            return modifier;
        }

        /// <summary>
        /// Maps WeaponType codes to the main skill whose level scales damage; codes not listed,
        /// including 12 and 13, yield 0.
        /// </summary>
        private int GetWeaponSkill(Weapon weapon)
        {
            switch (weapon.WeaponType)
            {
                case 0: //STRIKEPUNCH
                    return (int)CharacterSkill.Strength;
                case 1: //STRIKEKICK
                    return (int)CharacterSkill.Strength;
                case 2: //PISTOLE
                    return (int)CharacterSkill.Dexterity;
                case 3: //GATLING
                    return (int)CharacterSkill.Dexterity;
                case 4: //RIFLE
                    return (int)CharacterSkill.Dexterity;
                case 5: //HEAVYWEAPON
                    return (int)CharacterSkill.Dexterity;
                case 6: //LIGHT KNIFE
                    return (int)CharacterSkill.Strength;
                case 7: //HEAVY SWORD
                    return (int)CharacterSkill.Strength;
                case 8: //RUSHGUN
                    return (int)CharacterSkill.Perception;
                case 9: //PREDATOR
                    return (int)CharacterSkill.Perception;
                case 10: //TDR
                    return (int)CharacterSkill.Perception;
                case 11: //LIGHT GATLING
                    return (int)CharacterSkill.Dexterity;
                case 14: //PSI-DAMAGE TRANSFER
                    return (int)CharacterSkill.PsiPower;
                case 15: //PSI-LIFE TRANSFORM
                    return (int)CharacterSkill.PsiPower;
                default: return 0;
            }
        }

        /// <summary>
        /// Maps the same codes to sub-skills, with several weapon types sharing one sub-skill;
        /// unlisted codes yield 0.
        /// </summary>
        private int GetWeaponSubSkill(Weapon weapon)
        {

            switch (weapon.WeaponType)
            {
                case 0: //STRIKEPUNCH
                    return (int)CharacterSubSkill.Punching;
                case 1: //STRIKEKICK
                    return (int)CharacterSubSkill.Punching;
                case 2: //PISTOLE
                    return (int)CharacterSubSkill.Pistole;
                case 3: //GATLING
                    return (int)CharacterSubSkill.Pistole;
                case 4: //RIFLE
                    return (int)CharacterSubSkill.Rifle;
                case 5: //HEAVYWEAPON
                    return (int)CharacterSubSkill.Rifle;
                case 6: //LIGHT KNIFE
                    return (int)CharacterSubSkill.LightBlade;
                case 7: //HEAVY SWORD
                    return (int)CharacterSubSkill.LightBlade;
                case 8: //RUSHGUN
                    return (int)CharacterSubSkill.RushGun;
                case 9: //PREDATOR
                    return (int)CharacterSubSkill.Predator;
                case 10: //TDR
                    return (int)CharacterSubSkill.Predator;
                case 11: //LIGHT GATLING
                    return (int)CharacterSubSkill.LightGatling;
                case 14: //PSI-DAMAGE TRANSFER
                    return (int)CharacterSubSkill.PsiDamageTransfer;
                case 15: //PSI-LIFE TRANSFORM
                    return (int)CharacterSubSkill.PsiDamageTransfer;
                default: return 0;
            }
        }
    }
}
