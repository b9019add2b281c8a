using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RoboCritters.Tests
{
    [Collection("game")]
    public class RuleTests
    {
        readonly GameFixture f;
        Game1 G => f.Game;

        public RuleTests(GameFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void ACraterClearsTheGroundInsideItsRadiusAndNothingOutside()
        {
            f.Do(() =>
            {
                G.numberOfPlayers = 2;
                G.genLscape_rand(6, 99, 2, LandscapeType.Woodland);
                bool[] map = G.landscape.collisionMap;
                Vector2 o = new Vector2(800, 800);
                int r = (int)CraterSize.medium;
                Func<int, int, int> at = (dx, dy) => Landscape.ColorPos(800 + dx, 800 + dy, Landscape.LEVEL_WIDTH);
                // The ground must be solid beyond the radius first, or the cleared and kept checks
                // below would prove nothing.
                for (int dx = -r - 3; dx <= r + 3; dx++)
                    for (int dy = -r - 3; dy <= r + 3; dy++)
                        Assert.True(map[at(dx, dy)], "the test needs solid ground around the crater");

                G.landscape.makeCrater(o, CraterSize.medium, null);
                for (int dx = -r - 3; dx <= r + 3; dx++)
                    for (int dy = -r - 3; dy <= r + 3; dy++)
                    {
                        double d = Math.Sqrt(dx * dx + dy * dy);
                        // A one-pixel band either side of the radius is left unchecked, so
                        // rounding at the edge cannot fail the test.
                        if (d < r - 1)
                            Assert.False(map[at(dx, dy)], "left standing at " + dx + "," + dy);
                        else if (d > r + 1)
                            Assert.True(map[at(dx, dy)], "cleared at " + dx + "," + dy);
                    }

                // A crater over the level's corner clears what lies inside the level.
                G.landscape.makeCrater(new Vector2(2, Landscape.LEVEL_HEIGHT - 2), CraterSize.large, null);
                Assert.False(map[Landscape.ColorPos(2, Landscape.LEVEL_HEIGHT - 2, Landscape.LEVEL_WIDTH)]);
                // Stops the pending craters from being finalised later on the shared game.
                G.landscape.cratersToFinalise.Clear();

                // A crater drops the ground normals cached around it (one per 2x2 pixels).
                G.landscape.normalCache[400, 400] = Vector2.UnitX;
                G.landscape.clearCache(o, CraterSize.medium);
                Assert.Null(G.landscape.normalCache[400, 400]);
            });
        }

        [Fact]
        public void TheShopRefusesWeaponsOutOfReachOrNotForSale()
        {
            // Indexes into the weapon stock and price arrays.
            const int nuke = 5, jetpack = 6;
            Play.GoTo(f, GameState.shopScreen, () => { Play.MakeTanks(G, Gamemode.Survival, 2); Game1.tanks[0].money = 1000; });
            try
            {
                // The cursor wraps from the first weapon back to the last, the jetpack, which
                // Survival marks as not for sale.
                f.Press(Keys.Left, Keys.Enter);
                // -2 marks a weapon not for sale. Nothing is bought and the money stays.
                Assert.Equal(-2, Game1.tanks[0].weaponsInStock[jetpack]);
                Assert.Equal(1000, Game1.tanks[0].money);

                // One short of the nuke's price.
                f.Do(() => Game1.tanks[0].money = GameConstants.WeaponPrices[nuke] - 1);
                // From the jetpack, index 6, Left moves to the nuke, index 5.
                f.Press(Keys.Left, Keys.Enter);
                Assert.Equal(0, Game1.tanks[0].weaponsInStock[nuke]);
                Assert.Equal(GameConstants.WeaponPrices[nuke] - 1, Game1.tanks[0].money);
            }
            finally
            {
                // Returns to the title even after a failed assert, so the next test starts from
                // there.
                Play.BackToTitle(f);
            }
        }

        [Fact]
        public void EachMatchOptionChoiceGivesItsOwnStrengthInOrder()
        {
            f.Do(() =>
            {
                object[] choices = { Game1.tankHealth, Game1.amountOfMoney, Game1.fireRate, Game1.energyRate };
                LangPhrase[] titles = { LangPhrase.OPTIONS_LABEL_HEALTH, LangPhrase.OPTIONS_LABEL_MONEY, LangPhrase.OPTIONS_LABEL_FIRERATE, LangPhrase.OPTIONS_LABEL_ENERGY };
                // Fire rate is inverted so that stronger always means larger.
                Func<float>[] values = { () => GameVariables.tankHealth, () => GameVariables.MoneyRate, () => 1 / GameVariables.FireWaitWeight, () => GameVariables.EnergyRate };
                try
                {
                    for (int o = 0; o < titles.Length; o++)
                    {
                        // Items are listed from weakest to strongest (a faster fire rate waits less).
                        float[] got = Enum.GetNames(choices[o].GetType()).Select(name =>
                        {
                            G.gameOptionMenu.setOptionValue(titles[o], name);
                            G.Call("finaliseOptionScreenVariables");
                            return values[o]();
                        }).ToArray();
                        for (int i = 1; i < got.Length; i++)
                            Assert.True(got[i] > got[i - 1], titles[o] + ": " + string.Join(", ", got));
                        if (titles[o] == LangPhrase.OPTIONS_LABEL_ENERGY)
                            Assert.Equal(0f, got[0]); // Off
                    }
                }
                finally
                {
                    // Puts back the choices read at the start.
                    for (int o = 0; o < titles.Length; o++)
                        G.gameOptionMenu.setOptionValue(titles[o], choices[o].ToString());
                    G.Call("finaliseOptionScreenVariables");
                }
            });
        }

        [Fact]
        public void RoundsGoToTheLastCritterStandingAndDrawsKeepThePreviousWinner()
        {
            f.Do(() =>
            {
                G.resetEverything();
                GameVariables.autoLevelGen = true;
                GameVariables.NumberOfRoundsPerGame = 3;
                G.numberOfPlayers = 3;
                Game1.nameEntryObjects[0].setActive(PlayerIndex.One, false);
                Game1.nameEntryObjects[1].setActive(PlayerIndex.Two, false);
                // The third critter is a computer player on pad Two.
                Game1.nameEntryObjects[2].setActive(PlayerIndex.Two, true);
                G.changeGameModeTo(Gamemode.Skirmish, false);
                GameVariables.typeOfLevel = TypeOfLevel.Custom;
                G.doLevelGenerate(7);
                G.Call("optScreeen_moveToGamescreen");
            });
            try
            {
                Assert.Equal(0, f.Do(() => G.roundWinner));
                // Critters 1 and 2 die in round one, so critter 0 wins it.
                EndRound(1, 1, 2);
                Assert.Equal(new[] { 1, 0, 0 }, f.Do(() => Game1.tanks.Select(t => t.roundsWon).ToArray()));
                Assert.Equal(0, f.Do(() => G.roundWinner));

                // All die: a draw. No one scores and the previous winner stays.
                EndRound(2, 0, 1, 2);
                Assert.Equal(new[] { 1, 0, 0 }, f.Do(() => Game1.tanks.Select(t => t.roundsWon).ToArray()));
                Assert.Equal(0, f.Do(() => G.roundWinner));

                // The computer player wins the round but does not take the winner's place, and
                // the last round ends the match.
                EndRound(3, 0, 1);
                Assert.Equal(new[] { 1, 0, 1 }, f.Do(() => Game1.tanks.Select(t => t.roundsWon).ToArray()));
                Assert.Equal(0, f.Do(() => G.roundWinner));
                Assert.True(f.Until(() => Game1.gameState == GameState.winnerScreen, 10));
                f.Frames(3);
                // After three rounds the wins are 1, 0, 1, a tie, so the match counts as a draw.
                Assert.True(f.Do(() => G.Get<bool>("draw")));

                // Player two's Start leaves the winner screen while player one, listed first, is idle.
                Assert.True(f.Until(() => !G.Get<Timer>("transitionTimer").isRunning, 10));
                f.Press(Keys.Tab);
                Assert.True(f.Until(() => Game1.gameState == GameState.startScreen, 10));
            }
            finally
            {
                Play.BackToTitle(f);
            }
        }

        void EndRound(int round, params int[] dead)
        {
            // Waits until the previous round is counted, so the deaths land in the intended round.
            Assert.True(f.Until(() => Game1.gameState == GameState.game && G.numberOfRoundsPlayed == round - 1, 60));
            f.Do(() => { foreach (int i in dead) Game1.tanks[i].Dead = true; });
            Assert.True(f.Until(() => G.numberOfRoundsPlayed == round, 60));
        }
    }
}
