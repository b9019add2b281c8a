/*
 * Builds a grid from the predicted flight of each missile in a fixed array, adding 0.5 to the cell
 * under every on-screen step of its path. A missile that still allows control is traced with
 * thrust along its current rotation plus gravity; any other missile is traced with gravity alone.
 * Tracing stops at the left, right or bottom edge, or when a point falls inside the landscape. The
 * marks are added only when base.update() returns true.
 */
namespace RoboCritters
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Threading;

    internal class InfluenceMap_MissileAvoidance : InfluenceMap
    {
        /// <summary>
        /// Locked while update reads it; a null element would throw when its velocity is read.
        /// </summary>
        public MissileProjectileSprite[] sprites;
        public Landscape landscape;

        public InfluenceMap_MissileAvoidance(int dimensionsX, int dimensionsY, Texture2D texture, MissileProjectileSprite[] sprites, Landscape land)
            : base(dimensionsX, dimensionsY, 0.91f, texture, 15)
        {
            this.sprites = sprites;
            this.landscape = land;
        }

        /// <summary>
        /// Polls every 17 ms, calling update while runThread is set and returning once abortThread
        /// is set.
        /// </summary>
        protected virtual void threadMethod()
        {
            while (!base.abortThread)
            {
                if (base.runThread)
                {
                    this.update();
                }
                Thread.Sleep(0x11);
            }
        }

        public override bool update()
        {
            if (base.update())
            {
                lock (this.sprites)
                {
                    foreach (ProjectileSprite sprite in this.sprites)
                    {
                        Vector2 velocity = sprite.velocity;
                        Vector2 position = sprite.position;
                        if (((MissileProjectileSprite)sprite).controlAllowed)
                        {
                            // By the angle identity this is (0.3·cos rotation, 0.3·sin rotation),
                            // so a rotation of π/2 gives (0, 0.3).
                            Vector2 thrust = new Vector2((float)(Math.Sin(7.853981633974483 - sprite.rotation) * 0.3f), ((float)Math.Cos(7.853981633974483 - sprite.rotation)) * 0.3f);
                            while (true)
                            {
                                velocity.Y += GameVariables.Gravity;
                                velocity += thrust;
                                position += velocity;
                                if ((position.X < 0f) || (position.X >= SCREEN_X) || (position.Y >= SCREEN_Y))
                                {
                                    break;
                                }
                                // Points above the top edge are skipped without marking or a
                                // terrain test, so a rising path is followed until it comes back
                                // onto the screen or leaves through a side.
                                if (position.Y >= 0f)
                                {
                                    // Only one cell is marked per step, so cells the path crosses
                                    // slowly collect several 0.5 increments while fast sections
                                    // can skip cells.
                                    base.mapValues[((int)position.X) / Ai.MAP_CHUNK_SIZE_X, ((int)position.Y) / Ai.MAP_CHUNK_SIZE_Y] += 0.5f;
                                    if (Game1.isInsideLandscape(position))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            while (true)
                            {
                                velocity.Y += GameVariables.Gravity;
                                position += velocity;
                                if ((position.X < 0f) || (position.X >= SCREEN_X) || (position.Y >= SCREEN_Y))
                                {
                                    break;
                                }
                                if (position.Y >= 0f)
                                {
                                    base.mapValues[((int)position.X) / Ai.MAP_CHUNK_SIZE_X, ((int)position.Y) / Ai.MAP_CHUNK_SIZE_Y] += 0.5f;
                                    if (Game1.isInsideLandscape(position))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // True means the base allowed this pass and every missile path was added.
                return true;
            }
            return false;
        }
    }
}
