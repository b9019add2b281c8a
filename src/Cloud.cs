/*
 * Background clouds that drift sideways and respawn past the right edge once they pass X -200. The
 * squared ordering value sets height, scale and speed together: a small ordering gives high,
 * small, slow clouds, and a large one gives low, large, faster clouds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public class Cloud : Sprite
    {
        float ordering;

        /// <summary>
        /// pOrdering 0.5 gives ordering 0.25, so Y = 30 + 0.75 * 160 = 150.
        /// </summary>
        public Cloud(Random pRandom, float pOrdering)
        {
            ordering = pOrdering * pOrdering;

            position.X = Game1.random.Next(-100, 1276 + 600);
            position.Y = 30f + ((1f - ordering) * 160f);
      
            initialise(false);
        }

        public void update(GameTime gameTime, int index)
        {
            // The last sixth of the cloud array counts as front clouds; with 12 clouds that is
            // indices 10 and 11.
            bool isFrontClouds = index >= (Game1.theGame.clouds.Length * 5 / 6);

            // On a network client, a front cloud more than 150 pixels from hostPos has its
            // drawPosition snapped to its position.
            if(NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT && isFrontClouds
                && Math.Abs(position.X - hostPos.X) > 150)
            {
                drawPosition = position;
            }

            position += velocity;

            if (position.X < -200f)
            {
                initialise(true);
            }
        }

        public override void draw(SpriteBatch spriteBatch)
        {
            updateDrawPos();
            base.draw(spriteBatch);
        }

        public void initialise(bool initPos)
        {
            if(initPos)
            {
                // The respawn X runs from 1776 to 1925, because Random.Next excludes its upper
                // bound.
                position.X = Game1.random.Next(1776, 1276 + 650);
                position.Y = 30f + ((1f - ordering) * 160f);
            }

            // With ordering 0.25, scale is 0.0625 * 0.7 + 0.3 = 0.34375 and speed is 0.0625 / 3
            // per update. GameVariables.cloudDirection sets the sign of the speed.
            scale = ordering * ordering * 0.7f + 0.3f;
            if (GameVariables.cloudDirection == Facing.LEFT)
                velocity.X = -(ordering * ordering) / 3f;
            else
                velocity.X = (ordering * ordering) / 3f;
        }
    }
}
