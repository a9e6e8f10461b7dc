/*
 * Builds balancing characters from the container, gives them skill blobs, and checks skill-based
 * action factors and the damage a weapon deals through a stack of reduction layers. The expected
 * values are written out as arithmetic, so each case can be traced factor by factor. The container
 * shares one balancing service between calls, and one test switches a gameplay setting off and on
 * again.
 */
using System.IO;
using System.Linq;
using Ixsarix.Pegasus.Data.DataBlob;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.Contracts;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.Game.GamePlay.Simulation;
using uneX.Hurricane;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class SimulationTests
    {
        /// <summary>
        /// An empty skill list, passed where a character has no main or no sub skills.
        /// </summary>
        private static readonly int[][] None = new int[0][];

        /// <summary>
        /// Each character gets its pool and then four reduction layers, in the same order for every
        /// test.
        /// </summary>
        private static SimulationObject Character(CharacterClass characterClass, int[][] skills, int[][] subSkills)
        {
            // Reading TestData.FileSystem runs TestData's static initialiser, which registers the
            // sample file system in the container before IoC.Get resolves services.
            Assert.NotNull(TestData.FileSystem);
            var character = (SimulationObject)IoC.Get<IBalancingSimulationObject>();
            character.Setup(characterClass, TestData.Skills(skills, subSkills));
            character.CalculatePool<CharacterPoolCalculator>();
            character.AddReduction<CharacterSkillReductionLayer>();
            character.AddReduction<CharacterArmorReductionLayer>();
            character.AddReduction<CharacterShieldReductionLayer>();
            character.AddReduction<CharacterEffectDamageReductionLayer>();
            return character;
        }

        private static Weapon Rifle()
        {
            return IoC.Get<IBalancingService>().WeaponService.GetWeaponDescription(3).Weapon;
        }

        [Fact]
        public void ActionModFactorFromSkills()
        {
            Assert.NotNull(TestData.FileSystem);
            var service = IoC.Get<IActionModService>();

            // Main skill 1 at 107 with sub skill 3 at 50 gives 0.5 + 0.5 + 0.25 * 0.7 * 50 / 75,
            // about 1.1167.
            Assert.Equal(0.5f + 0.5f * 1f + 0.25f * 0.7f * 50f / 75f, service.GetFactor(1, TestData.Skills(new[] { new[] { 1, 107 } }, new[] { new[] { 3, 50 } })), 4);
            // A negative main-skill level yields 0.5, and level 500 on both skills yields exactly
            // 2.
            Assert.Equal(0.5f, service.GetFactor(1, TestData.Skills(new[] { new[] { 1, -20 } }, None)), 4);
            Assert.Equal(2f, service.GetFactor(1, TestData.Skills(new[] { new[] { 1, 500 } }, new[] { new[] { 3, 500 } })));
            // Action 10 with no skills gives 0.001. The call after it passes a third argument of
            // 50 and gets 0.5 * 0.7.
            Assert.Equal(0.001f, service.GetFactor(10, TestData.Skills(None, None)));
            Assert.Equal(0.5f * 0.7f, service.GetFactor(10, TestData.Skills(new[] { new[] { 4, 50 } }, None), 50f), 4);
        }

        [Fact]
        public void CharacterSimulationTakesDamage()
        {
            var character = Character(CharacterClass.SOLDIER, new[] { new[] { 1, 75 } }, None);
            // Simulation objects resolve to a new instance on each call, while the balancing
            // service is shared.
            Assert.NotSame(character, IoC.Get<IBalancingSimulationObject>());
            Assert.Same(IoC.Get<IBalancingService>(), IoC.Get<IBalancingService>());
            // A soldier with main skill 1 at 75 starts with 1020 health, 180 stamina and 160 psi.
            Assert.Equal(new[] { 1020f, 180f, 160f }, new[] { character.Health, character.Stamina, character.PsiPool });

            var rifle = Rifle();
            // The rifle's damage is 40 kinetic and 10 fire, each reduced by its own product of
            // factors. The two-argument call then halves the sum, about 23.6.
            var kinetic = 40f * (1f - 0.52f * 0.41f * 1.02f);
            var fire = 10f * (1f - 0.52f * 0.1f * 1.06f);
            Assert.Equal((kinetic + fire) * 0.5f, character.TakeDamageFrom(rifle, 1), 3);
            Assert.Equal(1020f - (kinetic + fire) * 0.5f, character.Health, 3);

            // The setting lives in the shared definition pool, so the finally block restores it.
            // Otherwise the change would carry over into the tests that run after this one.
            var setting = IoC.Get<IDefinitionPoolService>().GetEntries<GamePlaySetting>().Single(x => x.Identifier == 311);
            setting.IsActive = false;
            try
            {
                // Turning off setting 311 leaves this hit's damage unchanged.
                Assert.Equal((kinetic + fire) * 0.5f, character.TakeDamageFrom(rifle, 1), 3);
            }
            finally
            {
                setting.IsActive = true;
            }
        }

        [Fact]
        public void ZonePvpClassAndAttackerScaleTheDamage()
        {
            var rifle = Rifle();
            var soldier = Character(CharacterClass.SOLDIER, new[] { new[] { 1, 75 } }, None);
            var mercenary = Character(CharacterClass.MERCENARY, new[] { new[] { 1, 75 } }, None);
            var weakAttacker = Character(CharacterClass.SOLDIER, None, None);
            var strongAttacker = Character(CharacterClass.SOLDIER, None, new[] { new[] { 3, 468 } });
            // The rifle used with -11 deals 60 piercing damage, reduced by the soldier's factors.
            var piercing = 60f * (1f - 0.52f * 0.34f * 1.04f);

            // Against the body with the last flag false the damage is unscaled. A head hit doubles
            // it, the butt takes 0.8 of it, and the two-argument call yields half.
            Assert.Equal(piercing, soldier.TakeDamageFrom(rifle, -11, DamageZone.Body, false), 3);
            Assert.Equal(piercing * 2f, soldier.TakeDamageFrom(rifle, -11, DamageZone.Head, false), 3);
            Assert.Equal(piercing * 0.8f, soldier.TakeDamageFrom(rifle, -11, DamageZone.Butt, false), 3);
            Assert.Equal(piercing * 0.5f, soldier.TakeDamageFrom(rifle, -11), 3);
            // A mercenary's reduction uses 1.14 where the soldier's uses 1.04, so the same hit
            // does less damage.
            Assert.Equal(60f * (1f - 0.52f * 0.34f * 1.14f), mercenary.TakeDamageFrom(rifle, -11, DamageZone.Body, false), 3);
            // An attacker with no skills quarters the damage. An attacker with sub skill 3 at 468
            // raises it by 1 + 0.1 + 0.2/3 + 0.1/4.
            Assert.Equal(piercing * 0.25f, soldier.TakeDamageFrom(rifle, -11, DamageZone.Body, false, weakAttacker), 3);
            Assert.Equal(piercing * (1f + 0.1f + 0.2f / 3f + 0.1f / 4f), soldier.TakeDamageFrom(rifle, -11, DamageZone.Body, false, strongAttacker), 3);
        }

        [Fact]
        public void PsiWeaponsAlsoTakeTheSpecialistReduction()
        {
            var specialist = Character(CharacterClass.SPECIALIST, new[] { new[] { 4, 107 } }, None);
            var psiWeapon = new Weapon { WeaponType = 14, WeaponLevel = 1, DamageModifier = 1 };
            var explosive = 100f * (1f - 0.52f * 0.1f * 1.35f);

            // Weapon type 14 multiplies the explosive damage by a further 0.85, while type 13
            // under the same call gets only the 0.5 factor.
            Assert.Equal(explosive * 0.85f * 0.5f, specialist.TakeDamageFrom(psiWeapon, -20), 2);
            Assert.Equal(explosive * 0.5f, specialist.TakeDamageFrom(new Weapon { WeaponType = 13, DamageModifier = 1 }, -20), 2);
        }

        [Fact]
        public void SkillBlobsAreReadOrRefused()
        {
            var skills = TestData.Skills(new[] { new[] { 2, 30 } }, new[] { new[] { 3, 40 }, new[] { 7, 5 } });
            var blob = TestData.Blob(new[] { new[] { 2, 30 } }, None);
            var reader = IoC.Get<ICharacterBlobReader>();

            // Skills absent from the blob read as level 0.
            Assert.Equal(new[] { 30, 0, 40, 5, 0 }, new[] { skills.GetMainSkillLevel(2), skills.GetMainSkillLevel(1), skills.GetSubSkillLevel(3), skills.GetSubSkillLevel(7), skills.GetSubSkillLevel(2) });
            // Dropping one byte leaves an int incomplete, and the provider throws.
            Assert.Throws<InvalidDataException>(() => new CharacterSkillBlobInformationProvider(blob.Take(blob.Length - 1).ToArray()));
            // Four zero bytes hold a main-skill count of 0 but no sub-skill count, which also
            // throws.
            Assert.Throws<InvalidDataException>(() => new CharacterSkillBlobInformationProvider(new byte[] { 0, 0, 0, 0 }));
            // The reader returns null for a negative count, and also for a blob that ends after
            // one skill index. It does not throw in either case.
            Assert.Null(reader.Read(System.BitConverter.GetBytes(-1), false));
            Assert.Null(reader.Read(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0 }, false));
        }
    }
}
