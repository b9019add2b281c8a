/*
 * Builds a grid from the predicted gravity-only flight of each sprite in a fixed array, adding 1
 * to the cell under every on-screen step. A ProjectileSprite stops at terrain or at the bottom
 * edge, then also adds 1 to every cell in a square around where it stopped. Other sprites are not
 * stopped by terrain and are followed until they leave through a side or the bottom. The array is
 * locked while it is read, and the marks are added only when base.update() returns true.
 */
namespace RoboCritters
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Threading;

    internal class InfluenceMap_ProjectileAvoidance : InfluenceMap
    {
        public Sprite[] sprites;
        public Landscape landscape;

        public InfluenceMap_ProjectileAvoidance(int dimensionsX, int dimensionsY, Texture2D texture, Sprite[] sprites, Landscape land)
            : base(dimensionsX, dimensionsY, 0.95f, texture, 5)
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
                    foreach (Sprite sprite in this.sprites)
                    {
                        Vector2 velocity = sprite.velocity;
                        Vector2 position = sprite.position;
                        bool impact = false;
                        while (true)
                        {
                            velocity.Y += GameVariables.Gravity;
                            position += velocity;
                            if ((position.X < 0f) || (position.X >= SCREEN_X) || (position.Y >= SCREEN_Y))
                            {
                                // For a ProjectileSprite, leaving through the bottom counts as a
                                // hit even when the point is also past a side.
                                if ((sprite is ProjectileSprite) && (position.Y >= SCREEN_Y))
                                {
                                    impact = true;
                                }
                                break;
                            }
                            if (position.Y >= 0f)
                            {
                                base.mapValues[((int)position.X) / Ai.MAP_CHUNK_SIZE_X, ((int)position.Y) / Ai.MAP_CHUNK_SIZE_Y] += 1f;
                                if (Game1.isInsideLandscape(position) && (sprite is ProjectileSprite))
                                {
                                    impact = true;
                                    break;
                                }
                            }
                        }
                        if (impact)
                        {
                            // The radius is in pixels and shrinks as craterSize grows: a
                            // craterSize of 50 gives 1000 / 50 + 3 = 23, and 500 gives 5. A
                            // craterSize that truncates to 0 makes the division throw.
                            int zoneRadius = (1000 / (int)((ProjectileSprite)sprite).craterSize) + 3;
                            // The pixel bounds become cell indices clamped to the grid, so a hit
                            // at an edge covers only the cells inside; each covered cell gets 1,
                            // however much of it the square overlaps.
                            int xEnd = Math.Min(((int)position.X + zoneRadius) / Ai.MAP_CHUNK_SIZE_X, base.mapValues.GetLength(0) - 1);
                            for (int i = Math.Max(((int)position.X - zoneRadius) / Ai.MAP_CHUNK_SIZE_X, 0); i <= xEnd; i++)
                            {
                                for (int j = Math.Max(((int)position.Y - zoneRadius) / Ai.MAP_CHUNK_SIZE_Y, 0); j <= Math.Min(((int)position.Y + zoneRadius) / Ai.MAP_CHUNK_SIZE_Y, base.mapValues.GetLength(1) - 1); j++)
                                {
                                    base.mapValues[i, j] += 1f;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }
    }
}
