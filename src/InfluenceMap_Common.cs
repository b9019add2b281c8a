/*
 * Builds a grid of added weights from four sources: the predicted flight paths of missiles and of
 * other projectiles, the current boxes of other sprites, and the shot each tank would fire from
 * its present turret angle and power. Each path is stepped one frame at a time under
 * GameVariables.Gravity, starting from the object's current position and velocity. Every on-screen
 * step adds to the cell under that point, until the path leaves a side or the bottom or enters the
 * landscape. The missile list, each inner projectile and sprite list, and the tank array are
 * locked while they are read, so code that changes them should lock the same objects. The weights
 * are added only when base.update() returns true, and that result is returned.
 */
namespace RoboCritters
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Threading;

    internal class InfluenceMap_Common : InfluenceMap
    {
        /// <summary>
        /// Every element must be a MissileProjectileSprite: update iterates the list as
        /// ProjectileSprite and casts each element to MissileProjectileSprite, which throws for any
        /// other type.
        /// </summary>
        public List<Sprite> missiles;
        /// <summary>
        /// Lists of sprites whose paths are traced without thrust; each inner list is locked on its
        /// own, null entries are skipped, and a ProjectileSprite that lands also weights a square
        /// around its landing point.
        /// </summary>
        public List<List<Sprite>> projList;
        /// <summary>
        /// Lists of sprites whose current bounding boxes are weighted, with each inner list locked
        /// on its own while it is read.
        /// </summary>
        public List<List<Sprite>> sprList;
        public Landscape landscape;
        /// <summary>
        /// Null slots and tanks in the hurling state are skipped, and the array itself serves as
        /// the lock object.
        /// </summary>
        public TankSprite[] tanks;

        /// <summary>
        /// The lists and the array are stored by reference, so items added to or removed from them
        /// later are seen on the next update.
        /// </summary>
        public InfluenceMap_Common(int dimensionsX, int dimensionsY, Texture2D texture, List<Sprite> missiles, List<List<Sprite>> projList, List<List<Sprite>> sprList, Landscape land, TankSprite[] tanks)
            : base(dimensionsX, dimensionsY, 0.91f, texture, 0x5)
        {
            this.missiles = missiles;
            this.projList = projList;
            this.sprList = sprList;
            this.tanks = tanks;
            this.landscape = land;
        }

        /// <summary>
        /// Polls the base flags every 17 ms (0x11): it runs update while runThread is set and
        /// returns once abortThread is set, sleeping even on passes where no update ran.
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
                // Missile paths add 0.5 per step, half the weight used for projectile, sprite and
                // tank marks.
                lock (this.missiles)
                {
                    foreach (ProjectileSprite sprite in this.missiles)
                    {
                        Vector2 velocity = sprite.velocity;
                        Vector2 position = sprite.position;
                        if (((MissileProjectileSprite)sprite).controlAllowed)
                        {
                            // Because sin(5π/2 − r) = cos r and cos(5π/2 − r) = sin r, the thrust
                            // is (0.3·cos rotation, 0.3·sin rotation), so a rotation of 0 gives
                            // (0.3, 0); it stays fixed for the whole prediction.
                            Vector2 thrust = new Vector2((float)(Math.Sin(7.853981633974483 - sprite.rotation) * 0.3f), ((float)Math.Cos(7.853981633974483 - sprite.rotation)) * 0.3f);
                            while (true)
                            {
                                velocity.Y += GameVariables.Gravity;
                                velocity += thrust;
                                position += velocity;
                                // A path that leaves the left, right or bottom edge ends; points
                                // above the top (Y < 0) are neither marked nor tested against
                                // terrain, so an arc can rise off-screen and still be traced when
                                // it comes back.
                                if ((position.X < 0f) || (position.X >= SCREEN_X) || (position.Y >= SCREEN_Y))
                                {
                                    break;
                                }
                                if (position.Y >= 0f)
                                {
                                    // Only the single cell containing the point is marked, so slow
                                    // parts of a path add several times to one cell while fast
                                    // parts can skip cells.
                                    base.mapValues[((int)position.X) / Ai.MAP_CHUNK_SIZE_X, ((int)position.Y) / Ai.MAP_CHUNK_SIZE_Y] += 0.5f;
                                    // The point is counted before the terrain test, so the cell
                                    // where the path meets terrain is weighted too.
                                    if (Game1.isInsideLandscape(position))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A missile that no longer allows control is traced with gravity alone
                            // but is otherwise handled the same way.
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
                foreach (List<Sprite> projectileList in this.projList)
                {
                    lock (projectileList)
                    {
                        foreach (Sprite projectile in projectileList)
                        {
                            if (projectile != null)
                            {
                                Vector2 velocity = projectile.velocity;
                                Vector2 position = projectile.position;
                                // Unlike the missile traces, reaching the bottom edge counts as a
                                // hit here, while leaving through a side does not.
                                bool impact = false;
                                while (true)
                                {
                                    velocity.Y += GameVariables.Gravity;
                                    position += velocity;
                                    if ((position.X < 0f) || (position.X >= SCREEN_X))
                                    {
                                        break;
                                    }
                                    if (position.Y >= SCREEN_Y)
                                    {
                                        impact = true;
                                        break;
                                    }
                                    if (position.Y >= 0f)
                                    {
                                        base.mapValues[((int)position.X) / Ai.MAP_CHUNK_SIZE_X, ((int)position.Y) / Ai.MAP_CHUNK_SIZE_Y] += 1f;
                                        if (Game1.isInsideLandscape(position))
                                        {
                                            impact = true;
                                            break;
                                        }
                                    }
                                }
                                // Only a ProjectileSprite that hit the bottom or terrain spreads
                                // extra weight; other sprite types leave just their path.
                                if (impact && (projectile is ProjectileSprite))
                                {
                                    // The square is measured in pixels: a craterSize of 30 gives
                                    // (30 + 3) / 3 = 11, which covers X − 11 to X + 10 and Y − 11
                                    // to Y + 10. Each on-screen pixel adds 0.2 to its cell, so a
                                    // cell gains 0.2 for every one of its pixels inside the
                                    // square.
                                    int zoneHalfSize = (((int)((ProjectileSprite)projectile).craterSize) + 3) / 3;
                                    int xEnd = (int)(position.X + zoneHalfSize);
                                    for (int px = (int)(position.X - zoneHalfSize); px < xEnd; px++)
                                    {
                                        int yEnd = (int)(position.Y + zoneHalfSize);
                                        for (int py = (int)(position.Y - zoneHalfSize); py < yEnd; py++)
                                        {
                                            // Off-screen pixels are dropped one at a time, so a
                                            // hit near an edge weights only the part of the square
                                            // on screen.
                                            if (((px >= 0) && (px < SCREEN_X)) && ((py >= 0) && (py < SCREEN_Y)))
                                            {
                                                base.mapValues[px / Ai.MAP_CHUNK_SIZE_X, py / Ai.MAP_CHUNK_SIZE_Y] += 0.2f;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                foreach (List<Sprite> spriteList in this.sprList)
                {
                    lock (spriteList)
                    {
                        foreach (Sprite sprite in spriteList)
                        {
                            // The loops walk the sprite's footprint one cell at a time in both
                            // columns and rows.
                            for (int cellX = ((int)sprite.position.X) / Ai.MAP_CHUNK_SIZE_X; cellX <= ((int)(sprite.position.X + sprite.width)) / Ai.MAP_CHUNK_SIZE_X; cellX++)
                            {
                                for (int cellY = ((int)sprite.position.Y) / Ai.MAP_CHUNK_SIZE_Y; cellY <= ((int)(sprite.position.Y + sprite.height)) / Ai.MAP_CHUNK_SIZE_Y; cellY++)
                                {
                                    // Cells off the grid are skipped. Because the upper limits use
                                    // position + width and position + height inclusively, a box
                                    // that ends exactly on a cell boundary also marks the next
                                    // cell. For example, with MAP_CHUNK_SIZE_X at 16, a box at X =
                                    // 0 with width 16 marks columns 0 and 1.
                                    if ((((cellX >= 0) && (cellX < base.mapValues.GetLength(0))) && (cellY >= 0)) && (cellY < base.mapValues.GetLength(1)))
                                    {
                                        base.mapValues[cellX, cellY] += 1f;
                                    }
                                }
                            }
                        }
                    }
                }
                lock (this.tanks)
                {
                    foreach (TankSprite tank in this.tanks)
                    {
                        if ((tank != null) && (tank.tankstate != TankState.hurling))
                        {
                            // Shifting the turret angle by π and using the same sin/cos identity
                            // gives the direction (−cos turretAngle, −sin turretAngle). This is
                            // scaled by shotPower.X times GameVariables.ShotPower, and the tank's
                            // own velocity is added to give the shot's launch velocity.
                            float turretAngle = (float)(tank.turretAngle - 3.1415926535897931);
                            Vector2 shotVelocity = new Vector2((float)Math.Sin(7.853981633974483 - turretAngle), (float)Math.Cos(7.853981633974483 - turretAngle)) * tank.shotPower.X * GameVariables.ShotPower + tank.velocity;
                            // The trace starts at the turret origin and, as with projectiles,
                            // stops at the bottom edge or at terrain, but no landing square is
                            // weighted.
                            Vector2 position = tank.turretOrigin;
                            while (true)
                            {
                                shotVelocity.Y += GameVariables.Gravity;
                                position += shotVelocity;
                                if ((position.X < 0f) || (position.X >= SCREEN_X))
                                {
                                    break;
                                }
                                if (position.Y >= SCREEN_Y)
                                {
                                    break;
                                }
                                if (position.Y >= 0f)
                                {
                                    base.mapValues[((int)position.X) / Ai.MAP_CHUNK_SIZE_X, ((int)position.Y) / Ai.MAP_CHUNK_SIZE_Y] += 1f;
                                    if (Game1.isInsideLandscape(position))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // True means the base allowed this pass and all four sources were added.
                return true;
            }
            return false;
        }
    }
}
