using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using RoboCritters.Menu;
using Xunit;

namespace RoboCritters.Tests
{
    [Collection("game")]
    public class MenuTests
    {
        readonly GameFixture f;

        public MenuTests(GameFixture fixture)
        {
            f = fixture;
        }

        /// <summary>From the title, picks the choice (the title takes input once the logo and the
        /// title have played).</summary>
        void OpenFromTitle(StartScreenChoice choice, GameState screen)
        {
            FieldInfo current = typeof(Game1).GetField("startScreenChoice", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 300 && Game1.gameState != screen; i++)
            {
                StartScreenChoice at = f.Do(() => (StartScreenChoice)current.GetValue(f.Game));
                f.Press(at == choice ? Keys.Enter : at < choice ? Keys.Down : Keys.Up);
                f.Frames(10);
            }
            Assert.Equal(screen, Game1.gameState);
            f.Settle();
        }

        /// <summary>No settings file, English, every option at its default.</summary>
        void ResetOptions() => f.Do(() =>
        {
            File.Delete("settings.json");
            Translator.theTranslator.setLangByName("English");
            f.Game.configMenu = new MenuFactory().GetMenuSet(MenuGroup.Config);
        });

        [Fact]
        public void OptionsKeepTheirLanguageAndVolumeAfterARestart()
        {
            ResetOptions();
            OpenFromTitle(StartScreenChoice.OPTIONS, GameState.configScreen);
            f.Press(Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Left);
            Assert.Equal("Suomalainen", Translator.theTranslator.getCurLang().NameInOwnLanguage);
            Assert.Equal(0.9f, GameVariables.AudioEffectsVolume);
            f.Press(Keys.Back);
            Assert.True(f.Until(() => Game1.gameState == GameState.startScreen, 5));

            // A restart builds the options menu afresh, from the settings file.
            f.Do(() =>
            {
                Translator.theTranslator.setLangByName("English");
                GameVariables.AudioEffectsVolume = 1f;
                new MenuFactory().GetMenuSet(MenuGroup.Config);
            });
            Assert.Equal("Suomalainen", Translator.theTranslator.getCurLang().NameInOwnLanguage);
            Assert.Equal(0.9f, GameVariables.AudioEffectsVolume);
            ResetOptions();
        }

        [Fact]
        public void APlayerAddsAnAiAndTheCustomiseScreenSetsTheRounds()
        {
            OpenFromTitle(StartScreenChoice.LOCAL, GameState.nameEntryScreen);
            f.Press(Keys.Enter, Keys.Enter); // joins, then confirms the critter
            f.Press(Keys.U);                 // X: a computer player, set up with the same pad
            f.Press(Keys.Right, Keys.Enter);
            NameEntryObject[] slots = Game1.nameEntryObjects;
            Assert.True(slots[0].readyForActionStopped && !slots[0].isAi && slots[1].readyForActionStopped && slots[1].isAi);
            Assert.NotEqual(slots[0].tankColor, slots[1].tankColor);

            f.Press(Keys.P);
            Assert.True(f.Until(() => Game1.gameState == GameState.gameSetupScreen, 5));
            f.Settle();
            float rounds = GameVariables.NumberOfRoundsPerGame;
            f.Press(Keys.Down, Keys.Down, Keys.Right);
            Assert.Equal(rounds + 1, GameVariables.NumberOfRoundsPerGame);

            // B goes back to the slots, then removes the computer player, the player, and leaves.
            f.Press(Keys.Back);
            Assert.True(f.Until(() => Game1.gameState == GameState.nameEntryScreen, 5));
            f.Settle();
            f.Press(Keys.Back);
            Assert.False(slots[1].active);
            f.Press(Keys.Back, Keys.Back);
            Assert.True(f.Until(() => Game1.gameState == GameState.startScreen, 5));
            f.Settle();
        }
    }
}
