using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace RoboCritters.Tests
{
    /// <summary>
    /// Runs one Game1 for all tests, on a thread of its own (the graphics device belongs to the
    /// thread that made it), and presses keys as a player does: MonoGame's keyboard state feeds the
    /// controller stand-in's key map.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        static readonly List<Keys> keysDown = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // Work that other threads hand to the game thread (such as making textures), which the
        // platform's run loop would otherwise do.
        static readonly Action runQueuedWork = (Action)typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Static)
            .CreateDelegate(typeof(Action));
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public Game1 Game { get; private set; }

        public GameFixture()
        {
            new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true }.Start();
            Do(() => { Game = new Game1(); Game.RunOneFrame(); });
            // The title's critters (Game1.tanks) come with the title; making a landscape reads them.
            Assert.True(Until(() => Game1.gameState == GameState.startScreen && Game.configMenu != null && Game1.tanks != null, 400), "the game did not load");
        }

        public T Do<T>(Func<T> f)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Do(Action a) => Do(() => { a(); return 0; });

        public void Frames(int n) => Do(() => { for (int i = 0; i < n; i++) { runQueuedWork(); Game.Tick(); } });

        /// <summary>Runs frames until the condition holds, for at most the given game-clock seconds.</summary>
        public bool Until(Func<bool> condition, double seconds)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!Do(condition))
            {
                if (clock.Elapsed.TotalSeconds > seconds)
                    return false;
                Frames(1);
            }
            return true;
        }

        /// <summary>Runs frames until the screen's transition has ended; a screen takes no input before.</summary>
        public void Settle() => Assert.True(Until(() => !Game.Get<Timer>("transitionTimer").isRunning, 10), "the transition did not end");

        public void Hold(Keys key, int frames)
        {
            Do(() => keysDown.Add(key));
            Frames(frames);
            Do(() => { keysDown.Remove(key); });
            Frames(2);
        }

        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
                Hold(key, 2);
        }

        public void Dispose() => work.CompleteAdding();
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
