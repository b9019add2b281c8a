/*
 * Detects and resolves contacts between tanks, projectiles, the landscape, the plane, crates, EMP
 * blasts and sonic waves, changing sprite velocities, states and health as well as shared Game1
 * lists. The per-sprite check methods are meant to be called each frame, and pair checks record
 * every tested pair in collChecksDone so a pair is handled once until Update empties the set. Most
 * explosions follow the same sequence: a Crater is queued on the static craters list, the
 * projectile is made inactive, every tank reacts through checkTankOnExpolosion, mines are pushed
 * or detonated by checkMinesOnExplosion, and a nuke also sets the nuke-effect flags and sweeps
 * nearby projectiles, the plane and crates. In network games many branches run only on the host or
 * for projectiles this node owns, and NetworkMgr commands carry the outcome to the other nodes.
 * Projectiles spilled from crates are collected first and then queued on Game1.addList or added
 * through addNewProjectile after the loops end.
 */
#define WINDOW
#region using statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
#endregion
namespace RoboCritters
{
    /// <summary>
    /// Instance methods do the per-sprite contact checks. The static helpers read only Game1 state
    /// and the static craters list, so they can run without an instance, but they still need a
    /// constructed instance to have created that list.
    /// </summary>
    public class CollisionChecker
    {
        public Dictionary<CollideTypePair, Action<ICollidable, ICollidable>> handlerTable;

        /// <summary>
        /// Holds the pairs already tested since the last Update. checkOtherTanksCollision,
        /// checkTankProj and checkProjProj skip any pair found here and add the pair before acting
        /// on it.
        /// </summary>
        public HashSetHack<CollisionPair> collChecksDone = new HashSetHack<CollisionPair>();
        /// <summary>
        /// Shared by every instance and by the static helpers. It stays null until the first
        /// constructor runs, so any path that adds a crater throws before then. Each new instance
        /// replaces the list, which drops any craters queued on the previous one.
        /// </summary>
        public static List<Crater> craters;

        public CollisionChecker()
        {
            // Assigns a new list to the static field, so building a second checker resets the
            // crater queue for all callers.
            CollisionChecker.craters = new List<Crater>();
            this.collChecksDone = new HashSetHack<CollisionPair>();
        }


        /// <summary>
        /// Call once per frame before the check methods. Without the reset, a pair tested in an
        /// earlier frame stays in the set and is skipped from then on.
        /// </summary>
        public void Update()
        {
            this.collChecksDone.Clear();
        }
        /// <summary>
        /// Tests one tank against every other living tank. If the tank's shield bubble touches the
        /// other tank, the other is deflected or slid aside. If the tank has no shield and a
        /// hurling tank rams it, the hurler explodes, and the rammed tank explodes as well when it
        /// is also hurling. The other tank's collisionApplicability entry for this tank is cleared
        /// at the first shield contact, so the full deflection fires once. It is set again only
        /// when the shield is off or the bubble no longer touches.
        /// </summary>
        public void checkOtherTanksCollision(TankSprite tank)
        {

            TankSprite[] tanks = Game1.tanks;

            foreach(TankSprite other in tanks)
            {
                CollisionPair pair = new CollisionPair(tank , other);
                if (tank != other && !tank.Dead && !other.Dead && !collChecksDone.Contains(pair))
                {
                    collChecksDone.Add(pair);
                    // This is the smallest speed a shield-deflected tank leaves with. The hurling
                    // case raises it to 3.5 below.
                    float minimumCollisionSpeed = 2.8f;
                    // The bubble is centred on the tank's position with radius 20 times
                    // shieldScale. For example, a shieldScale of 1.5 gives a radius of 30. The
                    // ramming test below uses the plain bounding spheres instead.
                    BoundingSphere tankShieldSphere = new BoundingSphere(new Vector3(tank.position.X,tank.position.Y , 0), 20*tank.shieldScale);
                    
                    // Indexed by this tank's tankPos inside the other tank's array. It is true
                    // when the other tank has not yet been deflected by this shield during the
                    // current contact.
                    bool collisionApplicability = other.collisionApplicability[tank.tankPos];

                    bool standardCollision = tank.boundingSphere.Intersects(other.boundingSphere);
                    bool bubbleCollision = tankShieldSphere.Intersects(other.boundingSphere);

                    if (tank.shieldOn && bubbleCollision)
                    {
                        tank.shieldBeenHit = true;
                        // The land normal is sampled under the other tank's bottom check point.
                        // Both the ground deflection and the sideways slide use it.
                        Vector2 effectiveOtherBottom = other.getTankCheckPoint(TankCheckPoint.BOTTOM);
                        Vector2 normal = Game1.getLandNormal(effectiveOtherBottom);
                        // First frame of contact: play the deflect sound, vibrate the hit tank,
                        // then push it according to its state.
                        if (collisionApplicability)
                        {
                            other.collisionApplicability[tank.tankPos] = false;
                            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.shieldDeflect, tank.position.X, tank, true);
                            other.startVibration(0.825f, .300f);
                            if (other.tankstate == TankState.hurling)
                            {
                                minimumCollisionSpeed = 3.5f;
                            }
                            // A grounded tank is thrown along the vector from the shield centre to
                            // its bottom, mirrored about the land normal. It is then lifted 2
                            // units along the normal and switched to falling, so the airborne
                            // physics moves it from here on.
                            if (other.tankstate == TankState.normal)
                            {
                                //Reflect so that the shield hit tank stays on ground
                                Vector2 changedVel = Vector2.Reflect(effectiveOtherBottom - tank.position, normal);
                                // Normalizing a zero vector gives NaN components in XNA. The guard
                                // leaves the vector at zero instead, so the added velocity is also
                                // zero.
                                if (changedVel != Vector2.Zero)
                                {
                                    changedVel.Normalize();
                                }
                                other.velocity += changedVel * minimumCollisionSpeed;
                                other.position += normal * 2;
                                other.tankstate = TankState.falling;
                                other.interuptDashIfCharging();

                            }
                            else
                            {

                                // Any other state (flying, falling, hurling, and so on) is pushed
                                // along the unit vector from the shielded tank to the hit tank.
                                Vector2 posDiff = other.position - tank.position;
                                if (!posDiff.Equals(Vector2.Zero))
                                {
                                    posDiff.Normalize();
                                }
                                if (other.isRolling)
                                {
                                    // A rolling tank's speed is raised by 30% before it is
                                    // redirected.
                                    other.velocity *= 1.3f;
                                }
                                // A dot product of zero or less means the airborne tank is moving
                                // toward the shield, so its velocity is mirrored off the bubble.
                                // In every other case the velocity is replaced by the unit push
                                // direction.
                                if ((other.tankstate == TankState.flying || other.tankstate == TankState.falling) && Vector2.Dot(posDiff, other.velocity) <= 0)
                                {
                                    other.velocity = Vector2.Reflect(other.velocity, posDiff);
                                }
                                else
                                {
                                    other.velocity = posDiff;
                                }

                                // Hurling tanks keep their full speed. Every other state is cut to
                                // 75%, so a unit push becomes 0.75 and is then lifted to the
                                // minimum below.
                                if (other.tankstate == TankState.hurling)
                                {
                                    other.velocity *= 1.0f;
                                }
                                else
                                {
                                    other.velocity *= 0.75f;
                                }
                                //ensuring minimum collision speed
                                if (other.velocity.Length() < minimumCollisionSpeed)
                                {
                                    Vector2 ve = other.velocity;
                                    if (ve != Vector2.Zero)
                                    {
                                        ve.Normalize();
                                    }
                                    other.velocity = ve * minimumCollisionSpeed;
                                }

                                // When both tanks are shielded, the shielded tank bounces too. Its
                                // own entry for the other tank is cleared, so the mirrored contact
                                // from the other side does not bounce it a second time.
                                if (other.shieldOn)
                                {
                                    tank.velocity = Vector2.Reflect(tank.velocity, posDiff);
                                    if (tank.velocity.Length() < minimumCollisionSpeed)
                                    {
                                        Vector2 ve = tank.velocity;
                                        if (ve != Vector2.Zero)
                                        {
                                            ve.Normalize();
                                        }
                                        tank.velocity = ve * minimumCollisionSpeed;
                                    }

                                    tank.startVibration(0.825f, .300f);
                                    tank.collisionApplicability[other.tankPos] = false;
                                    tank.interuptDashIfCharging();
                                }
                                else if (other.tankstate == TankState.flying)
                                {
                                    // The state is read again after knockOutOfSky, so
                                    // stopAllJetpackNoises gets true only if the tank is still
                                    // flying after that call.
                                    other.knockOutOfSky();
                                    if (other.tankstate == TankState.flying)
                                    {
                                        other.stopAllJetpackNoises(true);
                                    }
                                    else
                                    {
                                        other.stopAllJetpackNoises(false);
                                    }
                                }
                                else if (other.tankstate == TankState.hurling)
                                {
                                    // A shield stopping a hurling tank is logged as a replay
                                    // highlight.
                                    Game1.addInterestingEventToReplay(0.65f);
                                }
                                // An unshielded tank also picks up the shielded tank's velocity,
                                // so the shielded tank carries the hit through.
                                if (!other.shieldOn)
                                {
                                    other.velocity += tank.velocity;
                                }
                                // This reads the state after the changes above. If the tank is now
                                // on the ground, its movement input is locked by restarting
                                // moveDisableTimer.
                                if (other.tankstate == TankState.normal)
                                {
                                    other.moveDisableTimer.reset();
                                    other.moveDisableTimer.start();
                                }
                            }
                        }
                        else if (other.tankstate == TankState.normal)
                        {
                            
                            Vector2 posDiff = other.position - tank.position;
                            float distSqrd = posDiff.LengthSquared();
                            // The proximity factor falls from 1 at zero distance to 0 at a
                            // distance of 20 (20² = 400). pushScale then maps it into 0.6..1.0, so a tank
                            // touching the shield gets 0.8 * 1.0 of sideways push and one at the
                            // edge gets 0.8 * 0.6.
                            float proximity = 1 - distSqrd / 400.0f;


                            // Example: a distance of 10 gives distSqrd 100, so proximity is 0.75
                            // and pushScale is 0.9. The tank then gains 0.9 times 0.8, which is
                            // 0.72 along the tangent, every frame it stays inside.
                            proximity = MathHelper.Clamp(proximity, 0 , 1);
                            float pushScale = 0.6f + proximity * 0.4f;

                            Vector2 reflectPosDiff;
                            // The land normal is rotated a quarter turn one way or the other,
                            // depending on which side of the shielded tank the other tank is on,
                            // so the push points along the ground away from it.
                            if (posDiff.X > 0)
                            {
                                reflectPosDiff = new Vector2(-normal.Y, normal.X);
                            }
                            else
                            {
                                reflectPosDiff = new Vector2(normal.Y, -normal.X);
                            }

                            float mag = 0.8f;

                            if (reflectPosDiff != Vector2.Zero)
                            {
                                reflectPosDiff.Normalize();
                            }


                            other.velocity += reflectPosDiff * pushScale * mag;
                            other.moveDisableTimer.reset();
                            other.moveDisableTimer.start();

                        }

                    }
                    else if (!tank.shieldOn && standardCollision && other.tankstate == TankState.hurling && ((!NetworkMgr.IsNetworkGame) || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                    {
                        // Two hurling tanks that collide both explode. This block handles the
                        // rammed tank, and the code after it handles the hurler.
                        if (tank.tankstate == TankState.hurling)
                        {
                            Game1.theGame.makeCrater(CraterSize.medium, tank.position, true, tank, false, true, -1);
                            checkMinesOnExplosion(true, other, CraterSize.medium);
                            // The same gate appears throughout the file. Tanks react to the blast
                            // in a local game, or on any node unless
                            // ONLY_CHECK_TANK_ON_EXPLOSION_HOST limits that to the host.
                            if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                            {
                                for (int i = 0; i < tanks.Length; i++)
                                {
                                    // Every tank, including the exploding one, reacts to the
                                    // blast. Only the exploding tank itself counts as a direct
                                    // hit.
                                    bool directHit = tanks[i] == tank;
                                    tanks[i].checkTankOnExpolosion(tank, CraterSize.medium, directHit, tank.tankPos);
                                }
                            }
                            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                            {
                                NetworkMgr.host_send_gameScreen_command_tankDeath(tank);
                            }
                            // isOnScreen checks the fixed 1600 by 900 area, so a blast outside it
                            // adds no replay interest.
                            if (isOnScreen(tank.position))
                            {
                                Game1.addInterestingEventToReplay(0.7f);
                            }
                            tank.Dead = true;
                            tank.KnockedDown = false;

                        }

                        // The hurling tank always explodes at its own position and dies, whatever
                        // the rammed tank was doing.
                        Game1.theGame.makeCrater(CraterSize.medium, other.position, true, other, false, true, -1);
                        checkMinesOnExplosion(true, other, CraterSize.medium);

                        if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                        {
                            for (int i = 0; i < tanks.Length; i++)
                            {
                                bool directHit = tanks[i] == tank;
                                tanks[i].checkTankOnExpolosion(other, CraterSize.medium, directHit, other.tankPos);
                            }
                        }
                        if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                        {
                            NetworkMgr.host_send_gameScreen_command_tankDeath(other);
                        }

                        if (isOnScreen(other.position))
                        {
                            Game1.addInterestingEventToReplay(0.7f);
                        }
                        other.Dead = true;
                        other.KnockedDown = false;
                        // A flying rammed tank that survived the blast is knocked down.
                        if (tank.tankstate == TankState.flying)
                        {
                            tank.knockOutOfSky();
                        }
                        SoundMgr.playCrowd(CrowdEvent.hurl_collide, 1.0f, other);
                    }
                    // Reached in every branch. Once the shield is off or the bubble no longer
                    // touches, the other tank is armed again for the next full deflection.
                    if (!tank.shieldOn || !bubbleCollision)
                    {
                        other.collisionApplicability[tank.tankPos] = true;
                    }
                }
            }

        }

        /// <summary>
        /// Tests one living tank against every active projectile in all six projectile lists. A
        /// shield bubble with a fixed radius of 20 deflects projectiles. Without a shield,
        /// bounding-sphere contact makes the projectile explode as a direct hit. Apart from that,
        /// projectiles fired by someone else are tracked inside a wider sphere so that a near miss
        /// can be announced.
        /// </summary>
        public void checkTankProj(TankSprite tank)
        {
            List<List<Sprite>> projectileLists = getAllProjectileLists();
            if (!tank.Dead)
            {

                foreach (List<Sprite> projectiles in projectileLists)
                {
                    // The foreach casts each Sprite to ProjectileSprite, so anything else placed
                    // in these lists throws InvalidCastException.
                    foreach (ProjectileSprite ball in projectiles)
                    {

                        if(ball.active)
                        {
                            CollisionPair pair = new CollisionPair(tank, ball);
                                if (collChecksDone.Contains(pair))
                                {
                                    continue;
                                }

                                collChecksDone.Add(pair);
                                // This sphere is 2.5 times the tank's bounding radius. It is used
                                // only for near-miss tracking, not for deflection.
                                BoundingSphere tankShieldSphere = new BoundingSphere(tank.boundingSphere.Center, tank.boundingSphere.Radius * 2.5f);


                                // The deflection bubble has a fixed radius of 20 here, unlike the
                                // tank-against-tank bubble, which scales with shieldScale.
                                bool bubbleCollision = ball.boundingSphere.Intersects(new BoundingSphere(new Vector3(tank.position.X, tank.position.Y, 0), 20));

                                // In a network game, a projectile whose recentlyBouncedTimer is
                                // still running is not deflected again. Offline this is always
                                // true.
                                bool notRecentBounce = !NetworkMgr.IsNetworkGame || !ball.recentlyBouncedTimer.isRunning;


                                bool collisionApplicability = ball.collisionApplicability[tank.tankPos];

                                if (tank.shieldOn && bubbleCollision && notRecentBounce)
                                {

                                    // First frame of contact: log the block, play the sounds, mark
                                    // the shield as hit, restart the bounce timer, then redirect
                                    // the projectile.
                                    if (collisionApplicability)
                                    {
                                        ball.collisionApplicability[tank.tankPos] = false;
                                        Game1.addInterestingEventToReplay(0.55f);
                                        SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.shieldDeflect, (int)tank.position.X, tank, true);
                                        SoundMgr.playCrowd(CrowdEvent.block_proj, 1.0f, tank, ball);
                                        tank.shieldBeenHit = true;
                                        ball.recentlyBouncedTimer.reset();
                                        ball.recentlyBouncedTimer.start();
                                        // A nuke only adds extra replay interest here. It then
                                        // falls through to the general reflection below like any
                                        // other non-mine projectile.
                                        if (ball.projectileType == ProjectileType.nuke)
                                        {
                                            //handles nuke bounce
                                            Game1.addInterestingEventToReplay(0.6f);
                                        }
                                        else if (ball is MissileProjectileSprite)
                                        {

                                            // The missile loses its guidance and sounds, and is
                                            // nudged 2 units along its current heading before it
                                            // is reflected.
                                            MissileProjectileSprite missile = (MissileProjectileSprite)ball;

                                            missile.removeControl();
                                            Vector2 exra = missile.velocity;
                                            if (!exra.Equals(Vector2.Zero))
                                            {
                                                exra.Normalize();
                                            }
                                            missile.position += exra * 2; //move missile a bit away from tank for nicer bounce pattern. also reduces risk of re-collision on shield side-hit.
                                            SoundMgr.stopSpriteSounds(missile, false);
                                        }

                                        // A mine resting on the ground is thrown off the land
                                        // normal instead of being mirrored off the bubble.
                                        if (ball is MineProjectileSprite && ((MineProjectileSprite)ball).Settled)
                                        {
                                            bounceMineOffLandNorm(tank, ball);
                                        }
                                        else
                                        {

                                            // The old velocity and position are kept so the mine
                                            // fallback below can undo the reflection.
                                            Vector2 oldBallVel = ball.velocity;
                                            Vector2 oldBallPos = ball.position;


                                            ball.boundingSphere = (new BoundingSphere(new Vector3(ball.position.X, ball.position.Y, 0), ball.boundingSphere.Radius));

                                            Vector2 posDiff = ball.position - tank.position;
                                            if (!posDiff.Equals(Vector2.Zero))
                                            {
                                                posDiff.Normalize();
                                            }
                                            // The velocity is mirrored about the unit vector from
                                            // the tank to the projectile, which bounces it off the
                                            // bubble surface.
                                            ball.velocity = Vector2.Reflect(ball.velocity, posDiff);

                                            if (!(ball is MissileProjectileSprite))
                                            {
                                                // Non-missiles keep a random 65% to 94% of their
                                                // speed. NextDouble is in [0, 1), so the factor is
                                                // in [0.65, 0.94).
                                                float speedFactor = ((float)Game1.random.NextDouble() * 0.29f + 0.65f);
                                                ball.velocity *= speedFactor;
                                            }



                                            // Example: a speed of 3 scaled by 0.65 gives 1.95,
                                            // which is below 2.1, so it is set to 2.1 in the same
                                            // direction. The tank's velocity is added afterwards,
                                            // so the final speed can still fall below 2.1.
                                            if (ball.velocity.Length() < 2.1f)
                                            {
                                                Vector2 minVel = ball.velocity;
                                                if (minVel != Vector2.Zero)
                                                {
                                                    minVel.Normalize();
                                                }
                                                ball.velocity = minVel * 2.1f;
                                            }

                                            ball.velocity += tank.velocity;

                                            // The projectile is moved one step immediately, which
                                            // takes it away from the bubble before the next test.
                                            ball.position += ball.velocity * 1.0f;



                                            // Check for idiot case
                                            Vector2 extraBallPos = ball.position + ball.velocity;
                                            // For a mine, if the next step would be inside the
                                            // landscape without enough room, the reflection is
                                            // undone and the land-normal bounce is used instead.
                                            if (ball is MineProjectileSprite && Game1.isInsideLandscape(extraBallPos) && !Game1.theGame.hasEnoughSpace(extraBallPos, 10, 0.15f))
                                            {

                                                ball.velocity = oldBallVel;
                                                ball.position = oldBallPos;
                                                bounceMineOffLandNorm(tank, ball);


                                            }



                                        }

                                    }
                                    else
                                    {


                                        // Later frames of contact push the projectile out by one
                                        // unit of speed per frame, and a mine is no longer
                                        // settled.
                                        Vector2 posDiff = ball.position - tank.position;
                                        if (posDiff != Vector2.Zero)
                                        {
                                            posDiff.Normalize();
                                        }
                                        ball.velocity += posDiff;

                                        if (ball is MineProjectileSprite)
                                        {

                                            // problem 'sick' solution
                                            ((MineProjectileSprite)ball).Settled = false;
                                        }


                                    }
                                }


                                else if (!tank.shieldOn && tank.boundingSphere.Intersects(ball.boundingSphere))
                                {
                                    // Direct hit: the projectile stops at once, and the rest of
                                    // this block applies the explosion to tanks, mines and nuke
                                    // effects.
                                    ball.setInactive(true);
                                    if (NetworkMgr.IsNetworkGame)
                                    {
                                        // In a network game, only a client that owns the
                                        // projectile reports the hit. The last flag is false for
                                        // missiles and true for every other type. Ownership is
                                        // then set to the host locally.
                                        if (NetworkMgr.NetMap.NodeType == NodeType.CLIENT && NetworkMgr.isProjLocal(ball))
                                        {
                                            if (ball.projectileType == ProjectileType.missile)
                                            {
                                                NetworkMgr.p2p_gameScreen_command_directHit(ball, tank.tankPos, false);
                                            }
                                            else
                                            {
                                                NetworkMgr.p2p_gameScreen_command_directHit(ball, tank.tankPos, true);
                                            }
                                            ball.nodeOwner = NodeType.HOST;
                                        }
                                    }
                                    craters.Add(new Crater(ball, ball.drawPosition, ball.craterSize));
                                    Game1.removeStuffOnDeleteListFLAG = true;

                                    if (tank.tankstate == TankState.flying)
                                    {
                                        tank.knockOutOfSky();
                                    }

                                    if (tank.tankstate == TankState.flying)
                                    {
                                        tank.stopAllJetpackNoises(true);
                                    }
                                    else
                                    {
                                        tank.stopAllJetpackNoises(false);
                                    }

                                    // A rolling tank takes part of the projectile's velocity,
                                    // depending on crater size, and large craters add nothing.
                                    // Example: a medium projectile moving at (4, 0) adds (2.24,
                                    // 0). Sizes not listed use 0.5.
                                    if (tank.isRolling && ball.craterSize != CraterSize.large)
                                    {
                                        Vector2 velocityRoll = ball.velocity;
                                        float rollInheritFactor = 0.5f;
                                        switch (ball.craterSize)
                                        {
                                            case CraterSize.tiny:
                                                rollInheritFactor = 0.3f;
                                                break;
                                            case CraterSize.small:
                                                rollInheritFactor = 0.4f;
                                                break;
                                            case CraterSize.smallish:
                                                rollInheritFactor = 0.48f;
                                                break;
                                            case CraterSize.medium:
                                                rollInheritFactor = 0.56f;
                                                break;
                                        }
                                        tank.velocity += velocityRoll * rollInheritFactor;
                                    }

                                    if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                                    {
                                        foreach (TankSprite t in Game1.tanks)
                                        {
                                            // Only the tank that was hit counts as a direct hit.
                                            // All explosion checks are credited to the
                                            // projectile's owner.
                                            if (t.tankPos == tank.tankPos)
                                            {
                                                t.checkTankOnExpolosion(ball, ball.craterSize, true, ball.playerPos);
                                            }
                                            else
                                            {
                                                t.checkTankOnExpolosion(ball, ball.craterSize, false, ball.playerPos);
                                            }
                                        }
                                    }

                                    checkMinesOnExplosion(true, ball, ball.craterSize);

                                    if (ball.projectileType == ProjectileType.nuke)
                                    {

                                        doNukeEffects(ball.position);
                                        checkForProjsWithinNukeRadius(ball, Game1.tanks, Game1.theGame.mines);
                                    }

                                }
                                else if (!bubbleCollision)
                                {
                                    ball.collisionApplicability[tank.tankPos] = true;
                                }
                                // Near-miss tracking runs only for projectiles still active after
                                // the checks above and not fired by this tank.
                                if (ball.active && ball.playerPos != tank.tankPos)
                                {

                                    if (tankShieldSphere.Intersects(ball.boundingSphere))
                                    {
                                        tank.nearProj = ball;
                                        // Settled mines stay nearProj without adding interest. Any
                                        // other projectile inside the wide sphere adds interest
                                        // scaled by its own weight, since the same projectile is
                                        // passed twice.
                                        if (ball.projectileType != ProjectileType.mine || !((MineProjectileSprite)ball).Settled)
                                        {

                                            float projectileIntWeight = getProjIntWeight(ball, ball);
                                            Game1.addInterestingEventToReplay(0.6f * projectileIntWeight);

                                        }
                                    }
                                    else if (tank.nearProj == ball)
                                    {
                                        if (ball.projectileType == ProjectileType.nuke)
                                        {
                                            SoundMgr.playCrowd(CrowdEvent.near_miss, 1.0f, tank, ball);
                                        }
                                        else
                                        {
                                            SoundMgr.playCrowd(CrowdEvent.near_miss, .58f, tank, ball);
                                        }

                                        // to cause a near miss commentary
                                        tank.nearProj = null;
                                    }
                                }
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Tests one projectile against every projectile in all six lists. When they overlap, both
        /// explode. Sibling pieces of the same merv, mine-against-mine, already-tested pairs and,
        /// in network games, pairs where neither projectile is local are all skipped.
        /// </summary>
        public void checkProjProj(ProjectileSprite proj)
        {
            List<List<Sprite>> projectileLists = getAllProjectileLists();
            foreach(List<Sprite> theList in projectileLists)
            {
                if (theList.Count > 0)
                {
                    // Each list holds one type, so the first element decides its type. A mine is
                    // never tested against the mine list.
                    if (!(theList.Count > 0 && ((ProjectileSprite)(theList[0])).projectileType == ProjectileType.mine && proj.projectileType == ProjectileType.mine))
                    {

                        foreach (ProjectileSprite projA in theList)
                        {
                            // Pieces from the same merv are skipped, whether they share a fromMerv
                            // reference or the same clusterMervNetId other than -1.
                            if(!(proj.fromMerv != null && projA.fromMerv != null && proj.fromMerv == projA.fromMerv) && !(proj.clusterMervNetId != -1 && projA.clusterMervNetId != -1 && proj.clusterMervNetId == projA.clusterMervNetId))
                            {

                                CollisionPair pair = new CollisionPair(proj, projA);
                                //when not network game, run normal collisions, when network game run if either is local
                                if (!NetworkMgr.IsNetworkGame || (NetworkMgr.isProjLocal(proj) || NetworkMgr.isProjLocal(projA)))
                                {
                                    if (!collChecksDone.Contains(pair))
                                    {
                                        collChecksDone.Add(pair);
                                        if (projA.active && proj.active && proj != projA && proj.boundingSphere.Intersects(projA.boundingSphere))
                                        {
                                            // A hit involving a plane-laid mine is logged at half
                                            // the interest, 0.325 instead of 0.65, times the
                                            // larger projectile's weight.
                                            if ((proj.projectileType == ProjectileType.mine && isPlaneMine((MineProjectileSprite)proj)) || (projA.projectileType == ProjectileType.mine && isPlaneMine((MineProjectileSprite)projA)))
                                            {
                                                Game1.addInterestingEventToReplay(0.325f * getProjIntWeight(proj, projA));
                                            }
                                            else
                                            {
                                                Game1.addInterestingEventToReplay(0.65f * getProjIntWeight(proj, projA));
                                            }

                                            //send the collision
                                            if (NetworkMgr.IsNetworkGame)
                                            {
                                                // Only a client that owns one of the pair reports
                                                // the collision. The host sends nothing from here.
                                                if (NetworkMgr.NetMap.NodeType == NodeType.CLIENT)
                                                {
                                                    if (NetworkMgr.isProjLocal(proj) || NetworkMgr.isProjLocal(projA))
                                                    {
                                                        NetworkMgr.client_gameScreen_command_collision(proj, projA);
                                                    }
                                                }
                                            }



                                            // Both projectiles leave craters at their draw
                                            // positions and are made inactive before the blast
                                            // effects below.
                                            craters.Add(new Crater(proj, proj.drawPosition, proj.craterSize));
                                            craters.Add(new Crater(projA, projA.drawPosition, projA.craterSize));
                                            proj.setInactive(false);
                                            projA.setInactive(false);

                                            if (proj.projectileType == ProjectileType.nuke)
                                            {

                                                doNukeEffects(proj.position);
                                                checkForProjsWithinNukeRadius(proj, Game1.tanks, Game1.theGame.mines);
                                            }
                                            if (projA.projectileType == ProjectileType.nuke)
                                            {

                                                doNukeEffects(projA.position);
                                                checkForProjsWithinNukeRadius(projA, Game1.tanks, Game1.theGame.mines);
                                            }

                                            // Blasts from projectiles hitting each other never
                                            // count as direct hits on any tank. Each blast is
                                            // credited to its own projectile's owner.
                                            if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                                            {
                                                foreach (TankSprite tank in Game1.tanks)
                                                {
                                                    tank.checkTankOnExpolosion(proj, proj.craterSize, false, proj.playerPos);
                                                    tank.checkTankOnExpolosion(projA, projA.craterSize, false, projA.playerPos);
                                                }
                                            }

                                            checkMinesOnExplosion(true, proj, proj.craterSize);
                                            checkMinesOnExplosion(true, projA, projA.craterSize);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Explodes an active non-mine projectile that touches the landscape. In a network game a
        /// missile is handled only on the node that owns it, while other types are handled on every
        /// node. The effects run in order: crater, nuke interest, tank checks on living tanks, mine
        /// pushes, deactivation, and then the nuke sweep.
        /// </summary>
        public void checkProjLScape(ProjectileSprite projectile)
        {
            bool unused = false;

            //when not network game , run normal collisions. when network game, only run if missile and is local
            bool missileConditions = !NetworkMgr.IsNetworkGame || (projectile.projectileType != ProjectileType.missile || (NetworkMgr.isProjLocal(projectile)));
            if (projectile.active && missileConditions && projectile.projectileType != ProjectileType.mine && Game1.isCollisionWithLandscape(projectile.position, out unused))
            {
                // Despite its name, the out flag is used. When it is true, the projectile is moved
                // to its ground contact point before the crater is placed.
                if (unused)
                {
                    Vector2 groundPos = projectile.getPosGroundCollision();
                    projectile.position = groundPos;
                }
                

                craters.Add(new Crater(projectile, projectile.position, projectile.craterSize));

                if (projectile.projectileType == ProjectileType.nuke)
                {
                    // Nuke impacts add 0.6 interest. This is halved once if any tank has -1 in its
                    // nuke stock slot.
                    float interest = 0.6f;
                    foreach (TankSprite tank in Game1.tanks)
                    {
                        if (tank.weaponsInStock[(int)ProjectileType.nuke] == -1)
                        {
                            interest *= 0.5f;
                            break;
                        }
                    }
                    Game1.addInterestingEventToReplay(interest);
                }

                // Compared with the shared gate, this also lets the owning node run the tank
                // checks for its own missile.
                if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST) || ((projectile.projectileType == ProjectileType.missile) && (NetworkMgr.isProjLocal(projectile)))))
                {
                    foreach (TankSprite tank in Game1.tanks)
                    {
                        if (!tank.Dead)
                        {
                            tank.checkTankOnExpolosion(projectile, projectile.craterSize, false, projectile.playerPos);
                        }
                    }
                }

                checkMinesOnExplosion(true, projectile, projectile.craterSize);

                projectile.setInactive(false);

                if (projectile.projectileType == ProjectileType.nuke)
                {

                    doNukeEffects(projectile.position);
                    checkForProjsWithinNukeRadius(projectile, Game1.tanks, Game1.theGame.mines);
                }

            }
        }
        /// <summary>
        /// Resolves an active projectile hitting the active plane. Only a local game or the host
        /// resolves it. Bombs, large bombs and mines take 2 health from the plane and every other
        /// type takes 4. Both the projectile and the plane position get craters, and the blast then
        /// reaches tanks, mines and, for nukes, the nuke sweep.
        /// </summary>
        public void checkProjPlane(ProjectileSprite projectile)
        {
            Plane plane = Game1.plane;
            if (plane.isActive)
            {
                if (!NetworkMgr.IsNetworkGame || (NetworkMgr.NetMap.NodeType == NodeType.HOST))
                {
                    if (projectile.active && plane.isCollision(projectile))
                    {
                        
                        // Large-crater hits shake every living tank around the impact point. The
                        // host also broadcasts the shake to the other nodes.
                        if (projectile.craterSize == CraterSize.large)
                        {
                            foreach (TankSprite tank in Game1.tanks)
                            {
                                if (!tank.Dead)
                                {
                                    tank.startVibration_nuke(projectile.position);    
                                }

                            }
                            if (NetworkMgr.IsNetworkGame)
                            {
                                NetworkMgr.host_send_gameScreen_command_vibration(null , 1.0f, 2.0f, projectile.position);
                            }
                        }
                        if (projectile.projectileType == ProjectileType.bomb)
                        {
                            plane.health -= 2;
                        }
                        else if (projectile.projectileType == ProjectileType.largeBomb)
                        {
                            plane.health -= 2;
                        }
                        else if (projectile.projectileType == ProjectileType.mine)
                        {
                            plane.health -= 2;
                        }
                        else
                        {
                            plane.health -= 4;
                        }

                        // The last player to hit the plane is the owner of this projectile.
                        Game1.plane.setLastPlayerToHitPlane(projectile.playerPos);

                        craters.Add(new Crater(projectile, projectile.drawPosition, projectile.craterSize));
                        craters.Add(new Crater(null, plane.position, CraterSize.medium));
                        projectile.setInactive(false);
                        if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                        {
                            foreach (TankSprite tank in Game1.tanks)
                            {

                                tank.checkTankOnExpolosion(projectile, projectile.craterSize, false, projectile.playerPos);

                            }
                        }
                        checkMinesOnExplosion(true, projectile, projectile.craterSize);

                        if (projectile.projectileType == ProjectileType.nuke)
                        {

                            doNukeEffects(projectile.position);
                            checkForProjsWithinNukeRadius(projectile, Game1.tanks, Game1.theGame.mines);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A living tank that touches the active plane loses 100 health and is knocked out of the
        /// sky, and the plane is deactivated at once. The host, or a local game, then creates the
        /// explosion, the crowd reaction, the tank blast checks and the dropped contents. A client
        /// applies only the blast to the colliding tank and sends the event to the host.
        /// </summary>
        public void checkTankPlane(TankSprite tank)
        {
            if (Game1.plane.isActive && !tank.Dead && Game1.plane.isCollision(tank))
            {
                if (tank.tankstate == TankState.flying)
                {
                    tank.stopAllJetpackNoises(true);
                }
                else
                {
                    tank.stopAllJetpackNoises(false);
                }
                if (tank.tankstate == TankState.flying)
                {
                    tank.knockOutOfSky();
                }
                Game1.plane.setInactive();
                tank.health -= 100;
                tank.startVibration(0.9f, 0.45f);
                if (!NetworkMgr.IsNetworkGame || (NetworkMgr.NetMap.NodeType == NodeType.HOST))
                {
                    checkMinesOnExplosion(false, Game1.plane, CraterSize.medium);

                    craters.Add(new Crater(null, Game1.plane.position, CraterSize.medium));

                    SoundMgr.playCrowd(CrowdEvent.plane_fucked, 1.0f, tank);
                    // Two separate interest events are logged for the same crash.
                    Game1.addInterestingEventToReplay(0.65f);
                    Game1.addInterestingEventToReplay(0.5f);

                    if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                    {
                        foreach (TankSprite t in Game1.tanks)
                        {
                            if (t.tankPos == tank.tankPos)
                            {
                                // Only the colliding tank counts as a direct hit. The blast is
                                // credited to that tank's tankPos.
                                t.checkTankOnExpolosion(Game1.plane, CraterSize.medium, true, tank.tankPos);
                            }
                            else
                            {
                                t.checkTankOnExpolosion(Game1.plane, CraterSize.medium, false, tank.tankPos);
                            }
                        }
                    }

                    // drop the plane's contents into the environment
                    Game1.theGame.planeDropsContentsOnExplosion(tank.tankPos , null);
                }
                else
                {
                    tank.checkTankOnExpolosion(Game1.plane, CraterSize.medium, true, tank.tankPos);
                    NetworkMgr.client_gameScreen_command_planefuck(tank);
                }
            }
        }
        /// <summary>
        /// Destroys a crate hit by an active projectile this node may handle. A nuke breaks the
        /// crate with no push and no spawned contents. Any other projectile pushes the debris by
        /// 40% of its velocity, and the host rolls the crate's contents. Both objects are then
        /// deactivated and queued on deleteList, unless the crate is portalling. Spawned
        /// projectiles are queued on addList after the loop.
        /// </summary>
        public void checkProjAgainstCrates(ProjectileSprite projectile)
        {
            List<ProjectileSprite> newProjs = new List<ProjectileSprite>();
            foreach (Crate crate in Game1.theGame.crates)
            {
                if (crate.IsActive && crate.isInThisDimention)
                {
                    if (!NetworkMgr.IsNetworkGame || NetworkMgr.isProjLocal(projectile))
                    {
                        if (projectile.active && projectile.boundingSphere.Intersects(crate.boundingSphere))
                        {
                            if (projectile.projectileType == ProjectileType.nuke)
                            {
                                doNukeEffects(projectile.position);
                                Game1.theGame.crateDestroyEffect(crate, false, false, Vector2.Zero);
                                // A client reports crate destruction only for projectiles it owns.
                                // The arguments match the local crateDestroyEffect call.
                                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT && NetworkMgr.isProjLocal(projectile))
                                {
                                    NetworkMgr.client_gameScreen_command_crateDestroy(projectile, crate, false, false, Vector2.Zero);
                                }
                            }
                            else
                            {
                                if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                                {
                                    // The list is replaced, not extended, so it holds the contents
                                    // of the last crate the host destroyed in this call.
                                    newProjs = doCrateDestroyStuff(crate);
                                }
                                Game1.theGame.crateDestroyEffect(crate, false, true, projectile.velocity * 0.4f);
                                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT && NetworkMgr.isProjLocal(projectile))
                                {
                                    NetworkMgr.client_gameScreen_command_crateDestroy(projectile, crate, false, true, projectile.velocity * 0.4f);
                                }
                            }

                            Game1.addInterestingEventToReplay(0.35f);


                            if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                            {
                                foreach (TankSprite tank in Game1.tanks)
                                {
                                    tank.checkTankOnExpolosion(projectile, projectile.craterSize, false, projectile.playerPos);
                                }
                            }

                            projectile.setInactive(false);
                            crate.setInactive();
                            craters.Add(new Crater(projectile, projectile.drawPosition, projectile.craterSize));
                            checkMinesOnExplosion(true, projectile, projectile.craterSize);
                            // The crate also pushes mines from its own position with a medium
                            // blast.
                            checkMinesOnExplosion(true, crate, CraterSize.medium);
                            Game1.deleteList.Add(projectile);
                            Game1.removeStuffOnDeleteListFLAG = true;
                            if (!crate.isPortalling)
                            { //if crate is not portalling, it should be marked for deletion.
                                Game1.deleteList.Add(crate);
                            }
                            if (projectile.projectileType == ProjectileType.nuke)
                            {
                                checkForProjsWithinNukeRadius(projectile, Game1.tanks, Game1.theGame.mines);
                            }
                        }
                        // This is checked after the hit handling, so the loop ends once the crate
                        // just hit reports inactive.
                        if (!crate.IsActive)
                        {
                            break;
                        }
                    }
                }
            }
            foreach (ProjectileSprite proje in newProjs)
            {
                Game1.addList.Add(proje);
            }
        }
        /// <summary>
        /// Applies every EMP in the list to all mines, crates, missiles, mervs and tanks. No
        /// position is used, so each EMP reaches everything regardless of distance, and with two
        /// EMPs the effects run twice. Each mine's detonation timer is set to a random time in [1,
        /// 9). Crates lose their jetpacks, missiles lose guidance and mervs are deactivated. Each
        /// tank loses 0.235 energy and is knocked off any jump or out of the sky.
        /// </summary>
        public void checkEMPAgainstStuff(List <EMP> EMPs, List<Sprite> mines, List<Sprite> missiles, List<Sprite> mervs, TankSprite[] tanks)
        {
            foreach (EMP emp in EMPs)
            {
                foreach (Sprite s in mines)
                {
                    MineProjectileSprite mine = (MineProjectileSprite)s;
                    mine.mineDetonationTimer.currentTime = (Game1.random.NextDouble() * (8.0)) + 1.0;
                }
                foreach (Sprite s in Game1.theGame.crates) 
                {
                    Crate crate = (Crate)s;
                    crate.jetpackOperational = false;
                }

                foreach (Sprite s in missiles)
                {
                    MissileProjectileSprite missile = (MissileProjectileSprite)s;
                    missile.removeControl();
                }

                foreach (Sprite merv in mervs)
                {
                    ProjectileSprite mervSprite = (ProjectileSprite)merv;
                    mervSprite.mervDeactivated = true;
                }


                foreach (TankSprite tank in tanks)
                {
                    // Energy above zero drops by 0.235 and can go below zero, for example 0.1
                    // becomes -0.135. A value at or below zero is set to 0.
                    if (tank.energy > 0)
                    {
                        tank.energy -= .235f;
                    }
                    else
                    {
                        tank.energy = 0;
                    }
                    tank.knockOffJump();

                    if (!tank.Dead && tank.tankstate == TankState.flying)
                    {
                        tank.knockOutOfSky();
                    }
                }


                // An active, on-screen plane that is not already crashing has its sounds stopped
                // and its health set to 2. The EMP's owner is recorded as the last hitter, and
                // that owner's hitsGainedFromKilledPlanesMines is reset to 0.
                if (Game1.plane.isActive && Game1.plane.planeState != PlaneState.Crashing && Game1.isOnScreen(Game1.plane.position))
                {
                    SoundMgr.WavExecMgr.stopAllSpriteSounds(Game1.plane, false);
                    Game1.plane.health = 2;
                    Game1.plane.setLastPlayerToHitPlane(emp.firedBy.tankPos);
                    emp.firedBy.hitsGainedFromKilledPlanesMines = 0;
                }
            }
        }
        /// <summary>
        /// Applies every sonic wave with a nonzero radius to tanks, the plane, crates and
        /// projectiles. Each wave has a ring from minDistanceAffectedSqrd out to radiusSqrd, and an
        /// outer limit of twice the radius. Grounded tanks and settled mines facing the wave are
        /// thrown along a mirrored direction. Other hit sprites get the timed shockwave push. The
        /// host, or a local game, also destroys the plane and crates inside the ring, and their
        /// spilled contents are added after all waves.
        /// </summary>
        public void checkSonicWavesAgainstStuff(List<SonicWave> SonicWaves, Plane plane, List<List<Sprite>> projArrays, TankSprite[] tanks, List<Sprite> mines, GameTime gameTime)
        {
            List<ProjectileSprite> newProjs = new List<ProjectileSprite>();
            foreach(SonicWave wave in SonicWaves)
            {
                if (wave.radius != 0)
                {
                    // Example: a radius of 100 gives radiusSqrd 10000, an outer limit of 200
                    // squared, which is 40000, and an inner cut of 55 squared, which is 3025. A
                    // radius of 45 or less has no inner cut.
                    float radiusSqrd = wave.radius * wave.radius;
                    float maxDistanceAffectedSqrd = (float)Math.Pow(wave.radius * 2, 2);
                    float minDistanceAffectedSqrd = (wave.radius > 45) ? (float)Math.Pow(wave.radius - 45, 2) : 0;
                    foreach(TankSprite tank in Game1.tanks)
                    {
                        float distSqrd = Vector2.DistanceSquared(tank.position, wave.position);
                        // The firing tank and dead or knocked-down tanks are never affected.
                        if (wave.firedBy != tank.tankPos && !tank.Dead && !tank.KnockedDown && wave.isSpriteHit(tank, distSqrd, maxDistanceAffectedSqrd, minDistanceAffectedSqrd))
                        {
                            tank.knockOffJump();
                            tank.interuptDashIfCharging();
                            Vector2 posDiff = tank.position - wave.position;
                            Vector2 normTank = Game1.getLandNormal(tank.position);
                            // A grounded tank whose land normal points no more than slightly along
                            // the direction away from the wave is thrown instead of pushed.
                            if (tank.tankstate == TankState.normal && Vector2.Dot(normTank, posDiff) <= 0.1f)
                            {
                                /*
                                 * Tank is on ground and the wave is in front of the tank facing away from the ground normal.
                                 * This will best be handled by throwing the tank across the landscape, with an angle almost equal to the ground normal.
                                 * 
                                 * Implementation: Get angle of throw based on wave-Tank direction and ground normal to tank.
                                 *                 Apply to tank:
                                 *                 Reflect the wave direction about the land normal, add part of the normal and scale by the wave force.
                                 */

                                if (wave.isSpriteHit(tank, distSqrd, radiusSqrd, minDistanceAffectedSqrd) && posDiff != Vector2.Zero)
                                {
                                    Vector2 direction = Vector2.Normalize(posDiff);

                                    float dist = posDiff.LengthSquared();
                                    float falloffStartSqrd = (float)Math.Pow(wave.radius, 2);
                                    float falloffEndSqrd = (wave.radius > 200) ? (float)Math.Pow(wave.radius - 45, 2) : 0;
                                    // Force falls with the wave's size, not with the tank's
                                    // distance. A radius of 100 gives 7 × (1 − 10000/1000000) =
                                    // 6.93, and a radius of 1000 or more gives 0.
                                    float force = 7 * MathHelper.Clamp(1 - (falloffStartSqrd / 1000000), 0, 1);

                                    wave.registerAsInvulnerable(tank);
                                    // The throw is the wave direction mirrored about the land
                                    // normal, plus a sixth of the normal. Each component is then
                                    // scaled by a random 0.8 to 1.2, and movement input is locked.
                                    tank.velocity = ((normTank / 6) + Vector2.Reflect(direction, normTank)) * force;
                                    tank.velocity.X *= (float)Game1.random.NextDouble() * 0.4f + 0.8f;
                                    tank.velocity.Y *= (float)Game1.random.NextDouble() * 0.4f + 0.8f;

                                    tank.moveDisableTimer.reset();
                                    tank.moveDisableTimer.start();

                                    tank.commandMoveDirection = Vector2.Zero;
                                }
                            }
                            else
                            {
                                addShockwaveForceToSprite(wave, tank);
                                wave.registerHit(tank);
                            }
                        }
                    }
                    if(!NetworkMgr.IsNetworkGame || (NetworkMgr.NetMap.NodeType == NodeType.HOST))
                    {
                        float distSqrdPlane = Vector2.DistanceSquared(plane.position, wave.position);
                        // A plane inside the ring is credited to the wave's owner, exploded, made
                        // to drop its contents and deactivated.
                        if (plane.isActive && distSqrdPlane < radiusSqrd && distSqrdPlane > minDistanceAffectedSqrd)
                        {
                            plane.setLastPlayerToHitPlane(wave.firedBy);
                            Game1.theGame.makeCrater(CraterSize.medium, plane.position, true, null, false, true, -1);
                            Game1.theGame.planeDropsContentsOnExplosion(plane.getLastPlayerToHitPlane(), wave);
                            plane.setInactive();

                            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.mediumHit, plane.position.X, plane, true);
                        }
                    }
                    if (!NetworkMgr.IsNetworkGame || (NetworkMgr.NetMap.NodeType == NodeType.HOST))
                    {
                        foreach (Crate crate in Game1.theGame.crates)
                        {
                            float distSqrd = Vector2.DistanceSquared(crate.position, wave.position);
                            if (crate.IsActive && crate.isInThisDimention && distSqrd < radiusSqrd && distSqrd > minDistanceAffectedSqrd)
                            {

                                crate.setInactive();
                                if (!crate.isPortalling)
                                { //if crate is not portalling, it should be marked for deletion.
                                    Game1.deleteList.Add(crate);
                                    Game1.removeStuffOnDeleteListFLAG = true;
                                }

                                Vector2 posDiff = crate.position - wave.position;
                                Vector2 direction = Vector2.Normalize(posDiff);

                                float dist = posDiff.LengthSquared();
                                float falloffStartSqrd = (float)Math.Pow(wave.radius, 2);
                                float falloffEndSqrd = (wave.radius > 200) ? (float)Math.Pow(wave.radius - 45, 2) : 0;
                                // Crate debris uses the same size-based falloff with a peak of 10.
                                // The contents are added to newProjs instead of being spawned
                                // here.
                                float force = 10 * MathHelper.Clamp(1 - (falloffStartSqrd / 1000000), 0, 1);

                                Game1.theGame.crateDestroyEffect(crate, false, true, direction * force);
                                newProjs.AddRange(doCrateDestroyStuff(crate));
                                SoundMgr.slidingPlaySound(SoundEffectType.BreakingWood, crate.position.X);
                            }
                        }
                    }
                    foreach (List<Sprite> projArray in projArrays)
                    {
                        foreach (ProjectileSprite projectile in projArray)
                        {
                            float distSqrd = Vector2.DistanceSquared(projectile.position, wave.position);
                            MineProjectileSprite mine = projectile as MineProjectileSprite;
                            // Every settled mine not exactly at the wave's centre becomes
                            // unsettled, even if the wave does not reach it.
                            if (mine != null && mine.Settled)
                            {
                                Vector2 posDiff = projectile.position - wave.position;
                                Vector2 normProj = Game1.getLandNormal(mine.position);
                                if (posDiff != Vector2.Zero)
                                {
                                    mine.Settled = false;
                                    // A mine on the side facing away from its land normal, and
                                    // inside the ring, is thrown like a grounded tank, with a
                                    // third of the normal and a peak force of 9.
                                    if (Vector2.Dot(normProj, posDiff) <= 0)
                                    {
                                        
                                        if (wave.isSpriteHit(projectile, distSqrd, radiusSqrd, minDistanceAffectedSqrd))
                                        { 
                                            Vector2 direction = Vector2.Normalize(posDiff);

                                            float dist = posDiff.LengthSquared();
                                            float falloffStartSqrd = (float)Math.Pow(wave.radius, 2);
                                            float falloffEndSqrd = (wave.radius > 200) ? (float)Math.Pow(wave.radius - 45, 2) : 0;
                                            float force = 9 * MathHelper.Clamp(1 - (falloffStartSqrd / 1000000), 0, 1);

                                            wave.registerAsInvulnerable(mine);

                                            mine.velocity = ((normProj / 3) + Vector2.Reflect(direction, normProj)) * force;
                                            mine.velocity.X *= (float)Game1.random.NextDouble() * 0.4f + 0.8f;
                                            mine.velocity.Y *= (float)Game1.random.NextDouble() * 0.4f + 0.8f;
                                        }
                                    }
                                    else if (wave.isSpriteHit(projectile, distSqrd, maxDistanceAffectedSqrd, minDistanceAffectedSqrd))
                                    {
                                        mine.velocity += 1.5f * normProj; 
                                        addShockwaveForceToSprite(wave, projectile);
                                        wave.registerHit(projectile);
                                    }
                                }
                            }
                            else if (wave.isSpriteHit(projectile, distSqrd, maxDistanceAffectedSqrd, minDistanceAffectedSqrd))
                            {
                                // Any other projectile inside the outer limit gets the timed push,
                                // and a missile also loses guidance.
                                if (projectile is MissileProjectileSprite)
                                {
                                    ((MissileProjectileSprite)projectile).removeControl();
                                }
                                addShockwaveForceToSprite(wave, projectile);
                                wave.registerHit(projectile);
                            }
                        }
                    }
                }
            }

            //Add any new projectiles
            foreach(ProjectileSprite proj in newProjs)
            {
                addNewProjectile(proj);
            }
        }


        /// <summary>
        /// Sweeps everything around an exploding nuke. Local non-nuke projectiles within 150 units
        /// (22500 squared) that are not already on deleteList explode. The plane is destroyed
        /// within 90 units and loses 2 health within 150. Active crates within the two listed
        /// ranges are broken and their contents collected.
        /// </summary>
        public static void checkForProjsWithinNukeRadius(ProjectileSprite nuke, TankSprite[] tanks, List<Sprite> mines)
        {

            List<List<Sprite>> projectileLists = getAllProjectileLists();

            foreach (List<Sprite> projectiles in projectileLists)
            {
                foreach (ProjectileSprite ball in projectiles)
                {
                    if (!NetworkMgr.IsNetworkGame || NetworkMgr.isProjLocal(ball))
                    {
                        if (ball.projectileType != ProjectileType.nuke && nuke != ball && !Game1.deleteList.Contains(ball)
                            && Vector2.DistanceSquared(nuke.position, ball.position) < 22500)
                        {

                            // Craters here pass false as the fourth argument, unlike the
                            // three-argument craters elsewhere.
                            craters.Add(new Crater(ball, ball.drawPosition, ball.craterSize, false));
                            ball.setInactive(false);

                            if (!NetworkMgr.IsNetworkGame || (!NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || (NetworkMgr.NetMap.NodeType == NodeType.HOST)))
                            {
                                foreach (TankSprite tank in tanks)
                                {
                                    tank.checkTankOnExpolosion(ball, ball.craterSize, false, ball.playerPos);
                                }
                            }

                            checkMinesOnExplosion(true, ball, ball.craterSize);

                            if (ball.projectileType == ProjectileType.nuke)
                            {
                                doNukeEffects(ball.position);
                            }
                        }
                    }
                }
            }

            // Only the host or a local game changes the plane's health. A direct kill also makes a
            // medium crater at the plane.
            if (Game1.plane.isActive)
            {

                if (!NetworkMgr.IsNetworkGame || (NetworkMgr.NetMap.NodeType == NodeType.HOST))
                {
                    if (Vector2.Distance(Game1.plane.position, nuke.position) < 90f)
                    {
                        Game1.plane.setLastPlayerToHitPlane(nuke.playerPos);
                        Game1.plane.health = 0;
                        Game1.theGame.makeCrater(CraterSize.medium, Game1.plane.position, true, null, false, true, -1);
                    }
                    else if (Vector2.Distance(Game1.plane.position, nuke.position) < 150f)
                    {
                        Game1.plane.health -= 2;
                    }
                }
            }

            // Crates
            List<ProjectileSprite> newProjs = new List<ProjectileSprite>();
            foreach (Crate crate in Game1.theGame.crates)
            {
                if (crate.IsActive)
                {
                    Vector2 posDiff = nuke.position - crate.position;
                    float distSqrd = posDiff.LengthSquared();
                    //if crate is less than 90 away (30 radius hitbox + 60 for nuke) do crate destroy effect
                    if (distSqrd < Math.Pow(90.00000357627869, 2))
                    {
                        // The contents built by doCrateDestroyStuff are collected here and queued
                        // for adding once every crate has been checked.
                        newProjs.AddRange(doCrateDestroyStuff(crate));//run crate contents effect
                        Game1.theGame.crateDestroyEffect(crate, false, false, Vector2.Zero);//run crate destroy animation
                        crate.setInactive();
                        if (!crate.isPortalling)
                        { //if crate is not portalling, it should be marked for deletion.
                            Game1.deleteList.Add(crate);
                            Game1.removeStuffOnDeleteListFLAG = true;
                        }
                        else
                        {
                            crate.portal.animationRate = 1 + (2 * (1 - distSqrd / 90));
                        }
                    }
                    //else if crate is less than 140 away (do crate destroy effect with force)
                    else if (distSqrd < Math.Pow(140.99999964237213, 2))
                    {
                        newProjs.AddRange(doCrateDestroyStuff(crate));//run crate contents effect
                        if (crate.isInThisDimention)
                        {
                            if (posDiff != Vector2.Zero)
                            {
                                posDiff.Normalize();
                            }
                            Game1.theGame.crateDestroyEffect(crate, false, true, System.Math.Min(1f - distSqrd / 2500, 0) * 4 * posDiff);//run crate destroy animation
                        }
                        else
                        {
                            Game1.theGame.crateDestroyEffect(crate, false, false, Vector2.Zero);
                        }
                        crate.setInactive();
                        if (!crate.isPortalling)
                        { //if crate is not portalling, it should be marked for deletion.
                            Game1.deleteList.Add(crate);
                            Game1.removeStuffOnDeleteListFLAG = true;
                        }
                    }
                }
            }
            // Only the host or a local game spawns crate contents, and they are queued on addList
            // because the projectile lists may be mid-iteration.
            if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
            {
                foreach (ProjectileSprite proje in newProjs)
                {
                    Game1.addList.Add(proje);
                }
            }
        }
        public static float getProjectileInterest(ProjectileSprite projectile)
        {
            float retFloat = 0;
            if (projectile != null)
            {
                if (projectile.projectileType == ProjectileType.bomb)
                {
                    retFloat = 0.5f;
                }
                else if (projectile.projectileType == ProjectileType.largeBomb)
                {
                    retFloat = 0.8f;
                }
                else if (projectile.projectileType == ProjectileType.merv)
                {
                    retFloat = 1.0f;
                }
                else if (projectile.projectileType == ProjectileType.mine)
                {
                    retFloat = 1.0f;
                }
                else if (projectile.projectileType == ProjectileType.missile)
                {
                    retFloat = 1.3f;
                }
                else if (projectile.projectileType == ProjectileType.nuke)
                {
                    retFloat = 3;
                }
            }
            return retFloat;
        }

        /// <summary>
        /// Always unsettles the mine. It is thrown only when it sits on the side facing away from
        /// its land normal. The force is the tank's speed clamped to 2.1 to 9, so a tank moving at
        /// 1 still throws it with 2.1. Each velocity component is then scaled by a random 0.8 to
        /// 1.2.
        /// </summary>
        private static void bounceMineOffLandNorm(TankSprite tank, ProjectileSprite projectile)
        {
            MineProjectileSprite mine = (MineProjectileSprite)projectile;
            mine.Settled = false;
            Vector2 posDiff = mine.position - tank.position;
            Vector2 normLand = Game1.getLandNormal(mine.position);
            if (Vector2.Dot(normLand, posDiff) <= 0)
            {
                Vector2 direction = Vector2.Normalize(posDiff);
                float force = MathHelper.Clamp(tank.velocity.Length(), 2.1f, 9f);

                mine.velocity = ((normLand / 3) + Vector2.Reflect(direction, normLand)) * force;
                mine.velocity.X *= (float)Game1.random.NextDouble() * 0.4f + 0.8f;
                mine.velocity.Y *= (float)Game1.random.NextDouble() * 0.4f + 0.8f;
            }
        }

        /// <summary>
        /// A weapon crate produces 2 or 3 new projectiles, since the upper bound of Random.Next is
        /// exclusive. Health and energy crates produce none. The projectiles are only built here,
        /// and the caller decides when and where to add them.
        /// </summary>
        private static List<ProjectileSprite> doCrateDestroyStuff(Crate crate)
        {
            List<ProjectileSprite> newProjs = new List<ProjectileSprite>();
            switch (crate.crateType)
            {
                case CrateType.WEAPON:
                    // This result is discarded, but it still advances the shared generator, so
                    // every draw after it shifts by one.
                    Game1.random.NextDouble();
                    int projCount = Game1.random.Next(2, 4);
                    float arcStart = 1.12f;
                    // The arc from 1.12π to 1.88π is split into equal slices, one per projectile.
                    // Each angle is random within the middle half of its slice, so pieces never
                    // overlap. Example for 2 pieces: the slice size is 0.38, and the first angle
                    // falls between 1.215π and 1.405π.
                    float sliceSize = (1.88f - arcStart) / projCount;
                    for (int i = 0; i < projCount; i++)
                    {
                        float sliceStart = arcStart + i * sliceSize;
                        float sliceEnd = arcStart + (i + 1) * sliceSize;
                        float margin = sliceSize / 4f;
                        sliceStart += margin;
                        float sliceRange = sliceEnd - margin - sliceStart;
                        float anglePortion = sliceStart + (float)(Game1.random.NextDouble() * sliceRange);
                        float angle = (float)(Math.PI * anglePortion);

                        // This equals (cos a, sin a). sin a is negative across the whole arc, so
                        // every piece gets a negative Y component.
                        Vector2 direction = new Vector2((float)Math.Sin(2.5 * Math.PI - angle), (float)Math.Cos(2.5 * Math.PI - angle));
                        float speed = 1.5f + (float)Game1.random.NextDouble() * 2.5f;

                        // Each piece starts 26 units out along its direction with a speed of 1.5
                        // to 4.0. It has a random type from Crate.chooseRandomProj and owner -1.
                        ProjectileSprite proj = getNewProjectile(Crate.chooseRandomProj(), crate.position + direction * 26f, direction * speed, -1);
                        newProjs.Add(proj);
                    }
                    break;
                case CrateType.HEALTH:
                    break;
                case CrateType.ENERGY:
                    break;
            }
            return newProjs;
        }

        private bool isOnScreen(Vector2 pos)
        {
            // The bounds are strict against a fixed 1600 by 900 area, so points on the edges count
            // as off screen.
            return pos.X > 0 && pos.X < 1600 && pos.Y > 0 && pos.Y < 900;
        }

        private bool isOffBottom(Vector2 pos)
        {
            return pos.X > 0 && pos.X < 1600 && pos.Y > 890;
        }

        private bool withinBounds(int index, Color[] GTData)
        {
            return index > 0 && index < GTData.Length;
        }

        /// <summary>
        /// Records only a flag and one position on Game1, so a later call before Game1 reads them
        /// replaces the earlier position.
        /// </summary>
        public static void doNukeEffects(Vector2 pos)
        {

            Game1.doNukeEffects = true;
            Game1.nukeEffectsPos = pos;
        }

        /// <summary>
        /// Adds a push away from the wave centre. The base is 2 × (1 − radius²/1000000), shaped by
        /// how far through the hit the sprite is. A tank is then damped, and a grounded tank is
        /// also made airborne. Facing into the wave boosts the push. The result is capped at 1.4
        /// for projectiles and 1.8 for anything else. The host tells the owner of a remote tank
        /// about the push.
        /// </summary>
        private void addShockwaveForceToSprite(SonicWave wave , Sprite spr) {
            Vector2 posDiff = spr.position - wave.position;

            if (posDiff != Vector2.Zero)
            {
                TankSprite tank = spr as TankSprite;

                Vector2 direction = Vector2.Normalize(posDiff);

                float dist = posDiff.LengthSquared();
                float falloffStartSqrd = (float)Math.Pow(wave.radius, 2);
                float falloffEndSqrd = (wave.radius > 200) ? (float)Math.Pow(wave.radius - 45, 2) : 0;
                float force = 2 * MathHelper.Clamp(1 - (falloffStartSqrd / 1000000), 0, 1);
                        


                // Peaks at 1 when the hit-duration ratio is 0.5. A ratio of 0.31 is one width away
                // and gives about 0.61.
                force *= (float)bellCurve(wave.getSpriteHitDurationRatio(spr) , 1.0f, 0.5f, 0.19f, 0);

                
                if (tank != null)
                {
                    if (tank.tankstate == TankState.falling)
                    {
                        force *= 0.667f;
                    }
                    else if (tank.tankstate == TankState.normal)
                    {
                        // A grounded tank is switched to falling and lifted 1 unit, so the push
                        // takes effect in the air, and its movement input is locked.
                        force *= 0.667f;
                        tank.tankstate = TankState.falling;
                        tank.position.Y -= 1;
                        tank.moveDisableTimer.reset();
                        tank.moveDisableTimer.start();
                        tank.commandMoveDirection = Vector2.Zero;
                    }
                }

                if (spr.velocity != Vector2.Zero)
                {
                    Vector2 velNorm = Vector2.Normalize(spr.velocity);
                    //Calculate force adjusted to facing:
                    //dirForce stands for a discrimination of the direction the sprite is facing -
                    //and how it's numerical value might affect shockwave impact.
                    float dirForce = (direction - velNorm).LengthSquared();

                    // dirForce ranges from 0, moving directly away from the wave, to 4, moving
                    // straight toward it. The multiplier is therefore 1 to 3.
                    force *= 1.0f + (0.5f * dirForce);
                }

                if (spr is ProjectileSprite)
                {
                    force = Math.Min(force, 1.4f);
                }
                else
                {
                    force = Math.Min(force, 1.8f);
                }
                spr.velocity += direction * force;

                if (tank != null)
                {
                    if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
                    {
                        if (!NetworkMgr.isLocalPlayer(tank.netGamer.GamerName))
                        {
                            NetworkMgr.host_send_gameScreen_command_tankPush(tank);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A Gaussian curve with the given peak height, centre, standard width and vertical offset.
        /// </summary>
        private double bellCurve(double value, double height, double center, double width, double offset)
        {
            return height * Math.Exp(-(Math.Pow(value - center, 2) / (2 * width * width))) + offset;
        }

        private bool isPlaneMine(MineProjectileSprite mine)
        {
            if (mine.fromPlane)
                return true;
            else return false;

        }

        /// <summary>
        /// A nuke on either side weighs 1. Otherwise, the larger crater size's integer value is
        /// divided by 75.
        /// </summary>
        public static float getProjIntWeight(ProjectileSprite proja, ProjectileSprite projb)
        {
            if (proja.projectileType == ProjectileType.nuke || projb.projectileType == ProjectileType.nuke)
            {
                return 1.0f;
            }
            if (proja.craterSize > projb.craterSize)
            {
                return (int)proja.craterSize / 75.0f;
            }
            else
            {
                return (int)projb.craterSize / 75.0f;
            }
        }

        public static void checkMinesOnExplosion(bool pushMines, Sprite obj_pusher, CraterSize explosionSize)
        {
            // The pusher's position is read here, so this overload needs a non-null pusher even
            // though the other overload accepts null.
            checkMinesOnExplosion(pushMines, obj_pusher, obj_pusher.position, explosionSize);
        }
        /// <summary>
        /// Only the host or a local game moves mines. The pusher itself is skipped. A large
        /// explosion starts the explosion timer of any mine closer than half the size's integer
        /// value. Any other explosion pushes pushable mines only when pushMines is true, so
        /// pushMines false with a smaller size changes nothing.
        /// </summary>
        public static void checkMinesOnExplosion(bool pushMines, Sprite obj_pusher, Vector2 pusherPos, CraterSize explosionSize)
        {

            if (!NetworkMgr.IsNetworkGame || (NetworkMgr.NetMap.NodeType == NodeType.HOST))
            {

                // Each element of mines is cast to MineProjectileSprite, so another sprite type in
                // that list throws.
                foreach (MineProjectileSprite mine in Game1.theGame.mines)
                {
                    if (obj_pusher == null || mine != obj_pusher)
                    {
                        if (explosionSize == CraterSize.large && Vector2.Distance(mine.position, pusherPos) < (int)explosionSize / 2f)
                        {
                            mine.mineExplosionTimer.start();
                        }
                        else if (pushMines && mine.pushable)
                        {
                            if (obj_pusher == null || mine != obj_pusher)
                            {
                                Game1.pushGameObject(mine, obj_pusher, pusherPos, (int)explosionSize, 1.0f, false);
                            }
                        }
                    }
                }

            }
        }
        /*
         * Returns a projectile with the specified type at the given position, with the given velocity.
         */
        public static ProjectileSprite getNewProjectile(ProjectileType type, Vector2 pos, Vector2 vel, int playerPos)
        {
            // Every projectile starts facing left. A mine's fuse is a random value between
            // MineFuseTime − 15 and MineFuseTime. Missiles, nukes and any other type throw.
            switch (type)
            {
                case ProjectileType.bomb:
                    return new ProjectileSprite(ProjectileType.bomb, pos, vel, Facing.LEFT, playerPos, -1);


                case ProjectileType.largeBomb:
                    return new ProjectileSprite(ProjectileType.largeBomb, pos, vel, Facing.LEFT, playerPos, -1);
                    

                case ProjectileType.merv:
                    return new ProjectileSprite(ProjectileType.merv, pos, vel, Facing.LEFT, playerPos, -1);
                    

                case ProjectileType.mine:
                    return new MineProjectileSprite(ProjectileType.mine, pos, vel, Facing.LEFT, playerPos, GameVariables.MineFuseTime - 15f + (float)(Game1.random.NextDouble() * 15) , (SonicWave)null , playerPos, true , -1);

                default:
                    throw new Exception("Error: Projectile Type not implemented..");
            }
        }

        /// <summary>
        /// Adds the projectile directly to its type's Game1 list, so it must not run while that
        /// list is being iterated. Types other than these four throw.
        /// </summary>
        public static void addNewProjectile(ProjectileSprite proj) {
            switch (proj.projectileType)
            {
                case ProjectileType.bomb:
                    Game1.theGame.bombs.Add(proj);
                    break;
                case ProjectileType.largeBomb:
                    Game1.theGame.largeBombs.Add(proj);
                    break;
                case ProjectileType.merv:
                    Game1.theGame.mervs.Add(proj);
                    break;
                case ProjectileType.mine:
                    Game1.theGame.mines.Add(proj);
                    break;
                default:
                    throw new Exception("Error: Projectile Type not implemented..");
            }

        }



        /*
         * Builds a list of all the different lists of projectiles with each type.
         * Eg Missiles, Merv, Mines
         */
        public static List<List<Sprite>> getAllProjectileLists()
        {
            return new List<List<Sprite>>() { Game1.theGame.bombs, Game1.theGame.largeBombs, Game1.theGame.missiles, Game1.theGame.nukes, Game1.theGame.mervs, Game1.theGame.mines};
        }
    }
}
