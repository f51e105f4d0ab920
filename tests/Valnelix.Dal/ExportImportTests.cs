/*
 * Exports one populated database both as a full backup and as a plain export, then checks each
 * import path and compaction on separate template copies. The full import into a fresh copy is
 * read back after a reopen and keeps the original appliance ID. The merging import goes into a
 * copy that already holds an appliance, so the imported one must take another ID and still keep
 * its room and hourly usage. Each Open is paired with a Close before the next file is opened.
 */
using System;
using System.IO;
using System.Linq;
using Valnelix.Dal;
using Xunit;

namespace Valnelix.Tests.Dal
{
    [Collection("Valnelix.Dal")]
    public class ExportImportTests
    {
        [Fact]
        public void RoundTripsExportsAndCompacts()
        {
            // Three separate template copies keep the backup source, the full-import target and
            // the merge target independent of each other.
            string source = DalDatabase.Copy(), restored = DalDatabase.Copy(), merged = DalDatabase.Copy();
            string backup = source + ".bak", export = source + ".exp";
            var day = new DateTime(2024, 3, 4);
            try
            {
                DalDatabase.Open(source);
                var room = PWRoom.Get(0);
                room.Name = "Living";
                room.Store();
                var appl = PWAppliance.Get(0);
                appl.Name = "Heater";
                appl.Store();
                room.AddAppliance(appl);
                PWApplianceLog.SetData(appl, day, Enumerable.Repeat(0.75, 24).ToList());
                // Both exports are written while the room link and the usage log exist, so each
                // export holds them.
                Assert.True(PWValnelix.FullExport(backup, null));
                Assert.True(PWValnelix.Export(export, null));
                DalDatabase.Close();

                DalDatabase.Open(restored);
                Assert.Equal(0, PWValnelix.FullImport(backup, null));
                DalDatabase.Close();
                // Reopening reads the imported data back from the file rather than from anything
                // held by the earlier session.
                DalDatabase.Open(restored);
                Assert.Equal(appl.Id, PWAppliance.GetByName("Heater").Id);
                Assert.Equal("Living", PWAppliance.GetByName("Heater").Room.Name);
                Assert.Equal("2014-07-01", PWSetting.GetByName("DatabaseVersion").String);
                DalDatabase.Close();

                DalDatabase.Open(merged);
                // Kettle is stored before the import and so holds an ID, which the imported Heater
                // must not overwrite.
                var other = PWAppliance.Get(0);
                other.Name = "Kettle";
                other.Store();
                Assert.Equal(0, PWValnelix.Import(export, new PWValnelix.ImportSettings(), null, (msg, args) => { }));
                var heater = PWAppliance.GetByName("Heater");
                Assert.NotEqual(other.Id, heater.Id);
                Assert.Equal("Living", heater.Room.Name);
                // Every hour was stored as 0.75, so the Usage_12 column of the merged day reads
                // 0.75.
                Assert.Equal(0.75, (double)PWApplianceLog.Get(day, heater.Id, 1)["Usage_12"], 6);

                // VACUUM gives the pages of deleted rows back and closes the data source.
                PWDBObject.ExecuteQuery("DELETE FROM [TextWord]");
                // SQLite's freelist_count counts unused pages, and the delete above leaves some.
                Assert.True((int)PWDBObject.FetchRow("PRAGMA freelist_count")["freelist_count"] > 0);
                Tools.CompactDB(merged, null);
                Assert.False(PWDBObject.isOpen);
                DalDatabase.Open(merged);
                // After compaction the free list is empty.
                Assert.Equal(0, (int)PWDBObject.FetchRow("PRAGMA freelist_count")["freelist_count"]);
            }
            finally { DalDatabase.Close(source, restored, merged, backup, export); }
        }
    }
}
