/*
 * Advances the locally held sprites of each remote gamer to make up for network delay. AddItem
 * queues sprites per gamer, and updateRemoteGametime stores that gamer's last reported clock. Each
 * Update turns simulated latency, half the round-trip time and clock jitter into a count of fixed
 * 1/60 s steps. It runs every queued sprite through that many update-and-collision passes, then
 * empties the gamer's queue. Gamers with no reported clock are skipped, so their items keep
 * accumulating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace RoboCritters
{
    class LagPosProcessor
    {
        private Dictionary<NetGamer, List<Sprite>> itemsTodo;
        /// <summary>
        /// Per gamer, recent samples of local clock minus remote clock, averaged to separate a
        /// steady offset from jitter.
        /// </summary>
        private Dictionary<NetGamer, FixedSizedQueue<float>> tankClockDelta;
        private Dictionary<NetGamer, float> remoteGametime;
        public LagPosProcessor()
        {
            this.itemsTodo = new Dictionary<NetGamer, List<Sprite>>();
            this.tankClockDelta = new Dictionary<NetGamer, FixedSizedQueue<float>>();
            this.remoteGametime = new Dictionary<NetGamer, float>();
        }
        public void AddItem(NetGamer remoteGamer, Sprite item)
        {
            if (!itemsTodo.ContainsKey(remoteGamer))
            {
                itemsTodo.Add(remoteGamer, new List<Sprite>());
                // The clock-sample queue is created together with the item list, so every key
                // Update iterates also has one.
                tankClockDelta[remoteGamer] = new FixedSizedQueue<float>(100);
            }
            var itemQueue = itemsTodo[remoteGamer];
            itemQueue.Add(item);
        }

        public void updateRemoteGametime(NetGamer remotePlayer, float gametime)
        {
            remoteGametime[remotePlayer] = gametime;
        }
        public void Update(GameTime gameTime)
        {
            foreach (var entry in itemsTodo)
            {
                if (itemsTodo.Count > 0 && remoteGametime.ContainsKey(entry.Key))
                {
                    var remotePlayer = entry.Key;
                    
                    TimeSpan timeSpanToUpdate = TimeSpan.FromMilliseconds(NetworkMgr.SIM_LATENCY)+TimeSpan.FromTicks(remotePlayer.RoundTripTime.Ticks/2);
                    float remoteTankClockDelta = (float)gameTime.TotalGameTime.TotalSeconds - remoteGametime[remotePlayer];
                    tankClockDelta[remotePlayer].Enqueue(remoteTankClockDelta);
                    // Subtracting the running average leaves only how far this sample strays from
                    // the usual offset. Samples of 2.00, 2.00 and 2.06 s average 2.02, adding 0.04
                    // s to simulate; a negative result shortens the catch-up.
                    float sampleDelta = remoteTankClockDelta - tankClockDelta[remotePlayer].Average();
                    //need to sync diff between remote and local machines
                    timeSpanToUpdate += TimeSpan.FromSeconds(sampleDelta);
                    const float TARGET_SLOWTIME_FPS = 1f / 60; //simulation period
                    // The window is consumed in whole 1/60 s steps and any remainder is dropped: a
                    // 40 ms window runs two steps, and a zero or negative one runs none.
                    for (TimeSpan simulationTime = TimeSpan.FromSeconds(TARGET_SLOWTIME_FPS); timeSpanToUpdate >= simulationTime; timeSpanToUpdate -= simulationTime)
                    {
                        UpdateState(remotePlayer);
                    }
                    // Queues are emptied after each catch-up, so sprites must be added again to be
                    // advanced next frame.
                    entry.Value.Clear();
                }
            }
        }

        private void UpdateState(NetGamer remotePlayer)
        {
            //take sprites out of queues and update them
            var itemQueue = itemsTodo[remotePlayer];
            foreach (var item in itemQueue)
            {
                // The missile and mine checks sit before the general ProjectileSprite check, so an
                // item matching several of these types takes the earliest branch. Items matching
                // none are skipped. Every step passes Game1.gameTime rather than the Update
                // argument.
                if (typeof(TankSprite).IsAssignableFrom(item.GetType()))
                {
                    ((TankSprite)item).update(Game1.gameTime,true, true);
                }
                else if (typeof(Plane).IsAssignableFrom(item.GetType()))
                {
                    ((Plane)item).update(Game1.gameTime, true);
                }
                else if (typeof(MissileProjectileSprite).IsAssignableFrom(item.GetType()))
                {
                    ((MissileProjectileSprite)item).update(Game1.gameTime, true);
                }
                else if (typeof(MineProjectileSprite).IsAssignableFrom(item.GetType()))
                {
                    ((MineProjectileSprite)item).update(Game1.gameTime, true);
                }
                else if (typeof(ProjectileSprite).IsAssignableFrom(item.GetType()))
                {
                    ((ProjectileSprite)item).update(Game1.gameTime, true);
                }
            }

            // Collisions run only after every item has moved for this step, so each check sees the
            // others' new positions.
            foreach (var item in itemQueue)
            {
                if (typeof(TankSprite).IsAssignableFrom(item.GetType()))
                {
                    ((TankSprite)item).checkCollisions();
                }
                else if (typeof(ProjectileSprite).IsAssignableFrom(item.GetType()))
                {
                    ((ProjectileSprite)item).checkCollisions();
                }
            }
        }
    }
}
