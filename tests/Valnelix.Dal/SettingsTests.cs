/*
 * Opens template copies and reads their settings, personal info, translations and type lists. Open
 * returns the database version, which must match the DatabaseVersion setting.
 */
using Valnelix.Dal;
using Xunit;

namespace Valnelix.Tests.Dal
{
    [Collection("Valnelix.Dal")]
    public class SettingsTests
    {
        [Fact]
        public void OpensTemplateAndReadsSettings()
        {
            string file = DalDatabase.Copy();
            try
            {
                Assert.Equal("2014-07-01", DalDatabase.Open(file));
                Assert.Equal("2014-07-01", PWSetting.GetByName("DatabaseVersion").String);
                Assert.Equal(1, PWSetting.GetByName("FeatureFormat").Int);
                Assert.True(PWPersonalInfo.GetByName("SendData").Bool);
            }
            finally { DalDatabase.Close(file); }
        }

        [Fact]
        public void ReadsLanguagesTranslationsAndTypeListsOfTheTemplate()
        {
            string file = DalDatabase.Copy();
            try
            {
                DalDatabase.Open(file);
                Assert.Equal(new[] { "en", "nl" }, PWTranslation.GetSupportedLanguages());
                // The lowercase key resolves to its translated value.
                Assert.Equal("Miscellaneous", new PWTranslation("RoomTypes", "zz_misc").Value);
                // Keys are matched case-sensitively, so the uppercase key finds no row and leaves
                // Id at 0.
                Assert.Equal(0, new PWTranslation("RoomTypes", "ZZ_MISC").Id);
                Assert.Contains("zz_misc", PWClassObject.GetTypeList(typeof(PWAppliance)).Keys);
                Assert.Contains("zz_misc", PWClassObject.GetTypeList(typeof(PWRoom)).Keys);
            }
            finally { DalDatabase.Close(file); }
        }
    }
}
