using System;
using Microsoft.Xna.Framework;
using RoboCritters;
using Xunit;

namespace RoboCritters.Tests
{
    public class TimerTests
    {
        // Every countdown in the game (rounds, crates, planes, menus) rests on this.
        [Fact]
        public void TimerRunsDownAtItsSpeedAndStopsOnceUp()
        {
            GameTime step = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(0.5));
            Timer t = new Timer(1.0, false, null);
            t.update(step, 1f);
            Assert.Equal(1.0, t.currentTime);
            t.start();
            t.update(step, 1.5f);
            Assert.False(t.timeUp());
            t.update(step, 1.5f);
            Assert.True(t.timeUp());
            double atEnd = t.currentTime;
            t.update(step, 1.5f);
            Assert.Equal(atEnd, t.currentTime);
        }
    }
}
