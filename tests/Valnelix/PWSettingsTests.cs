using System;
using System.Collections.Generic;
using System.Reflection;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Settings
{
    public class PWSettingsTests
    {
        // The database given by /db picks the database kind (ParseCommand sets DatabasePath).
        [Fact]
        public void DatabasePathPicksSqliteByExtensionOrPrefix()
        {
            PWSettings.UseSqLite = false;
            PWSettings.DatabasePath = @"C:\data\ValnelixData.db3";
            Assert.True(PWSettings.UseSqLite);
            PWSettings.DatabasePath = @"C:\data\ValnelixData.mdb";
            Assert.False(PWSettings.UseSqLite);
            PWSettings.DatabasePath = "sqlite:/tmp/data.sq";
            Assert.True(PWSettings.UseSqLite);
            Assert.Equal("/tmp/data.sq", PWSettings.DatabasePath);
            Assert.Equal(@"\DB\ValnelixData.db3", PWSettings.DatabaseSubpath);
            PWSettings.DatabasePath = null;
        }

        // The licence features are decoded with the expiry dates PWLicense.Validate stores
        // (keyed by feature letter and place): an expired feature is dropped, a dated valid one
        // and one without a date stay.
        [Fact]
        public void ProcessFeaturesDropsExpiredFeatures()
        {
            var store = new Dictionary<string, object>();
            PWSettings.GetHandler get = name => store.TryGetValue(name, out object v) ? v : null;
            PWSettings.SetHandler set = (name, value) => { store[name] = value; return true; };
            PWSettings.Get += get;
            PWSettings.Set += set;
            try
            {
                string hash = "9DD4E461268C8034F5C8564E155C67A6415290769594460E2E485922904F345D";
                store["LicenseHash"] = hash;
                // The feature codes of this hash, from the table ProcessFeatures builds.
                PWSettings.ProcessFeatures(hash, "00000000");
                var table = (Dictionary<string, string>)typeof(PWSettings)
                    .GetField("_knownfeaturers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                var code = new Dictionary<string, string>();
                foreach (var kv in table) code[kv.Value] = kv.Key;

                store["Hash"] = code["A"] + code["W"] + code["X"];
                PWSettings.ApplicationFeatureExpirationDates = new Dictionary<string, DateTime>
                {
                    { "A00", DateTime.Today.AddYears(-1) },
                    { "W01", DateTime.Today.AddYears(1) },
                };

                Assert.Equal("WX", PWSettings.AllowedFeatures);
                Assert.Equal("X", PWSettings.EternalFeatures);
                Assert.False(PWSettings.F_AlertAndNotification);
                Assert.True(PWSettings.F_Webserver);
            }
            finally
            {
                PWSettings.Get -= get;
                PWSettings.Set -= set;
                PWSettings.ClearFeatures();
            }
        }
    }
}
