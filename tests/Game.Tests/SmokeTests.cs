using Xunit;

namespace Game.Tests
{
    public class SmokeTests : GameTest
    {
        [Fact]
        public void BootsIntoTheMainMenu()
        {
            Assert.Equal("mainMenu", SceneName);
            Assert.NotNull(GameManager.instance);
        }
    }
}
