/*
 * Simulates a mine that falls under gravity, bounces off the landscape with randomized damping and
 * comes to rest on gentle slopes. While at rest, it hops away again when its jump timer runs out.
 * Either the detonation countdown, which runs faster in crowded network games, or a short
 * explosion timer ends in a crater, tank blast checks and chained mine checks. Settling and
 * hopping are decided only offline or on the host. draw sets the blink rate that update consumes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    public class MineProjectileSprite : ProjectileSprite
    {
        /// <summary>
        /// Candidate top light colours. getTopColor picks whichever one is farthest from a given
        /// base colour.
        /// </summary>
        private static Color[] topColors = new Color[3]
    {
      new Color(byte.MaxValue, 35, 0),
      Color.Orange,
      Color.Yellow
    };
        /// <summary>
        /// mineDetonationTimer supplies the drawn countdown number. mineExplosionTimer is a 0.15
        /// timer whose expiry also detonates the mine. jumpTimer schedules hops while the mine is
        /// settled.
        /// </summary>
        public Timer mineDetonationTimer;
        public Timer mineExplosionTimer;
        public Timer jumpTimer;
        /// <summary>
        /// Set once the detonation timer's currentTime is more than 0.25 below its totalTime.
        /// </summary>
        public bool pushable;
        /// <summary>
        /// previousPos feeds actualVelocity, and prevPos feeds the inside-landscape test. Both are
        /// set to position on every update.
        /// </summary>
        public Vector2 previousPos;
        public Vector2 actualVelocity;
        private Color baseColor;
        private Color topColor;
        /// <summary>
        /// The top colour as last drawn, either dimmed or full. drawAdditive reuses it for the
        /// glow.
        /// </summary>
        private Color drawnTopColor;
        /// <summary>
        /// Counts updates between the red and white swaps of the countdown text.
        /// </summary>
        private int colorCounter;
        public bool fromPlane = false;
        public int tankPosFromPlaneKill = 0;
        public Vector2 prevPos;
        /// <summary>
        /// lightCounter grows by lightRate on each update and flips isLightOn each time it passes
        /// 1. lightRate is chosen in draw.
        /// </summary>
        private bool isLightOn;
        private bool settled;
        private float lightCounter;
        private float lightRate;

        /// <summary>
        /// The setter plays a boing only on a network client, and only when a settled mine becomes
        /// unsettled.
        /// </summary>
        public bool Settled
        {
            get
            {
                return this.settled;
            }
            set
            {
                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT && settled && !value)
                {
                    SoundMgr.slidingPlaySound(SoundEffectType.boing, position.X);
                }

                this.settled = value;
            }
        }

        public MineProjectileSprite(ProjectileType pProjectileType, Vector2 pPosition, Vector2 pVelocity, Facing pFacing, int pPlayerPos, float timeTillExplode, SonicWave clusterWaveInvunerability, int pTankPosFromPlaneKill, bool fromPlane, int networkProjIndex) : this(pProjectileType, pPosition, pVelocity, pFacing, pPlayerPos, timeTillExplode, clusterWaveInvunerability, pTankPosFromPlaneKill, fromPlane, networkProjIndex, null) { }

        /// <summary>
        /// Countdown text colour, which alternates between red and white.
        /// </summary>
        private Color theTextColor = Color.Red;

        /// <summary>
        /// Of the three timers, only the detonation timer is started here. A playerPos of -1 marks
        /// an ownerless mine, drawn gray with a red top; otherwise both colours come from the
        /// owning tank.
        /// </summary>
        public MineProjectileSprite(ProjectileType pProjectileType, Vector2 pPosition, Vector2 pVelocity, Facing pFacing, int pPlayerPos, float timeTillExplode, SonicWave clusterWaveInvunerability, int pTankPosFromPlaneKill, bool fromPlane, int networkProjIndex, NetGamer netCreator)
          : base(pProjectileType, pPosition, pVelocity, pFacing, pPlayerPos, networkProjIndex, netCreator)
        {
            this.previousPos = pPosition;
            this.actualVelocity = Vector2.Zero;
            this.fromPlane = fromPlane;
            this.prevPos = pPosition;
            this.mineExplosionTimer = new Timer(0.15, false, null);
            this.jumpTimer = new Timer(2.0, false, null);
            this.mineDetonationTimer = new Timer((double)timeTillExplode, false, null);
            this.sonicWaveInvulnerability = clusterWaveInvunerability;
            this.tankPosFromPlaneKill = pTankPosFromPlaneKill;
            this.settled = false;
            // 6.2831855 is 2π, a full turn, so the mine starts upright.
            this.rotation = 6.2831855f;
            this.mineDetonationTimer.completeResetTo((double)timeTillExplode);
            this.mineDetonationTimer.start();
            // A random starting phase keeps mines created together from blinking in step.
            this.lightCounter = (float)Game1.draw_random.NextDouble();
            if (this.playerPos == -1)
            {
                this.baseColor = Color.Gray;
                this.topColor = Color.Red;
            }
            else
            {
                this.baseColor = Game1.tanks[this.playerPos].color;
                this.topColor = Game1.tanks[this.playerPos].mineTopColor;
            }
        }

        /// <summary>
        /// Returns the candidate with the greatest RGB distance from baseColor, keeping the first
        /// one on ties. For yellow (1,1,0), the distances are about 0.86 to the red, 0.35 to orange
        /// and 0 to yellow, so the red is chosen.
        /// </summary>
        public static Color getTopColor(Color baseColor)
        {
            Color topColor = Color.Red;
            float maxDistance = float.MinValue;
            foreach (Color color in MineProjectileSprite.topColors)
            {
                float distance = (baseColor.ToVector3() - color.ToVector3()).Length();
                if (distance > maxDistance)
                {
                    topColor = color;
                    maxDistance = distance;
                }
            }
            return topColor;
        }

        public void update(GameTime gametime)
        {
            this.update(gametime, false);
        }

        public void update(GameTime gametime, bool simulationRun)
        {
            if (this.Settled)
                this.velocity = Vector2.Zero;
            // At a lightRate of 0.24, the light flips roughly every four to five updates.
            this.lightCounter += this.lightRate;
            if (this.lightCounter > 1f)
            {
                this.lightCounter -= 1f;
                this.isLightOn = !this.isLightOn;
            }
            if (this.mineDetonationTimer.currentTime < this.mineDetonationTimer.totalTime - 0.25)
                this.pushable = true;
            this.mineExplosionTimer.update(gametime, 1f);
            this.jumpTimer.update(gametime, 1f);
            float timeScale = 1f;
            // In a network game, once currentTime is at least 6, the countdown runs 1.5 times as
            // fast with more than 13 mines and twice as fast with more than 20.
            if (NetworkMgr.IsNetworkGame && this.mineDetonationTimer.currentTime >= 6.0)
            {
                if (Game1.theGame.mines.Count > 20)
                    timeScale = 2f;
                else if (Game1.theGame.mines.Count > 13)
                    timeScale = 1.5f;
            }
            this.mineDetonationTimer.update(gametime, timeScale);
            if (!this.Settled)
                this.velocity.Y += GameVariables.Gravity;
            // Past the left edge while moving left faster than 0.5, or past x 1600 unless moving
            // left faster than 0.5, the mine loses 3.5% of its horizontal speed per update.
            if (this.position.X < 0.0f && this.velocity.X < -0.5f)
                this.velocity.X *= 0.965f;
            else if (this.position.X > 1600f && this.velocity.X > -0.5f)
                this.velocity.X *= 0.965f;
            if (!this.Settled)
            {
                // Both branches amount to adding velocity.X / 12, so a mine moving at -6 turns
                // back by 0.5 radians per update. A settled mine snaps upright instead.
                if (this.velocity.X < 0.0f)
                    this.rotation -= (float)(this.velocity.X / 12.0 * -1.0);
                else
                    this.rotation += this.velocity.X / 12f;
            }
            else
                this.rotation = 6.2831855f;
            // Hops happen only offline or on the host, once the jump timer started by settleCheck
            // has run out.
            if (this.Settled && this.jumpTimer.timeUp() && (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST))
            {
                this.Settled = false;
                this.jumpTimer.reset();
                this.jumpTimer.stop();
                // Lifts the mine 2 units off the surface it was resting on before it is launched.
                this.position.Y -= 2f;
                // angleX and angleY lie in [0, π/8), so velocity.X starts in (-0.38, 0] and
                // velocity.Y in (0.92, 1]. Both are then scaled by a factor of 6 to 9.
                float angleX = (float)(Game1.random.NextDouble() / 8.0 * 3.14159274101257);
                float angleY = (float)(Game1.random.NextDouble() / 8.0 * 3.14159274101257);
                this.velocity.X = (float)Math.Sin(6.28318548202515 - (double)angleX);
                this.velocity.Y = (float)Math.Cos(6.28318548202515 - (double)angleY);
                this.velocity *= 6f + (float)(Game1.random.NextDouble() * 3.0);
                // Mines outside the 0 to 1600 span get 1.1 to 1.6 times the horizontal speed.
                if (this.position.X < 0.0f || this.position.X > 1600f)
                    this.velocity.X *= (float)(1.10000002384186 + Game1.random.NextDouble() * 0.5);
                // The mine heads left with a probability of about x/1600. A mine at x 1200
                // therefore goes left about three times in four, which pulls mines toward the
                // middle.
                if (this.position.X > Game1.random.Next(0, 1600))
                    this.velocity.X = Math.Abs(this.velocity.X) * -1f;
                else
                    this.velocity.X = Math.Abs(this.velocity.X);
                SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.boing, this.position.X, this, true);
            }
            // Horizontal speed loses 7% per update whenever vertical speed is under 0.1.
            if (Math.Abs(this.velocity.Y) < 0.1f)
                this.velocity.X *= 0.93f;
            // The countdown text swaps colour on every eleventh update.
            ++this.colorCounter;
            if (this.colorCounter > 10)
            {
                this.theTextColor = !(this.theTextColor == Color.Red) ? Color.Red : Color.White;
                this.colorCounter = 0;
            }
            // An active mine found inside land at both its previous and current positions is moved
            // to the nearest spot that is not land.
            bool wasInsideLand = Game1.isInsideLandscape(this.prevPos);
            bool isInsideLand = Game1.isInsideLandscape(this.position);
            if (this.active && wasInsideLand & isInsideLand)
                this.position = Game1.findClosestNonLandSpot(new Point((int)this.position.X, (int)this.position.Y));
            if (!this.Settled)
            {
                bool righthalf;
                // On hitting land, the mine is backed out, its velocity is reflected about the
                // land normal and scaled by getMineBnceRnd. If the squared speed is still above
                // 0.12, each axis also gets getMineDirRnd jitter.
                if (Game1.isCollisionWithLandscape(this.position, out righthalf))
                {
                    this.moveBackFromLand(this.position, false);
                    Vector2 v = Game1.getLandNormal(this.position);
                    float mineBnceRnd = MineProjectileSprite.getMineBnceRnd();
                    this.velocity = Vector2.Reflect(this.velocity, v);
                    this.velocity *= mineBnceRnd;
                    if (this.velocity.LengthSquared() > 0.12)
                    {
                        this.velocity.X *= MineProjectileSprite.getMineDirRnd();
                        this.velocity.Y *= MineProjectileSprite.getMineDirRnd();
                    }
                }
            }
            // actualVelocity is the net movement since the last update, measured after any
            // landscape correction.
            this.actualVelocity = this.position - this.previousPos;
            this.previousPos = this.position;
            // Settling, like hopping, is decided only offline or on the host.
            if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                this.settleCheck();
            // If either timer runs out, the mine detonates: crater, tank checks, chained mine
            // checks, then deactivation.
            if (this.mineExplosionTimer.timeUp() || this.mineDetonationTimer.timeUp())
            {
                // spec stays true only while Game1.minesExploded is 3 or less.
                bool spec = true;
                if (Game1.minesExploded > 3)
                    spec = false;
                Game1.theGame.makeCrater(CraterSize.medium, this.position, spec, this, false, true, -1);
                // Tank blast checks run offline, on the host, or on every machine when
                // ONLY_CHECK_TANK_ON_EXPLOSION_HOST is false.
                if (!NetworkMgr.IsNetworkGame || !NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST || NetworkMgr.NetMap.NodeType == NodeType.HOST)
                {
                    foreach (TankSprite tank in Game1.tanks)
                        tank.checkTankOnExpolosion(this, CraterSize.medium, false, playerPos);
                }
                CollisionChecker.checkMinesOnExplosion(true, this, CraterSize.medium);
                this.setInactive(false);
            }
            // Records position before base.update, for the next update's inside-land test.
            this.prevPos = this.position;
            base.update(gametime, simulationRun);
        }

        /// <summary>
        /// Unsettles a mine whose support is gone. It settles a mine that is slow, has land below
        /// it and sits on a surface whose normal points mostly up.
        /// </summary>
        public void settleCheck()
        {
            float speedX = Math.Abs(this.velocity.X);
            float speedY = Math.Abs(this.velocity.Y);
            if (this.Settled)
            {
                if (this.isLandBelow())
                    return;
                this.Settled = false;
                this.jumpTimer.stop();
                this.jumpTimer.reset();
            }
            else
            {
                // Settling needs all three of these: |velocity.X| under 0.2, |velocity.Y| under
                // 0.28, and land found by isLandBelow.
                if (speedX >= 0.2f || speedY >= 0.280000001192093 || !this.isLandBelow())
                    return;
                Vector2 landNormal = Game1.getLandNormal(this.position);
                // The normal's Y must not be positive, and |Y| must exceed twice X. A normal of
                // (0.3, -0.95) settles because 0.95 > 0.6, while (0.5, -0.86) does not because
                // 0.86 ≤ 1.0. X is signed, so a normal with negative X passes the second test.
                if (landNormal.Y > 0.0f || Math.Abs(landNormal.Y) <= landNormal.X * 2.0)
                    return;
                this.velocity = Vector2.Zero;
                this.Settled = true;
                // The next hop is scheduled 2 to 3.5 timer units later.
                this.jumpTimer.completeResetTo(Game1.random.NextDouble() * 1.5 + 2.0);
                this.jumpTimer.start();
            }
        }

        /// <summary>
        /// A bounce keeps 55 to 70% of the speed offline, but 60 to 65% in a network game.
        /// </summary>
        public static float getMineBnceRnd()
        {
            if (NetworkMgr.IsNetworkGame)
                return (float)(Game1.random.NextDouble() * 0.0499999523162842 + 0.600000023841858);
            return (float)(Game1.random.NextDouble() * 0.149999976158142 + 0.550000011920929);
        }

        /// <summary>
        /// Per-axis jitter is 0.93 to 1.07 offline; a network game always uses exactly 1.
        /// </summary>
        public static float getMineDirRnd()
        {
            if (NetworkMgr.IsNetworkGame)
                return 1f;
            return (float)(Game1.random.NextDouble() * 0.140000045299530 + 0.930000007152557);
        }

        public void draw(SpriteBatch spriteBatch, SpriteFont font)
        {
            // While currentTime is at most 6, the blink rate follows the curve below and the
            // number is shown. Otherwise, a settled mine with jumpTimer.currentTime at most 1.5
            // blinks at 0.12, and any other mine at 0.04.
            if (this.mineDetonationTimer.currentTime <= 6.0)
            {
                // With t as currentTime, the rate is 0.02 + 0.88(1 - t/6)². So t = 6 gives 0.02, t
                // = 3 gives 0.24 and t = 0 gives 0.9.
                this.lightRate = (float)(0.0199999995529652 + (double)(0.88f * (float)Math.Pow(1.0 - this.mineDetonationTimer.currentTime / 6.0, 2.0)));
                // The whole-number countdown is drawn 19 units above the mine at 0.33 scale,
                // centred on its measured size.
                spriteBatch.DrawOutlinedString(font, string.Concat((int)this.mineDetonationTimer.currentTime), new Vector2(this.drawPosition.X, this.drawPosition.Y - 19f), this.theTextColor, 0.0f, font.MeasureString(string.Concat((int)this.mineDetonationTimer.currentTime)) / 2f, 0.33f, SpriteEffects.None, 0.0f, new Color?(), 1.5f, false, true);
            }
            else if (this.Settled && this.jumpTimer.currentTime <= 1.5)
                this.lightRate = 0.12f;
            else
                this.lightRate = 0.04f;
            // The body is tinted with the owner colour. The top layer is drawn over it at the same
            // 0.8 scale, using the mine texture's centre as its origin.
            spriteBatch.Draw(this.texture, this.drawPosition, new Rectangle?(), this.baseColor, this.rotation, new Vector2(this.texture.Width / 2, this.texture.Height / 2), 0.8f, SpriteEffects.None, 0.0f);
            // An unlit top is drawn at a third of its brightness.
            this.drawnTopColor = !this.isLightOn ? new Color(this.topColor.ToVector3() * 0.33f) : this.topColor;
            spriteBatch.Draw(Game1.mineTopPIC, this.drawPosition, new Rectangle?(), this.drawnTopColor, this.rotation, new Vector2(this.texture.Width / 2, this.texture.Height / 2), 0.8f, SpriteEffects.None, 0.0f);
        }

        public void drawAdditive(SpriteBatch spriteBatch)
        {
            // The glow uses the drawnTopColor set by the most recent draw, so draw has to run
            // before this in a frame for the colour to be current.
            if (!this.isLightOn)
                return;
            spriteBatch.Draw(Game1.mineTopGlowPIC, this.drawPosition, new Rectangle?(), this.drawnTopColor, this.rotation, new Vector2(Game1.mineTopGlowPIC.Width / 2, Game1.mineTopGlowPIC.Height / 2), 0.8f, SpriteEffects.None, 0.0f);
        }

        private bool isLandBelow()
        {
            // Probes for land starting one unit above the mine.
            return Landscape.landBelow(this.position - new Vector2(0.0f, 1f), 3);
        }
    }
}
