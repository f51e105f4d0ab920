/*
 * Exercises the Dal's log tables against a fresh copy of the template database for each test. Each
 * test copies the file and opens it through DalDatabase.Open. It creates modules and appliances
 * with Get(0) followed by Store, writes logs through the log classes or raw SQL, and checks what
 * the Dal reads back or leaves in the tables. Every test closes the data source and deletes its
 * copy in finally, so the next test in the serialized collection starts from the template again.
 * Three tests call FormatData on hand-built rows instead, and one of these opens no database at
 * all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Valnelix.Dal;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Dal
{
    /// <summary>
    /// Without this attribute the class could run in parallel with other Dal test classes and
    /// reopen the one static data source under them.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class LogsTests
    {
        /// <summary>
        /// Wednesday gets 24 × 0.5 kWh and Thursday's 10:00 hour gets four quarters of 0.25 kWh, so
        /// the appliance holds 12 + 1 = 13 kWh. With peak hours 7..22 the Wednesday splits into 16
        /// peak hours (8 kWh) and 8 off-peak hours (4 kWh), and Thursday's hour 10 adds 1 kWh to
        /// peak.
        /// </summary>
        [Fact]
        public void StoresHourAndMinuteLogsAndComputesPeriodTotals()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var wednesday = new DateTime(2024, 1, 10);
                // The module is stored before AddAppliance, and the minute log below is keyed by
                // its mod.Id.
                var mod = PWModule.Get(0);
                mod.Type = 2;
                mod.MACAddress = "000D6F0000112233";
                mod.Store();
                var appl = PWAppliance.Get(0);
                appl.Name = "Fridge";
                // CalcApplianceTotal counts from TotalResetDate on, as the idle case below shows,
                // so setting it to the Wednesday keeps both days in the 13 kWh total.
                appl.FirstSeenDate = appl.TotalResetDate = wednesday;
                appl.Store();
                mod.AddAppliance(appl);

                // 0.5 kWh every hour of a Wednesday, stored before any tariff splits peak hours.
                PWApplianceLog.SetData(appl, wednesday, Enumerable.Repeat(0.5, 24).ToList());
                // Thursday 10:00-11:00 in quarters, handed on to the hourly log.
                var quarters = PWMinuteLog.Get(mod.Id, wednesday.AddDays(1).AddHours(10), 15);
                // Minutes 0, 15, 30 and 45 each get 0.25 kWh, 1.0 kWh for the hour.
                for (int m = 0; m < 60; m += 15) quarters.Set(m, 0.25);
                quarters.Store();
                // The test expects a return of 1 for the one minute log stored above. Without this
                // step the Thursday hour would be missing from the hourly totals read later.
                Assert.Equal(1, PWMinuteLog.RecalculateHours(DateTime.Now.AddHours(-1), false));
                var minutes = PWMinuteLog.GetData(new[] { appl }, wednesday.AddDays(1), wednesday.AddDays(1), 0, 15);
                // mu45 holds the quarter from 10:45, the last one set above; Single shows that one
                // appliance on one day yields one row.
                Assert.Equal(0.25, (double)minutes.Single()["mu45"], 6);

                // A tariff with peak hours 7..22 on weekdays, applied to the stored days in SQL.
                var tar = PWTariff.Get(0);
                // The tariff applies to electricity usage, and its 2024 date range covers both
                // test days.
                tar.Type = (int)PWEnum.LogDataType.ElectricityUsage;
                tar.StartDate = new DateTime(2024, 1, 1);
                tar.EndDate = new DateTime(2024, 12, 31);
                tar.FirstPeakHour = 7;
                tar.LastPeakHour = 22;
                tar.Status = 1;
                tar.Store();
                // The Wednesday was stored before the tariff existed, so without this call its
                // hours would not be split into peak and off-peak.
                PWApplianceLog.ResetTariff(tar);

                // Reads Wednesday and Thursday of the one appliance with tariff type 0, then
                // FormatData totals them per day for the usage view.
                var days = PWApplianceLog.FormatData(PWApplianceLog.GetData(new[] { appl }, wednesday, wednesday.AddDays(1), 0),
                    PWEnum.LogPeriodType.Day, PWEnum.LogViewType.Usage, PWEnum.LogDataType.ElectricityUsage);
                // totalusage is expected to hold only the off-peak part: hours 0..6 and 23 of
                // Wednesday, 8 × 0.5 = 4.
                Assert.Equal(8 * 0.5, days.totalusage, 6);
                // Hours 7..22 give 16 × 0.5 = 8, plus 1.0 from Thursday's hour 10.
                Assert.Equal(16 * 0.5 + 1.0, days.totalpeakusage, 6);
                // 12 kWh on Wednesday plus 1 kWh on Thursday.
                Assert.Equal(13.0, PWApplianceLog.CalcApplianceTotal(appl), 6);

                // An appliance with no logs since its reset date totals 0 (the SUM is NULL).
                var idle = PWAppliance.Get(0);
                idle.Name = "Heater";
                idle.FirstSeenDate = idle.TotalResetDate = wednesday;
                idle.Store();
                Assert.Equal(0.0, PWApplianceLog.CalcApplianceTotal(idle), 6);
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// One day is stored, then a second row is inserted as a copy of the first through FetchRow
        /// and BuildInsert, so the table holds two identical day logs. RemoveDuplicates must leave
        /// one of them, and hour 5 still reads 0.5.
        /// </summary>
        [Fact]
        public void RemoveDuplicatesKeepsOneDayLog()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var appl = PWAppliance.Get(0);
                appl.Name = "Boiler";
                appl.Store();
                PWApplianceLog.SetData(appl, new DateTime(2024, 2, 1), Enumerable.Repeat(0.5, 24).ToList());
                PWDBObject.ExecuteQuery(PWDBObject.BuildInsert("Appliance_Log", PWDBObject.FetchRow("SELECT * FROM [Appliance_Log]")));

                PWApplianceLog.RemoveDuplicates();
                Assert.Equal(1, PWDBObject.FetchIntList("SELECT COUNT(*) FROM [Appliance_Log]").Single());
                Assert.Equal(0.5, (double)PWDBObject.FetchRow("SELECT [Usage_5] FROM [Appliance_Log]")["Usage_5"], 6);
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// Two appliances each get 0.5 kWh in every hour of the same day. GetData is expected to
        /// return one row summing both, so hour 12 reads 1.0.
        /// </summary>
        [Fact]
        public void DayLogsOfSeveralAppliancesWithoutTariffFilter()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var day = new DateTime(2024, 2, 1);
                var appls = new List<PWAppliance>();
                foreach (string name in new[] { "Boiler", "Dryer" })
                {
                    var appl = PWAppliance.Get(0);
                    appl.Name = name;
                    appl.Store();
                    PWApplianceLog.SetData(appl, day, Enumerable.Repeat(0.5, 24).ToList());
                    appls.Add(appl);
                }
                // 0 asks for every tariff type, as a single appliance gets.
                Assert.Equal(1.0, (double)PWApplianceLog.GetData(appls, day, day, 0).Single()["hu12"], 6);
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// Type and MAC are set before Store so they are written with the new module's row.
        /// </summary>
        static PWModule NewModule(int type, string mac)
        {
            var mod = PWModule.Get(0);
            mod.Type = type;
            mod.MACAddress = mac;
            mod.Store();
            return mod;
        }

        /// <summary>
        /// For queries with exactly one integer result, such as COUNT(*); Single throws if the
        /// query yields none or several.
        /// </summary>
        static int Count(string sql)
        {
            return PWDBObject.FetchIntList(sql).Single();
        }

        /// <summary>
        /// 10:07:10 and 10:07:40 are 30 seconds apart in the same interval, so the second Store
        /// must not add a second row.
        /// </summary>
        [Fact]
        public void SensorLogsOfOneIntervalShareOneRow()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var mod = NewModule(5, "000D6F0000112244");
                new PWSensorLog(mod, new DateTime(2024, 3, 1, 10, 7, 10)).Store(mod);
                new PWSensorLog(mod, new DateTime(2024, 3, 1, 10, 7, 40)).Store(mod);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM [Sensor_Log]"));
            }
            finally { DalDatabase.Close(file); }
        }

        [Fact]
        public void MergeTablesKeepsRowsOfKnownModules()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var mod = NewModule(2, "000D6F0000112288");
                // CREATE TABLE AS SELECT gives Buffer_Src the columns of Module_Data_Buffer. The
                // next line adds one row for the stored module and one for mod.Id + 50, an id this
                // test stores no module under; only the first may reach Module_Data_Buffer.
                PWDBObject.ExecuteQuery("CREATE TABLE [Buffer_Src] AS SELECT * FROM [Module_Data_Buffer]");
                PWDBObject.ExecuteQuery(string.Format("INSERT INTO [Buffer_Src] ([ModuleID],[LogAddress]) VALUES ({0},1),({1},1)", mod.Id, mod.Id + 50));
                PWModuleLog.MergeTables("Buffer_Src", "Module_Data_Buffer");
                Assert.Equal(1, Count("SELECT COUNT(*) FROM [Module_Data_Buffer] WHERE [ModuleID]=" + mod.Id));
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// Both modules get a pulse log for the same day. CleanUp for the first module up to the
        /// next day must leave the second module's row in place.
        /// </summary>
        [Fact]
        public void PulseLogCleanUpKeepsOtherModules()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var day = new DateTime(2024, 1, 10);
                var mods = new[] { NewModule(2, "000D6F0000112266"), NewModule(2, "000D6F0000112277") };
                foreach (var m in mods)
                {
                    var log = PWPulseLog.Get(m, day);
                    log.PulseCount = 5;
                    log.Store();
                }
                PWPulseLog.CleanUp(mods[0], day.AddDays(1));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM [Pulse_Log] WHERE [ModuleID]=" + mods[1].Id));
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// 10:00-12:00 (120 minutes) is stored first, then 11:00-11:30 and 11:00-11:45, which share
        /// a start. The expected [120, 45] means the later period replaces the 30-minute one while
        /// the spanning 120-minute row stays.
        /// </summary>
        [Fact]
        public void StoringAScanPeriodLeavesTheSpanningPeriod()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var mod = NewModule(6, "000D6F0000112299");
                var ten = new DateTime(2024, 3, 1, 10, 0, 0);
                new PWScanLog(mod, ten, ten.AddHours(2)).Store(mod);
                new PWScanLog(mod, ten.AddHours(1), ten.AddMinutes(90)).Store(mod);
                new PWScanLog(mod, ten.AddHours(1), ten.AddMinutes(105)).Store(mod);
                Assert.Equal(new[] { 120, 45 }, PWDBObject.FetchIntList("SELECT [Minutes] FROM [Scan_Log] ORDER BY [SwitchOnDate]"));
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// Both readings fall in the 10:00 hour. The one at 10:05:10 gets an object and the one at
        /// 10:20:30 gets null, so a second reading in the same hour is turned away.
        /// </summary>
        [Fact]
        public void SenseLogAcceptsOneReadingPerHour()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var mod = NewModule(5, "000D6F0000112255");
                Assert.NotNull(PWSenseLog.GetFromHour(mod, new DateTime(2024, 3, 1, 10, 5, 10), 20, 50));
                Assert.Null(PWSenseLog.GetFromHour(mod, new DateTime(2024, 3, 1, 10, 20, 30), 21, 51));
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// A 15-minute NR module gets a valid 0 kWh entry and one marked by SetNonexisting,
        /// processed at log address 7. The row must keep the zero as a valid reading in slot 0 and
        /// hold 0.000000002 in slot 1 for the missing entry.
        /// </summary>
        [Fact]
        public void PowerLogKeepsZeroReadingsAndPlaceholdersOfShortIntervals()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var mod = NewModule(PWModule.TYPE_NR, "000D6F0000112211");
                mod.LogInterval = 15;
                mod.Store();
                var zero = new PWPowerModuleLog.PowerLogEntry { logDate = DateTime.UtcNow.Date, usagekWh = 0, valid = true };
                var missing = new PWPowerModuleLog.PowerLogEntry();
                missing.SetNonexisting();
                mod.ProcessEntries(new List<PWModuleLog.LogEntry> { zero, missing }, 7, true);

                var row = PWDBObject.FetchRow("SELECT * FROM [Module_Data_Buffer] WHERE [LogAddress]=7");
                Assert.True(new PWPowerModuleLog.PowerLogEntry(row, 0).valid);
                Assert.Equal(0.0, (double)row["UsagekWh0"]);
                Assert.Equal(0.000000002, (double)row["UsagekWh1"], 12);
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// Builds a row in the shape FormatData reads: ld is the log date, and val1, val2 and val3
        /// carry temperature, CO2 and humidity in that order.
        /// </summary>
        static Hashtable SensorRow(DateTime ld, double temperature, double co2, double humidity)
        {
            return new Hashtable { { "ld", ld }, { "val1", temperature }, { "val2", co2 }, { "val3", humidity } };
        }

        /// <summary>
        /// Two hours with 20 and 22 °C, 400 and 600 ppm, and 50 and 60 % average to 21, 500 and 55.
        /// </summary>
        [Fact]
        public void CO2LogAveragesEachValueOverItsOwnCount()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                var day = new DateTime(2024, 3, 4);
                var rows = new List<Hashtable> { SensorRow(day.AddHours(1), 20, 400, 50), SensorRow(day.AddHours(2), 22, 600, 60) };
                var info = PWCO2Log.FormatData(rows, day, day, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.Climate, PWEnum.LogDataType.Climate);
                Assert.Equal(21.0, info.averagetemperature, 6);
                Assert.Equal(55.0, info.averagehumidity, 6);
                Assert.Equal(500.0, info.averageco2ppm, 6);
            }
            finally { DalDatabase.Close(file); }
        }

        /// <summary>
        /// The flag handler answers true only for UseFahrenheit, so both formatters must turn 20 °C
        /// into 20 × 9/5 + 32 = 68 °F. The handler is removed in finally because the event is
        /// static and would otherwise switch later tests to Fahrenheit.
        /// </summary>
        [Fact]
        public void SensorLogsGiveFahrenheitInEveryView()
        {
            PWDBObject.GetFlagHandler fahrenheit = name => name == "UseFahrenheit";
            PWDBObject.GetFlagEvent += fahrenheit;
            try
            {
                var day = new DateTime(2024, 3, 4);
                var row = SensorRow(day.AddHours(1), 20, 400, 50);
                row["tem"] = 20.0; row["hum"] = 50.0; // as PWSenseLog reads them
                var rows = new List<Hashtable> { row };
                var co2 = PWCO2Log.FormatData(rows, day, day, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.CO2T, PWEnum.LogDataType.Climate);
                Assert.Equal(68.0, co2.list.Single(d => d.logdate == day.AddHours(1)).temperature, 6);
                var sense = PWSenseLog.FormatData(rows, day, day, PWEnum.LogPeriodType.Hour, PWEnum.LogViewType.CO2T, PWEnum.LogDataType.Climate);
                Assert.Equal(68.0, sense.list.Single(d => d.logdate == day.AddHours(1)).temperature, 6);
            }
            finally { PWDBObject.GetFlagEvent -= fahrenheit; }
        }

        /// <summary>
        /// With nl-NL weeks start on Monday, so Sunday 10 March 2024 belongs to the week from
        /// Monday 4 March. The UI culture is put back in finally so later tests on this thread keep
        /// their own.
        /// </summary>
        [Fact]
        public void CO2LogWeeksStartOnTheCulturesFirstDay()
        {
            string file = DalDatabase.Copy();
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                DalDatabase.Open(file);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("nl-NL"); // weeks start on Monday
                var sunday = new DateTime(2024, 3, 10);
                var rows = new List<Hashtable> { SensorRow(sunday.AddHours(12), 20, 400, 50) };
                var info = PWCO2Log.FormatData(rows, sunday, sunday.AddDays(7), PWEnum.LogPeriodType.Week, PWEnum.LogViewType.Climate, PWEnum.LogDataType.Climate);
                Assert.Equal(new DateTime(2024, 3, 4), info.firstdate);
                // Even with no rows at all, PWSenseLog must report the week's first date.
                var none = new List<Hashtable>();
                Assert.Equal(new DateTime(2024, 3, 4), PWSenseLog.FormatDataPerWeek(none, sunday, sunday.AddDays(7), PWEnum.LogViewType.Climate, PWEnum.LogDataType.Climate).firstdate);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
                DalDatabase.Close(file);
            }
        }
    }
}
