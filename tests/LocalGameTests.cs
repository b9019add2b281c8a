using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RoboCritters.Tests
{
    /// <summary>Title menu jobs driven by key presses; each test ends back on the title screen.</summary>
    [Collection("game")]
    public class LocalGameTests
    {
        static readonly List<Keys> keysDown = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        readonly GameFixture f;

        public LocalGameTests(GameFixture fixture)
        {
            f = fixture;
        }

        T Field<T>(string name) => (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f.Game);

        /// <summary>Runs frames until the state is reached and its screen takes input (the fade has ended).</summary>
        void Reach(GameState state, double seconds) =>
            Assert.True(f.Until(() => Game1.gameState == state && !Game1.areYouSureActive && !Field<Timer>("transitionTimer").isRunning, seconds),
                "did not reach " + state + "; at " + Game1.gameState);

        void Select(StartScreenChoice choice)
        {
            Reach(GameState.startScreen, 10);
            // The menu takes input once the logo and the title have played.
            Assert.True(f.Until(() => Field<Timer>("titleOptionsTimer").currentTime < 0.5, 30), "the title menu did not open");
            for (int i = 0; i < 6 && f.Do(() => Field<StartScreenChoice>("startScreenChoice")) != choice; i++)
                f.Press(f.Do(() => Field<StartScreenChoice>("startScreenChoice")) < choice ? Keys.Down : Keys.Up);
        }

        void Choose(StartScreenChoice choice)
        {
            Select(choice);
            f.Press(Keys.Enter);
        }

        /// <summary>Local game: player one joins with an AI, takes the default setup and level and begins the round.</summary>
        void StartLocalRoundAgainstAnAi()
        {
            Choose(StartScreenChoice.LOCAL);
            Reach(GameState.nameEntryScreen, 10);
            f.Press(Keys.Enter, Keys.Enter, Keys.U, Keys.Enter, Keys.P);
            Reach(GameState.gameSetupScreen, 10);
            f.Press(Keys.Enter);
            Reach(GameState.levelSelectScreen, 60);
            f.Press(Keys.P);
            Assert.True(f.Until(() => Game1.gameState == GameState.game && f.Game.gameBegun, 60), "the round did not begin");
            Assert.Equal(2, Game1.tanks.Length);
            Assert.Null(Game1.tanks[0].ai);
            Assert.NotNull(Game1.tanks[1].ai);
        }

        [Fact]
        public void ALocalRoundAgainstAnAiIsWonByTheAiWhenThePlayerSelfDestructs()
        {
            StartLocalRoundAgainstAnAi();
            // Both stick clicks held together set off the self-destruct.
            f.Do(() => keysDown.AddRange(new[] { Keys.N, Keys.M }));
            bool dead = f.Until(() => Game1.tanks[0].Dead, 10);
            f.Do(() => { keysDown.Remove(Keys.N); keysDown.Remove(Keys.M); });
            Assert.True(dead, "the self-destruct did not go off");
            Assert.True(f.Until(() => Game1.tanks[1].roundsWon == 1, 20), "the AI was not given the round");
            Assert.Equal(0, Game1.tanks[0].roundsWon);
            // The next round's level is chosen by the human; B there asks whether to quit, A confirms.
            Reach(GameState.levelSelectScreen, 20);
            f.Press(Keys.Back);
            Assert.True(f.Until(() => Game1.areYouSureActive, 5));
            f.Press(Keys.Enter);
            Reach(GameState.startScreen, 10);
        }

        [Fact]
        public void StartPausesTheRoundAndBackThenAQuitsToTheTitle()
        {
            StartLocalRoundAgainstAnAi();
            // A hurled critter is slowed to at most sqrt(600) pixels a frame.
            float moved = f.Do(() =>
            {
                TankSprite t = Game1.tanks[0];
                t.tankstate = TankState.hurling;
                t.position = new Vector2(800, 100);
                t.velocity = new Vector2(40, 0);
                t.update(new GameTime(), false, true);
                return t.position.X - 800;
            });
            Assert.InRange(moved, 20f, 25f);
            f.Press(Keys.P);
            Assert.Equal(0, Game1.pausedBy);
            f.Press(Keys.Escape);
            Assert.True(Game1.areYouSureActive, "Back did not ask whether to quit");
            f.Press(Keys.Enter);
            Reach(GameState.startScreen, 10);
            Assert.Equal(-1, Game1.pausedBy);
        }

        [Fact]
        public void TheManualLoadsItsPagesAndBReturnsToTheTitle()
        {
            Choose(StartScreenChoice.MANUAL);
            Reach(GameState.manualScreen, 10);
            Assert.True(f.Until(() => f.Game.manualDoc != null, 20), "the manual did not load");
            Assert.True(f.Do(() => f.Game.manualDoc.DocumentElement.ChildNodes.Count) > 0);
            f.Press(Keys.Back);
            Reach(GameState.startScreen, 10);
            Select(StartScreenChoice.LOCAL);
        }
    }
}
