using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using RoboCritters.Menu;
using Xunit;

namespace RoboCritters.Tests
{
    /// <summary>Shared steps of these tests: private state read as the game holds it, and the way back to the title.</summary>
    static class Play
    {
        public static T Get<T>(this Game1 g, string field) =>
            (T)typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);

        public static void Call(this Game1 g, string method) =>
            typeof(Game1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(g, null);

        /// <summary>Moves to the screen and waits for its transition to end.</summary>
        public static void GoTo(GameFixture f, GameState state, Action setUp = null)
        {
            f.Do(() => { setUp?.Invoke(); f.Game.activateTransition(state); });
            Assert.True(f.Until(() => Game1.gameState == state && !f.Game.Get<Timer>("transitionTimer").isRunning, 10));
        }

        /// <summary>Leaves a match the way the quit prompt does.</summary>
        public static void BackToTitle(GameFixture f) => GoTo(f, GameState.startScreen, () =>
        {
            f.Game.resetEverything();
            f.Game.changeGameModeTo(Gamemode.Skirmish, false);
        });

        /// <summary>Human players on pads one and two, as the name-entry screen makes them.</summary>
        public static void MakeTanks(Game1 g, Gamemode mode, int players)
        {
            g.changeGameModeTo(mode, false);
            Game1.gamemode = mode;
            g.numberOfPlayers = players;
            Game1.tanks = new TankSprite[players];
            for (int i = 0; i < players; i++)
            {
                Game1.tanks[i] = new TankSprite(18, 22, Game1.tankColors[i], mode, null);
                Game1.tanks[i].playerIndex = (PlayerIndex)i;
                Game1.tanks[i].tankPos = i;
            }
        }
    }

    [Collection("game")]
    public class JobTests
    {
        readonly GameFixture f;
        Game1 G => f.Game;

        public JobTests(GameFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void ShopBuysAWeaponForItsPriceUpToItsCap()
        {
            const int nuke = 5;
            Play.GoTo(f, GameState.shopScreen, () => { Play.MakeTanks(G, Gamemode.Basic_Survival, 2); Game1.tanks[0].money = 300; });
            try
            {
                f.Press(Keys.Right, Keys.Right, Keys.Right, Keys.Right, Keys.Enter);
                Assert.Equal(1, Game1.tanks[0].weaponsInStock[nuke]);
                Assert.Equal(300 - GameConstants.WeaponPrices[nuke], Game1.tanks[0].money);
                Assert.Equal(1, GameConstants.MaxAllowedWeapons[nuke]);
                f.Press(Keys.Enter);
                Assert.Equal(1, Game1.tanks[0].weaponsInStock[nuke]);
                Assert.Equal(300 - GameConstants.WeaponPrices[nuke], Game1.tanks[0].money);
                Assert.Equal(0, Game1.tanks[1].weaponsInStock[nuke]);
            }
            finally
            {
                Play.BackToTitle(f);
            }
        }

        [Fact]
        public void GeneratesACustomAndAPresetCavernLevelWithTanksOnTheSurface()
        {
            TypeOfLevel type = GameVariables.typeOfLevel;
            try
            {
                f.Do(() =>
                {
                    G.numberOfPlayers = 4;
                    G.genLscape_rand(6, 1234, 4, LandscapeType.Woodland);
                    AssertTanksStandOnGround(4);

                    Assert.True(GameConstants.PremadeIsCavern[3]);
                    G.genLscape_mono(6, 4, 1234, LandscapeType.Winter, 4);
                    Assert.True(Landscape.Current_monoLevData.isCavern);
                    foreach (Vector2 p in AssertTanksStandOnGround(4))
                        Assert.Contains(Enumerable.Range(0, (int)p.Y - 1), y => Game1.isInsideLandscape(new Vector2(p.X, y)));
                });
            }
            finally
            {
                GameVariables.typeOfLevel = type;
            }
        }

        Vector2[] AssertTanksStandOnGround(int players)
        {
            bool[] map = G.landscape.collisionMap;
            Assert.Contains(true, map);
            Assert.Contains(false, map);
            Vector2[] starts = G.Get<Vector2[]>("tankStartingPositions");
            Assert.Equal(players, starts.Length);
            foreach (Vector2 p in starts)
            {
                Assert.True(Game1.isInsideLandscape(p), "no ground under " + p);
                Assert.False(Game1.isInsideLandscape(p - Vector2.UnitY), "buried at " + p);
            }
            return starts;
        }

        [Fact]
        public void TheLanguageOptionSwitchesTheTranslator()
        {
            Translator tr = Translator.theTranslator;
            f.Do(() =>
            {
                MenuOptionSet options = new MenuFactory().GetMenuSet(MenuGroup.Config);
                try
                {
                    Assert.Equal("Back", tr.get(LangPhrase.MENU_BACK));
                    options.setOptionValue(LangPhrase.CONFIG_LANGUAGE, "Deutsche");
                    // translations.json holds English only; a phrase missing in a language comes back as its key.
                    Assert.Equal("de", tr.getCurLang().LangCode);
                    Assert.Equal("MENU_BACK:de", tr.get(LangPhrase.MENU_BACK));
                    Assert.Equal("OPTIONS_MONEY_2:de", tr.get("OPTIONS_MONEY", 2));
                    // setLangByName takes the English name.
                    tr.setLangByName("Finnish");
                    Assert.Equal("fi", tr.getCurLang().LangCode);
                }
                finally
                {
                    options.setOptionValue(LangPhrase.CONFIG_LANGUAGE, "English");
                }
                Assert.Equal("More", tr.get("OPTIONS_MONEY", 2));
            });
        }

        [Fact]
        public void AMessageGoesThroughPacketMgrAndReadsBackExactly()
        {
            string text = string.Concat(Enumerable.Repeat("Grüße, critters! ", 60));
            NetGamer me = null;
            f.Do(() =>
            {
                NetworkMgr.createSession(PlayerIndex.One);
                me = NetworkMgr.networkingEnvMgr.LocalGamers[0];
                NetOutgoingMessage msg = NetworkMgr.packetMgr.initNewNetMsg(me, me, NetDeliveryMethod.ReliableOrdered);
                msg.Write(true); msg.Write(false);
                msg.Write(int.MinValue); msg.Write(-7); msg.Write(int.MaxValue);
                msg.Write(uint.MaxValue);
                msg.Write(-0.5f); msg.Write(float.Epsilon);
                msg.Write((byte)255); msg.Write((sbyte)-128);
                msg.Write(text); msg.Write("");
                msg.Write(new Vector2(1.25f, -3e7f)); msg.Write(new Vector3(-1, 0.1f, 5));
                msg.Write(new Color(1, 2, 3, 4));
                msg.WriteFloatShort(3.14159f, 2); msg.WriteDoubleShort(-2.718281828459045, 3);
                msg.WriteVec2Short(new Vector2(-0.001f, 640.5f), 1);
                NetworkMgr.packetMgr.SendMessage(msg);
            });
            try
            {
                NetMessageWrap wrap = null;
                for (int i = 0; i < 100 && !me.tryGetNewPacket(out wrap); i++)
                    Thread.Sleep(50);
                Assert.NotNull(wrap);
                Assert.Same(me, wrap.sentFrom);
                NetIncomingMessage r = wrap.netIncomingMsg;
                Assert.True(r.ReadBoolean()); Assert.False(r.ReadBoolean());
                Assert.Equal(int.MinValue, r.ReadInt32()); Assert.Equal(-7, r.ReadInt32()); Assert.Equal(int.MaxValue, r.ReadInt32());
                Assert.Equal(uint.MaxValue, (uint)r.ReadUInt32());
                Assert.Equal(-0.5f, r.ReadSingle()); Assert.Equal(float.Epsilon, r.ReadSingle());
                Assert.Equal(255, r.ReadByte()); Assert.Equal(-128, r.ReadSByte());
                Assert.Equal(text, r.ReadString()); Assert.Equal("", r.ReadString());
                Assert.Equal(new Vector2(1.25f, -3e7f), r.ReadVector2()); Assert.Equal(new Vector3(-1, 0.1f, 5), r.ReadVector3());
                Assert.Equal(new Color(1, 2, 3, 4), r.ReadColor());
                Assert.Equal(3.14159f, r.ReadFloatShort(2)); Assert.Equal(-2.718281828459045, r.ReadDoubleShort(3));
                Assert.Equal(new Vector2(-0.001f, 640.5f), r.ReadVec2Short(1));
            }
            finally
            {
                f.Do(() => NetworkMgr.Reset());
                Assert.True(f.Until(() => !NetworkMgr.IsNetworkGame, 10));
            }
        }
    }
}
