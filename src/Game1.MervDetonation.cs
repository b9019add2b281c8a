/*
 * Splits a detonating MERV projectile into eight bombs. It plays the detonation sound, puffs
 * tinted smoke, then spawns three large and five small bombs scattering from the MERV's position
 * and velocity, each linked back to it.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media; 
using Ionic.Zip;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms; 
using Microsoft.Xna.Framework.Net;
using log4net;
using RoboCritters.Modules.Networking.Enums;
using Newtonsoft.Json;
#endregion

namespace RoboCritters
{
    public partial class Game1
    {
        #region doMervDetonate
        public void doMervDetonate(ProjectileSprite merv)
        {
            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.mervDetonate, merv.position.X, merv, true);

            //do particle smoke
            Color vect;
            if (merv.playerPos >= 0)
            {
                // Smoke uses the owner's tank colour averaged with white; pure red (1,0,0) gives
                // (1,0.5,0.5). A negative playerPos gives light grey.
                vect = new Color((tanks[merv.playerPos].color.ToVector3() + Vector3.One) / 2);
            }
            else
            {
                vect = Color.LightGray;
            }
            for (int i = 0; i < 10; i++)
            {
                new SmokeParticle(new Vector2(merv.drawPosition.X + random.Next(-10, 10),
                                            merv.drawPosition.Y + random.Next(-10, 10)),
                                                new Vector2(0, 0), 0, 5, vect, Size.large);
            }

            Vector2[] velocities = new Vector2[8];
            // With the stated half-open range, switchPoint can only be 3, so children 0 to 2 are
            // large bombs and 3 to 7 small ones.
            int switchPoint = random.Next(3, 4);//lie between [3,4)
            for (int i = 0; i < velocities.Length; i++)
            {
                // Random offsets are added to the MERV's velocity, so the cluster keeps its
                // momentum.
                velocities[i] = new Vector2((float)random.NextDouble() * 2 - 1,
                                            (float)random.NextDouble() * 2 - 1) * 3.5f;
                //3.5f looks pretty damn good
                ProjectileType type = ProjectileType.bomb;
                if (i < switchPoint)
                {
                    type = ProjectileType.largeBomb;
                }
                ProjectileSprite newSprite = new ProjectileSprite(type, merv.drawPosition,
                                            merv.velocity + velocities[i], Facing.LEFT, merv.playerPos, -1);
                // fromMerv and clusterMervNetId tie each child to its parent, the latter through
                // the MERV's network projectile ID.
                newSprite.fromMerv = merv;

                //set net_id
                newSprite.clusterMervNetId = merv.projNetID;

                switch (type)//assign to right bomb list
                {
                    case ProjectileType.bomb: bombs.Add(newSprite); break;
                    case ProjectileType.largeBomb: largeBombs.Add(newSprite); break;
                    default: break;
                }
            }
        }
        #endregion
    }//end class
}//end namespace
