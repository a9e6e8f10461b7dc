/*
 * Tests the definition tables. The sample tables are persisted and read back. Tab-separated text
 * is read by column name and written in a fixed column order. The pool service fetched from IoC
 * gives the entries of a file system, caches them, and gives nothing for an empty folder.
 */
using System.IO;
using System.Linq;
using Ixsarix.Pegasus.Data.DefinitionDatabase;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Converter;
using Ixsarix.Pegasus.Data.DefinitionDatabase.DefinitionDtos;
using Ixsarix.Pegasus.Data.DefinitionDatabase.Maps;
using Ixsarix.Pegasus.Game.GamePlay;
using Ixsarix.Pegasus.IO.VirtualFileSystem;
using uneX.Hurricane;
using Xunit;

namespace Ixsarix.Pegasus.Game.Tests
{
    public class DefinitionDatabaseTests
    {
        [Fact]
        public void PersistedTablesReadBackTheSame()
        {
            var folder = TestData.NewFolder();
            var target = new FolderVirtualFileSystem(folder);
            // Persisting the sample writes seven .DAT files into the new folder.
            new BalancingService(TestData.FileSystem).Persist(target);

            Assert.Equal(new[] { "AMMO.DAT", "DAMAGE.DAT", "ITEM.DAT", "ITEMMOD.DAT", "SHOT.DAT", "WEAPON.DAT", "WEAPONFAMILY.DAT" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x));
            var weapons = new DefinitionDatabase<WeaponMap, Weapon>();
            var items = new DefinitionDatabase<ItemMap, Item>();
            // Both sides are converted back to text with Write, so the comparison is on text and
            // not on object equality.
            Assert.Equal(DefinitionTableConverter.Write(weapons.Get(TestData.FileSystem)), DefinitionTableConverter.Write(weapons.Get(target)));
            Assert.Equal(DefinitionTableConverter.Write(items.Get(TestData.FileSystem)), DefinitionTableConverter.Write(items.Get(target)));
            // ActionMod has no file among the persisted tables, so reading it gives an empty
            // table.
            Assert.Empty(new DefinitionDatabase<ActionModMap, ActionMod>().Get(target));
        }

        [Fact]
        public void ColumnsAreMatchedByName()
        {
            // The header orders the columns as HitFx, Unknown, Identifier, Mass, and the rows end
            // with CRLF and then LF. The Unknown column is expected to be skipped.
            var shots = DefinitionTableConverter.Read<Shot>("HitFx\tUnknown\tIdentifier\tMass\r\nboom\tx\t4\t12\r\n\t\t5\n");

            Assert.Equal(new[] { 4, 5 }, shots.Select(x => x.Identifier));
            // Empty cells give an empty string for text and 0 for numbers. Without an IsActive
            // column, IsActive stays false.
            Assert.Equal(new[] { "boom", "" }, shots.Select(x => x.HitFx));
            Assert.Equal(new[] { 12, 0 }, shots.Select(x => x.Mass));
            Assert.False(shots[0].IsActive);
            Assert.Empty(DefinitionTableConverter.Read<Shot>(string.Empty));
            // Write uses its own column order, starting Identifier, IsActive, DamageId, and not
            // the order it was read in.
            Assert.StartsWith("Identifier\tIsActive\tDamageId", DefinitionTableConverter.Write(shots));
        }

        [Fact]
        public void PoolGivesTheRegisteredFileSystemsEntries()
        {
            // TestData.FileSystem is read before the pool is fetched from IoC. Calls without a
            // file system are expected to give its entries.
            Assert.NotNull(TestData.FileSystem);
            var pool = IoC.Get<IDefinitionPoolService>();
            var empty = new FolderVirtualFileSystem(TestData.NewFolder());

            Assert.Equal(0.5f, pool.GetEntries<GamePlaySetting>().Single(x => x.Identifier == 50).Value);
            Assert.Equal(46, pool.GetEntries<GamePlaySetting>().Count());
            Assert.Equal(3, pool.GetEntries<ActionMod>(TestData.FileSystem).Single(x => x.Identifier == 1).Nom);
            // Repeated calls return the same collection object, so the entries are cached.
            Assert.Same(pool.GetEntries<ActionMod>(), pool.GetEntries<ActionMod>());
            Assert.Empty(pool.GetEntries<ActionMod>(empty));
        }
    }
}
