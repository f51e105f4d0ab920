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
            finally { DalDatabase.Close(); }
        }
    }
}
