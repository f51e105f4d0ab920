/*
 * Checks the stored object classes on template copies: name checks, references between objects,
 * lazy writing and tariff lookup. The main test links one appliance to a module, room, group,
 * schedule and tariff with lazy writing switched on. It then checks that a pending change is only
 * written when the database is closed, and that all of the links read back after a reopen.
 * DisableLazyWrite is a static flag, so the finally block restores it for the other tests in the
 * collection.
 */
using System;
using System.Linq;
using Valnelix.Dal;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Dal
{
    [Collection("Valnelix.Dal")]
    public class ObjectsTests
    {
        [Fact]
        public void AStoredObjectMayTakeAnUnusedName()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var room = PWRoom.Get(0);
                room.Name = "Hall";
                room.Store();
                // The room's own name is Hall. The test expects a different, unused name to be
                // reported as free.
                Assert.False(room.NameExists("Porch"));
            }
            finally { DalDatabase.Close(file); }
        }

        [Fact]
        public void CreatesChangesDeletesAndReadsBackAfterReopen()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                PWClassObject.DisableLazyWrite = false; // as PWCore.FastInit leaves it

                var mod = PWModule.Get(0);
                mod.Type = 2;
                mod.MACAddress = "000D6F0000AABBCC";
                mod.Store();
                var appl = PWAppliance.Get(0);
                appl.Type = "lamp";
                appl.Name = "Lamp";
                appl.Store();
                mod.AddAppliance(appl);
                var room = PWRoom.Get(0);
                room.Name = "Kitchen";
                room.Store();
                room.AddAppliance(appl);
                var group = PWGroup.Get(0);
                group.Type = "report";
                group.Name = "Lights";
                group.Store();
                group.AddAppliance(appl);
                var sched = PWSchedule.Get(0);
                sched.Name = "Night";
                sched.Store();
                PWScheduleItem.Set(appl, sched.Id, 1);
                var tar = PWTariff.Get(0);
                tar.Name = "Tariff 1";
                tar.Type = 1;
                tar.StartDate = new DateTime(2024, 1, 1);
                tar.EndDate = new DateTime(2025, 1, 1);
                tar.Tariff = 0.25;
                tar.Status = 1;
                tar.Store();
                var attic = PWRoom.Get(0);
                attic.Name = "Attic";
                attic.Store();
                // Attic is stored and then deleted, so the later room list must leave it out.
                attic.Delete();

                // A change of a stored object waits in the lazy-write cache until the data
                // source is flushed (closing does that).
                appl.Name = "Desk lamp";
                appl.Store();
                // The row on disk still holds the old name, because the change waits in the
                // lazy-write cache.
                Assert.Equal("Lamp", PWDBObject.FetchRow("SELECT [Name] FROM [Appliance] WHERE [ID]=" + appl.Id)["Name"]);
                DalDatabase.Close();

                DalDatabase.Open(file);
                var back = PWAppliance.Get(appl.Id);
                Assert.Equal("Desk lamp", back.Name);
                Assert.Equal(mod.Id, back.Module.Id);
                Assert.Equal("Kitchen", back.Room.Name);
                Assert.Equal(new[] { group.Id }, back.Groups.Select(g => g.Id));
                Assert.Equal(sched.Id, back.ScheduleItem.ScheduleId);
                // The lookup date falls inside the tariff's start and end dates.
                Assert.Equal(0.25, PWTariff.GetByDate(new DateTime(2024, 6, 1)).Tariff);
                // Only Kitchen remains, since Attic was deleted before the close.
                Assert.Equal(new[] { "Kitchen" }, PWRoom.List.Select(r => r.Name));
            }
            finally { PWClassObject.DisableLazyWrite = true; DalDatabase.Close(file); }
        }

        [Fact]
        public void TariffsWithinAPeriodBelongToIt()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var tar = PWTariff.Get(0);
                tar.Name = "March";
                tar.Type = 1;
                tar.StartDate = new DateTime(2024, 3, 3);
                tar.EndDate = new DateTime(2024, 3, 5);
                tar.Status = 1;
                tar.Store();
                // A tariff whose dates lie wholly inside the queried period is returned for it.
                Assert.Equal(new[] { tar.Id }, PWTariff.GetByPeriod(new DateTime(2024, 3, 1), new DateTime(2024, 3, 10), PWEnum.LogDataType.ElectricityUsage).Select(t => t.Id));
            }
            finally { DalDatabase.Close(file); }
        }
    }
}
