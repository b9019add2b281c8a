using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RoboCritters.Tests
{
    [Collection("game")]
    public class GameFlowTests
    {
        readonly GameFixture f;

        public GameFlowTests(GameFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void StartsToTheTitleMenuWhoseFirstChoiceIsTheLocalGame()
        {
            Assert.Equal(GameState.startScreen, Game1.gameState);
            // The menu takes input once the logo and the title have played.
            for (int i = 0; i < 60 && Game1.gameState != GameState.nameEntryScreen; i++)
            {
                f.Press(Keys.Enter);
                f.Frames(30);
            }
            Assert.Equal(GameState.nameEntryScreen, Game1.gameState);
            f.Settle();
            f.Press(Keys.Back);
            Assert.True(f.Until(() => Game1.gameState == GameState.startScreen, 5));
        }
    }
}
