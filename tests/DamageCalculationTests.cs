/*
 * Tests DamageCalculationService, built either from the sample file system or from in-memory
 * lists. It covers damage per shot and per click, over-time damage, clip and time-span counts,
 * time to reach a damage total, and which table a weapon slot reads. The list-based cases use a
 * damage entry with 40 instant KIN damage and an over-time part, so the expected figures can be
 * checked against the inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.Enums;
using Ixsarix.Pegasus.Game.DamageSystem;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class DamageCalculationTests
    {
        /// <summary>
        /// The damage entry has 40 instant KIN, over-time value 5 for duration 6, and a chosen
        /// over-time type. Identifier 10 matches ammo 1 and identifier 20 matches shot 1 in
        /// FromLists.
        /// </summary>
        private static Damage FireDamage(int identifier, int overTimeType)
        {
            return new Damage { Identifier = identifier, IsActive = true, InstantDamageValue1 = 40, InstantDamageTarget1 = (int)DamageTarget.KIN, DamageOverTimeValue1 = 5, DamageOverTimeDuration1 = 6, DamageOverTimeType1 = overTimeType };
        }

        /// <summary>
        /// Slot 1 resolves to damage 10 through ammo 1 or to damage 20 through shot 1. The damages
        /// are passed as a params array, so a call can supply none.
        /// </summary>
        private static DamageCalculationService FromLists(List<Weapon> weapons, params Damage[] damages)
        {
            var ammo = new List<Ammo> { new Ammo { Identifier = 1, IsActive = true, DamageId = 10 } };
            var shots = new List<Shot> { new Shot { Identifier = 1, IsActive = true, DamageId = 20 } };
            return new DamageCalculationService(weapons, ammo, damages.ToList(), shots, new List<WeaponFamily>());
        }

        [Fact]
        public void DamageFiguresOfTheSampleRifle()
        {
            var service = new DamageCalculationService(TestData.FileSystem);

            // For the sample weapon 3, slot 1 gives 40 instant and 10 over time, so the total per
            // shot is 50. A single-shot click gives the same 50.
            Assert.Equal(40f, service.GetInstantDamageValue(3, 1));
            Assert.Equal(10f, service.GetDamageOverTimeValue(3, 1));
            Assert.Equal(10f, service.GetDamageOverTimeValue(3, 1, 8));
            Assert.Equal(5f, service.GetDamageOverTimeValue(3, 1, 4));
            Assert.Equal(50f, service.GetTotalDamagePerShot(3, 1));
            Assert.Equal(50f, service.GetTotalDamagePerClick(3, 1));

            // A type-4 weapon firing two shots per click gives 2 × 40 = 80 instant damage, and its
            // first over-time entry targets FIRE.
            var detail = service.GetTotalDamageDetailPerClick(new Weapon { Identifier = 3, WeaponType = 4, ShotCount = 2, DamageModifier = 1 }, 1);
            Assert.Equal(80f, detail.GetInstantDamage());
            Assert.Equal(DamageTarget.FIRE, detail.OverTimeDamages[0].Target);

            var rifle = new Weapon { Identifier = 3, IsActive = true, WeaponType = 4, AmmoUse = 1, ClipSize = 30, ShotCount = 1, ShotTime = 0.2f, ShotGap = 0.1f, DamageModifier = 1 };
            // Clip 30 at AmmoUse 1 and ShotCount 1 gives 30 bursts and 30 shots per clip.
            Assert.Equal(30f, service.GetBurstsPerClip(rifle));
            Assert.Equal(30f, service.GetShotsPerClip(rifle));
            Assert.Equal(1f, service.GetClipsUsedWithinTimeSpan(rifle, TimeSpan.FromSeconds(10)));
            Assert.Equal(25f, service.GetShotsFiredWithinTimeSpan(rifle, TimeSpan.FromSeconds(10)));
            // 25 shots in 10 seconds at 50 per shot gives 1250.
            Assert.Equal(1250f, service.GetTotalDamagePerTimeSpan(rifle, 1, TimeSpan.FromSeconds(10)));
            // 1200 over 10 seconds spread across those 25 shots needs 1200 / 25 = 48 per shot.
            Assert.Equal(48.0, service.GetDamage(1200, TimeSpan.FromSeconds(10), rifle), 3);
            Assert.Equal(7.667, service.GetTimeToReachDamage(3, 1, 1000).TotalSeconds, 2);
        }

        [Fact]
        public void ListsGiveTheSameFiguresAsTheFileSystem()
        {
            // DamageModifier 0.5 halves the 40 instant damage to 20, and the over-time value is
            // expected at 5.
            var weapons = new List<Weapon> { new Weapon { Identifier = 3, IsActive = true, WeaponType = 4, ShotCount = 1, DamageModifier = 0.5f } };
            var service = FromLists(weapons, FireDamage(10, 0));

            Assert.Equal(20f, service.GetInstantDamageValue(3, 1));
            Assert.Equal(5f, service.GetDamageOverTimeValue(3, 1));
        }

        [Fact]
        public void NonDamagingOverTimeEffectsAddNothing()
        {
            var weapon = new Weapon { Identifier = 1, IsActive = true, WeaponType = 4, DamageModifier = 1 };
            // With over-time type 3500, the over-time part is expected to add nothing, so only the
            // 40 instant damage counts.
            var service = FromLists(new List<Weapon> { weapon }, FireDamage(10, 3500));

            Assert.Equal(40f, service.GetTotalDamagePerShot(weapon, 1));
            Assert.Equal(40f, service.GetTotalDamageDetailPerClick(weapon, 1).GetTotalDamage());
        }

        [Fact]
        public void ShotCountZeroCountsAsOneShotPerClickButNoneInTheClip()
        {
            // ShotCount is left at 0.
            var weapon = new Weapon { Identifier = 1, IsActive = true, WeaponType = 4, DamageModifier = 1, AmmoUse = 1, ClipSize = 10, ShotTime = 1 };
            var service = FromLists(new List<Weapon> { weapon }, FireDamage(10, 0));

            // The click still counts as one shot (50), yet the clip is expected to hold no shots.
            Assert.Equal(50f, service.GetTotalDamagePerClick(weapon, 1));
            Assert.Equal(0f, service.GetShotsPerClip(weapon));
            // Over a zero time span, the whole 1200 is the expected result.
            Assert.Equal(1200.0, service.GetDamage(1200, TimeSpan.Zero, weapon));
        }

        [Fact]
        public void NoMagazineGivesInfiniteBurstsAndNoClips()
        {
            // ClipSize 0 means no magazine.
            var weapon = new Weapon { WeaponType = 4, ShotCount = 1, ShotTime = 1, ClipSize = 0, AmmoUse = 1 };
            var service = FromLists(new List<Weapon>());

            // Bursts and shots per clip are positive infinity, no clip is ever used up, and at
            // ShotTime 1 the weapon fires 100 shots in 100 seconds.
            Assert.True(float.IsPositiveInfinity(service.GetBurstsPerClip(weapon)));
            Assert.True(float.IsPositiveInfinity(service.GetShotsPerClip(weapon)));
            Assert.Equal(0f, service.GetClipsUsedWithinTimeSpan(weapon, TimeSpan.FromSeconds(100)));
            Assert.Equal(100f, service.GetShotsFiredWithinTimeSpan(weapon, TimeSpan.FromSeconds(100)));
        }

        [Fact]
        public void ClipsCountReloadsWithinLongSpans()
        {
            // Clip 2 at AmmoUse 1 holds two shots of one second each.
            var weapon = new Weapon { WeaponType = 4, ShotCount = 1, ShotTime = 1, AmmoUse = 1, ClipSize = 2 };
            var service = FromLists(new List<Weapon>());

            // The expected clips used climb from 0 at 2 s to 1 at 4 s, 2 at 7 s and 5 at 20 s. The
            // third argument lets the float differ in the third decimal.
            Assert.Equal(0f, service.GetClipsUsedWithinTimeSpan(weapon, TimeSpan.FromSeconds(2)));
            Assert.Equal(1f, service.GetClipsUsedWithinTimeSpan(weapon, TimeSpan.FromSeconds(4)));
            Assert.Equal(2f, service.GetClipsUsedWithinTimeSpan(weapon, TimeSpan.FromSeconds(7)), 3);
            Assert.Equal(5f, service.GetClipsUsedWithinTimeSpan(weapon, TimeSpan.FromSeconds(20)), 3);
            // Clip 4 at AmmoUse 2 is expected to give the same 5 clips in 20 s as clip 2 at
            // AmmoUse 1.
            Assert.Equal(5f, service.GetClipsUsedWithinTimeSpan(new Weapon { ShotTime = 1, AmmoUse = 2, ClipSize = 4 }, TimeSpan.FromSeconds(20)), 3);
        }

        [Fact]
        public void NoDamageTakesForever()
        {
            // DamageModifier 0 makes every shot deal nothing.
            var weapon = new Weapon { Identifier = 1, IsActive = true, WeaponType = 4, ShotCount = 1, ShotTime = 1, DamageModifier = 0 };
            var service = FromLists(new List<Weapon> { weapon }, FireDamage(10, 0));

            // The expected result is TimeSpan.MaxValue, and no exception is thrown.
            Assert.Equal(TimeSpan.MaxValue, service.GetTimeToReachDamage(weapon, 1, 100));
        }

        [Fact]
        public void SlotsReadShotsOrAmmoByWeaponType()
        {
            // Damages 10 and 20 are both present, so the identifier a slot resolves to shows which
            // table it went through.
            var service = FromLists(new List<Weapon>(), FireDamage(10, 0), FireDamage(20, 0));
            var shotWeapon = new Weapon { WeaponType = (int)WeaponType.Beam };
            var ammoWeapon = new Weapon { WeaponType = 4 };

            // A beam weapon reads slot 1 from shot 1, which gives damage 20. A type-4 weapon reads
            // ammo 1, which gives damage 10.
            Assert.IsType<Shot>(service.GetDamageInformation(shotWeapon, 1));
            Assert.Equal(20, service.GetDamageDefinition(service.GetDamageInformation(shotWeapon, 1)).Identifier);
            // A negative slot is expected to return the damage entry whose identifier is the
            // slot's magnitude, whatever the weapon type.
            Assert.Equal(10, service.GetDamageInformation(shotWeapon, -10).Identifier);
            Assert.IsType<Ammo>(service.GetDamageInformation(ammoWeapon, 1));
            Assert.Equal(10, service.GetDamageDefinition(service.GetDamageInformation(ammoWeapon, 1)).Identifier);
            Assert.Equal(20, service.GetDamageInformation(ammoWeapon, -20).Identifier);
            // Slot 5 resolves to nothing, so the damage lookup throws.
            Assert.Throws<InvalidOperationException>(() => service.GetInstantDamageValue(ammoWeapon, 5));
        }
    }
}
