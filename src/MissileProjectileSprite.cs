/*
 * Simulates a guided missile that the owning tank steers with its aim until control ends, after
 * which it falls freely and tumbles. While the missile is controlled, each update eases its
 * rotation toward the aim, pushes it along that rotation and damps its speed. Other players'
 * missiles in a network game ease toward hostRot instead, and drawRotation smooths what is shown.
 * Losing control or going inactive calls detachFromTank, which frees the tank's activeMissile link
 * and starts its weapon wait timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace RoboCritters
{
    public class MissileProjectileSprite : ProjectileSprite
    {

        /// <summary>
        /// controlAllowed stays true until removeControl is called. controlTimer counts down from 5
        /// seconds of game time.
        /// </summary>
        public bool controlAllowed;
        public float controlTimer;

        /// <summary>
        /// vibrationAngle grows by 0.2 per real update, a full cycle about every 31 updates, and
        /// wobbles the drawn angle by up to 0.224 radians.
        /// </summary>
        private double vibrationAngle;
        private const float vibrationAmount = 0.2f;
        private const float vibrationAmplitude = 0.22439948f;

        public int tankPos;

        /// <summary>
        /// draw uses drawRotation. hostRot is the rotation that other players' controlled missiles
        /// blend toward.
        /// </summary>
        public float drawRotation;
        public float hostRot;

        public MissileProjectileSprite(ProjectileType pProjectileType, Vector2 pPosition, Vector2 pVelocity, Facing pFacing, int pPlayerPos, int networkProjIndex) : this(pProjectileType, pPosition, pVelocity, pFacing, pPlayerPos, networkProjIndex, null) { }

        public MissileProjectileSprite(ProjectileType pProjectileType, Vector2 pPosition, Vector2 pVelocity, Facing pFacing, int pPlayerPos, int networkProjIndex, NetGamer netCreator) : base(pProjectileType, pPosition, pVelocity, pFacing, pPlayerPos, networkProjIndex, netCreator)
        {

            controlAllowed = true;
            controlTimer = 5f;

            this.smokeCreationTimer = 0.01f;
            this.smallParticleCreationTimer = 0.0000000005f;

            // No launch sound is played while Game1.replayRequestEnd is set.
            if (!Game1.replayRequestEnd)
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.missileActive, position.X, this, true);

            tankPos = pPlayerPos;
        }

        public void update(GameTime gametime)
        {
            this.update(gametime, false);
        }

        public void update(GameTime gametime, bool simulationRun)
        {

            // The control timer and the wobble advance only on real updates, never on simulation
            // runs.
            if (!simulationRun)
            {

                controlTimer -= (float)gametime.ElapsedGameTime.TotalSeconds;

                // Control ends here only if this missile is still the tank's active missile.
                if (controlTimer < 0f && playerPos != -1 && Game1.tanks[playerPos].activeMissile == this)
                {
                    removeControl();
                }

                vibrationAngle += MissileProjectileSprite.vibrationAmount;
                if (vibrationAngle > 2 * Math.PI)
                    vibrationAngle -= 2 * Math.PI;
            }

            //follow tanks aim
            if (playerPos != -1 && !Game1.tanks[playerPos].Dead && controlAllowed)
            {
                // An aim vector with a squared length of 0.05 or less counts as no input.
                if (Game1.tanks[playerPos].commandWantedAim.LengthSquared() > 0.05f)
                {

                    // The aim angle is negated, and both angles are wrapped into [-π, π] before
                    // they are blended.
                    float wanted = MathHelper.WrapAngle((float)(-Math.Atan2(Game1.tanks[this.tankPos].commandWantedAim.Y, Game1.tanks[this.tankPos].commandWantedAim.X)));
                    rotation = MathHelper.WrapAngle(rotation);

                    // Each update moves rotation 1/11 of the way to wanted. When the two are π or
                    // more apart, 2π is added or subtracted to take the short way. For example,
                    // rotation 3.0 toward -3.0 gives (30 - 3 + 6.28)/11 ≈ 3.03, crossing π instead
                    // of swinging back through 0.
                    if (Math.Abs(wanted - rotation) < Math.PI)
                        rotation = (rotation * 10f + wanted) / 11f;
                    else
                    {
                        if (wanted < rotation)
                            rotation = (rotation * 10f + wanted + MathHelper.TwoPi) / 11f;
                        else
                            rotation = (rotation * 10f + wanted - MathHelper.TwoPi) / 11f;
                    }

                }
                else if (NetworkMgr.IsNetworkGame && !NetworkMgr.isLocalPlayer(Game1.tanks[tankPos].netGamer.GamerName))
                {
                    // A missile owned by a remote player, with no aim input here, blends toward
                    // hostRot using the same short-way rule.
                    if (Math.Abs(hostRot - rotation) < Math.PI)
                        rotation = (rotation * 10f + hostRot) / 11f;
                    else
                    {
                        if (hostRot < rotation)
                            rotation = (rotation * 10f + hostRot + MathHelper.TwoPi) / 11f;
                        else
                            rotation = (rotation * 10f + hostRot - MathHelper.TwoPi) / 11f;
                    }
                }
            }

            // sin(2.5π - r) equals cos r and cos(2.5π - r) equals sin r, so thrust is 0.8 along
            // (cos r, sin r). Damping by 0.9 comes after, so on a fixed heading speed settles near
            // 7.2 before gravity, since v = 0.9(v + 0.8) solves to 7.2.
            if (controlAllowed)
            {
                //direction depends on angle
                velocity.X += (float)(Math.Sin(2.5 * Math.PI - rotation) * 0.8f);
                velocity.Y += (float)Math.Cos(2.5 * Math.PI - rotation) * 0.8f;
                velocity *= 0.9f;

                velocity.Y += GameVariables.Gravity;
            }
            else
            {
                // Out of control, the missile only falls. On real updates it also turns by
                // |velocity.Y| × π × 0.01, positive when velocity.X is zero or more and negative
                // otherwise. At velocity.Y 10, that is about 0.31 radians per update.
                velocity.Y += GameVariables.Gravity;
                if (!simulationRun)
                {
                    if (velocity.X >= 0)
                        rotation += Math.Abs(velocity.Y * MathHelper.Pi * 0.01f);
                    else if (velocity.X < 0)
                        rotation -= Math.Abs(velocity.Y * MathHelper.Pi * 0.01f);
                }
            }
            rotation = MathHelper.WrapAngle(rotation);

            // For other players' missiles, drawRotation moves toward rotation through
            // Game1.smoothToward, shifted by 2π the same short-way way. In every other case
            // drawRotation simply copies rotation.
            if (!simulationRun && NetworkMgr.IsNetworkGame && !NetworkMgr.isLocalPlayer(Game1.tanks[tankPos].netGamer.GamerName))
            {

                if (Math.Abs(rotation - drawRotation) < Math.PI)
                    drawRotation = Game1.smoothToward(drawRotation, rotation, 0.93f);
                else
                {
                    if (rotation < drawRotation)
                        drawRotation = Game1.smoothToward(drawRotation, rotation + MathHelper.TwoPi, 0.93f);
                    else
                        drawRotation = Game1.smoothToward(drawRotation, rotation - MathHelper.TwoPi, 0.93f);
                }


                drawRotation = MathHelper.WrapAngle(drawRotation);
            }
            else
                drawRotation = rotation;

            // A missile made inactive elsewhere still frees the tank's link here.
            if (!active && playerPos != -1 && Game1.tanks[playerPos].activeMissile == this)
                detachFromTank();

            base.update(gametime, simulationRun);
        }

        /// <summary>
        /// Passes false to the base whatever directHit is. It then stops this sprite's sounds,
        /// frees the tank and queues the missile in Game1.deleteList.
        /// </summary>
        public override void setInactive(bool directHit)
        {
            base.setInactive(false);
            SoundMgr.stopSpriteSounds(this, false);
            detachFromTank();

            Game1.deleteList.Add(this);
        }

        public void removeControl()
        {
            controlAllowed = false;
            detachFromTank();
        }

        /// <summary>
        /// Acts only while this missile is the tank's active one, so repeated calls do nothing
        /// more. The wait timer is set from the tank's selected weapon.
        /// </summary>
        public void detachFromTank()
        {
            if (Game1.tanks[tankPos].activeMissile == this)
            {
                Game1.tanks[tankPos].setWaitTimer(Game1.tanks[tankPos].selectedWeapon);
                Game1.tanks[tankPos].activeMissile = null;
            }
        }

        public void draw(SpriteBatch spriteBatch)
        {
            // Controlled missiles are drawn with the wobble added. Both paths add π to the angle.
            if (controlAllowed)
            {
                spriteBatch.Draw(texture, drawPosition,
                    null, Color.White, drawRotation + MathHelper.Pi + (float)Math.Sin(vibrationAngle) * vibrationAmplitude,
                        new Vector2(texture.Width / 2, texture.Height / 2), // origin (default is top left corner)
                        scale,
                        SpriteEffects.None, 0);
            }
            else if (!controlAllowed)
            {
                spriteBatch.Draw(texture, drawPosition,
                    null, Color.White, drawRotation + MathHelper.Pi,
                    new Vector2(texture.Width / 2, texture.Height / 2), // origin (default is top left corner)
                    scale,
                    SpriteEffects.None, 0);
            }

        }

        public void drawIcons(SpriteBatch spriteBatch) {

            // When the missile is past x -10, or at x 1590 or beyond, a speech bubble and a
            // missile at 95% scale are drawn at a fixed x by that edge, following the missile's
            // drawn height. The right-hand bubble is flipped.
            if (position.X < -10)
            {
                spriteBatch.Draw(Game1.emoteSpeechBubble, new Vector2(15f, drawPosition.Y), null,
                        Color.White, 0,
                        new Vector2(texture.Width / 2, texture.Height / 2), // origin (default is top left corner)
                        scale,
                        SpriteEffects.None, 0);

                spriteBatch.Draw(texture, new Vector2(28f, drawPosition.Y + 14), null, Color.White, drawRotation + MathHelper.Pi + (float)Math.Sin(vibrationAngle) * vibrationAmplitude,
                        new Vector2(texture.Width / 2, texture.Height / 2), // origin (default is top left corner)
                        scale * 0.95f,
                        SpriteEffects.None, 0);
            }
            else if (position.X >= 1590) {
                spriteBatch.Draw(Game1.emoteSpeechBubble, new Vector2(1561f, drawPosition.Y), null,
                        Color.White, 0,
                        new Vector2(texture.Width / 2, texture.Height / 2), // origin (default is top left corner)
                        scale,
                        SpriteEffects.FlipHorizontally, 0);

                spriteBatch.Draw(texture, new Vector2(1572f, drawPosition.Y + 14), null, Color.White, drawRotation + MathHelper.Pi + (float)Math.Sin(vibrationAngle) * vibrationAmplitude,
                        new Vector2(texture.Width / 2, texture.Height / 2), // origin (default is top left corner)
                        scale * 0.95f,
                        SpriteEffects.None, 0);
            }


        }

    }
}
