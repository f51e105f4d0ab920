using Xunit;
namespace Valnelix.Tests.Util
{
    public class SmokeTest { [Fact] public void Runs() { Assert.True(true); } }
}
