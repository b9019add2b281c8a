using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RoboCritters.Tests
{
    /// <summary>
    /// Network play between the in-process game and a second copy: this test assembly run as a
    /// program ("host" or "join"), whose own game presses keys by a fixed script and prints what
    /// it reached. The Steam stand-in is one user per process; both share a folder of this run.
    /// </summary>
    [Collection("game")]
    public class NetworkTests
    {
        static readonly string steamDir = Path.Combine(Path.GetTempPath(), "robocritters-test-" + Environment.ProcessId);
        readonly GameFixture f;

        public NetworkTests(GameFixture fixture)
        {
            f = fixture;
        }

        // Runs before the fixture makes its game, which reads the setting at Steam start-up.
        [ModuleInitializer]
        internal static void UseOwnSteamFolder()
        {
            if (Assembly.GetEntryAssembly() != typeof(NetworkTests).Assembly)
                Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", steamDir);
        }

        public static int Main(string[] args)
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo("Content/log4net.config"));
            GameFixture g = new GameFixture();
            OpenOnline(g);
            if (args[0] == "host")
            {
                Assert.True(PressUntil(g, Keys.O, () => Game1.gameState == GameState.hostScreen, 60, 5));
                Console.WriteLine("hosting");
                Assert.True(g.Until(() => NetworkMgr.numPlayers() == 2, 300));
                Assert.True(PressUntil(g, Keys.P, () => NetworkMgr.slots[0].ready, 30, 3));
                Assert.True(g.Until(() => Game1.gameState == GameState.levelSelectScreen, 120));
                Console.WriteLine("begun " + g.Do(() => Landscape(g.Game)));
            }
            else
            {
                Console.WriteLine("joining");
                // Joins the first listed game, and again after being kicked (A first closes the notice).
                while (true)
                {
                    g.Until(() => Game1.gameState == GameState.lobbyScreen && (NetworkMgr.availableGames.Count > 0 || Private<bool>(g.Game, "showOverlayMessage")), 3600);
                    g.Press(Keys.Enter);
                    g.Frames(30);
                }
            }
            Console.In.ReadLine();
            return 0;
        }

        /// <summary>The round's seed and what was made from it: level kind, environment, tank places and sync token.</summary>
        static string Landscape(Game1 game)
        {
            return string.Join(" ", Game1.replayRandomSeed, GameVariables.typeOfLevel, GameVariables.landscapeType,
                string.Join(";", Private<Microsoft.Xna.Framework.Vector2[]>(game, "tankStartingPositions")), Private<int>(game, "shopScreenSyncToken"));
        }

        static T Private<T>(Game1 game, string name)
        {
            return (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        /// <summary>Picks Online on the title menu (which takes input once the title has played).</summary>
        static void OpenOnline(GameFixture g)
        {
            Assert.True(PressUntil(g, Keys.Down, () => Private<StartScreenChoice>(g.Game, "startScreenChoice") == StartScreenChoice.NETWORK, 60));
            Assert.True(PressUntil(g, Keys.Enter, () => Game1.gameState == GameState.lobbyScreen, 30, 5));
        }

        /// <summary>Presses the key, and again each time the condition has not come within settle seconds.</summary>
        static bool PressUntil(GameFixture g, Keys key, Func<bool> condition, double seconds, double settle = 0.3)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!g.Do(condition))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                g.Press(key);
                g.Until(condition, settle);
            }
            return true;
        }

        sealed class Peer : IDisposable
        {
            readonly Process process;
            readonly BlockingCollection<string> lines = new BlockingCollection<string>();

            public Peer(string role)
            {
                string id = Environment.GetEnvironmentVariable("STEAM_STANDIN_ID");
                ProcessStartInfo start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
                {
                    WorkingDirectory = AppContext.BaseDirectory,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                start.ArgumentList.Add(typeof(NetworkTests).Assembly.Location);
                start.ArgumentList.Add(role);
                start.Environment["STEAM_STANDIN_ID"] = ((string.IsNullOrEmpty(id) ? 1 : ulong.Parse(id)) + 1).ToString();
                start.Environment["STEAM_STANDIN_NAME"] = "Peer";
                start.Environment["STEAM_STANDIN_DIR"] = steamDir;
                process = Process.Start(start);
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
                process.BeginOutputReadLine();
            }

            /// <summary>The peer's next line that starts with the word, waiting at most the given seconds.</summary>
            public string Expect(string word, double seconds)
            {
                string line;
                DateTime end = DateTime.UtcNow.AddSeconds(seconds);
                while (lines.TryTake(out line, end - DateTime.UtcNow > TimeSpan.Zero ? end - DateTime.UtcNow : TimeSpan.Zero))
                {
                    if (line.StartsWith(word))
                        return line;
                }
                Assert.Fail("the peer did not report '" + word + "'" + (process.HasExited ? " (it exited)" : ""));
                return null;
            }

            public void Kill()
            {
                process.Kill(true);
                process.WaitForExit();
            }

            public void Dispose()
            {
                if (!process.HasExited)
                    Kill();
            }
        }

        /// <summary>From the host screen (or the lobby screen) back to the title menu.</summary>
        void BackToTitle()
        {
            if (Game1.gameState == GameState.hostScreen)
            {
                Assert.True(PressUntil(f, Keys.Back, () => Game1.areYouSureActive, 30, 2));
                Assert.True(PressUntil(f, Keys.Enter, () => Game1.gameState == GameState.lobbyScreen, 30, 5));
            }
            Assert.True(PressUntil(f, Keys.Back, () => Game1.gameState == GameState.startScreen, 30, 5));
        }

        [Fact]
        public void AGameHostedByAnotherCopyIsListedJoinedReadiedAndBegunWithTheSameLandscape()
        {
            using (Peer host = new Peer("host"))
            {
                host.Expect("hosting", 600);
                OpenOnline(f);
                Assert.True(f.Until(() => NetworkMgr.availableGames.Count > 0, 30));
                LobbyGameInfo listed = NetworkMgr.availableGames[0];
                Assert.Equal(new[] { "Peer", "1", "6" }, new[] { listed.HostName, listed.CurrentNumPlayers, listed.MaxAllowedPlayers });
                Assert.True(PressUntil(f, Keys.Enter, () => Game1.gameState == GameState.hostScreen && NetworkMgr.numPlayers() == 2, 60, 10));
                Assert.Equal("Peer", NetworkMgr.slots[0].Gamer.GamerName);
                Assert.True(PressUntil(f, Keys.P, () => NetworkMgr.slots[1].ready, 30, 3));
                Assert.True(f.Until(() => Game1.gameState == GameState.levelSelectScreen, 120));
                Assert.Equal(host.Expect("begun", 60), f.Do(() => "begun " + Landscape(f.Game)));
                // The host gone, this copy says so and goes back to the lobby screen.
                host.Kill();
                Assert.True(f.Until(() => Private<bool>(f.Game, "showOverlayMessage"), 60));
                Assert.True(PressUntil(f, Keys.Enter, () => Game1.gameState == GameState.lobbyScreen, 30, 5));
                BackToTitle();
            }
        }

        void Host()
        {
            OpenOnline(f);
            Assert.True(PressUntil(f, Keys.O, () => Game1.gameState == GameState.hostScreen, 60, 5));
        }

        /// <summary>Moves the host's cursor to a slot row and presses A there.</summary>
        void PressASlot(int slot)
        {
            Keys key = f.Game.gameOptionMenuNetwork.getSpecialOptionsIndex() > slot ? Keys.Up : Keys.Down;
            Assert.True(PressUntil(f, key, () => f.Game.gameOptionMenuNetwork.getSpecialOptionsIndex() == slot, 30));
            f.Press(Keys.Enter);
            f.Frames(5);
        }

        [Fact]
        public void TheHostClosesAndReopensOpenSlotsButKeepsTwoSeats()
        {
            Host();
            for (int slot = 5; slot >= 2; slot--)
            {
                PressASlot(slot);
                Assert.Equal(LobbyRoomSlotState.CLOSED, NetworkMgr.slots[slot].LobbyRoomSlotState);
            }
            Assert.Equal(2, NetworkMgr.getRoomCapacity());
            PressASlot(1);
            Assert.Equal(LobbyRoomSlotState.OPEN, NetworkMgr.slots[1].LobbyRoomSlotState);
            PressASlot(2);
            Assert.Equal(LobbyRoomSlotState.OPEN, NetworkMgr.slots[2].LobbyRoomSlotState);
            BackToTitle();
        }

        [Fact]
        public void TheHostKicksARemotePlayerAndDropsOneThatStopsAnsweringAfterTheShortPingTimeout()
        {
            Host();
            using (Peer peer = new Peer("join"))
            {
                peer.Expect("joining", 600);
                Func<bool> peerIn = () => NetworkMgr.slots[1].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED && NetworkMgr.slots[1].Gamer.GamerName == "Peer";
                Assert.True(f.Until(peerIn, 600));
                // Kicked, it leaves and its slot opens.
                Stopwatch sinceKick = Stopwatch.StartNew();
                PressASlot(1);
                Assert.True(f.Until(() => NetworkMgr.numPlayers() == 1, 30));
                // The ping that went out as it left is never answered, and drops it, back or not, a
                // hard timeout later; the host then takes it in afresh.
                f.Until(() => false, NetworkMgr.PING_NO_RESP_DISC_TIME_HARD / 1000.0 + 3 - sinceKick.Elapsed.TotalSeconds);
                // It comes back (its script joins again), stays past five answered pings, then dies.
                Assert.True(f.Until(peerIn, 120));
                f.Until(() => false, 8);
                Stopwatch clock = Stopwatch.StartNew();
                peer.Kill();
                Assert.True(f.Until(() => NetworkMgr.numPlayers() == 1, 30));
                Assert.InRange(clock.Elapsed.TotalMilliseconds, NetworkMgr.PING_NO_RESP_DISC_TIME_SOFT - 1000, NetworkMgr.PING_NO_RESP_DISC_TIME_HARD - 1000);
            }
            BackToTitle();
        }
    }
}
