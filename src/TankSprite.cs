namespace RoboCritters {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.GamerServices;

    /// <summary>
    /// One player's tank. Each frame, update() reads the tank's input from a gamepad, the AI, a
    /// network peer or a replay, runs a small state machine (normal, falling, flying, hurling) and
    /// then moves the tank by its velocity. The static draw helpers render every tank in several
    /// passes that switch between alpha and additive blending.
    /// </summary>
    public class TankSprite : AnimatedSprite, ICollidable {
        public bool[] collisionApplicability;
        public int shopScreenCurrentChoice;
        public bool finishedAtShopScreen = false;
        public Cue voice;
        public List<tankReplayControls> replayControls = new List<tankReplayControls>();
        public AudioEmitter emitter = new AudioEmitter();

        //AI control vars 
        public Ai ai;
        public Vector2 commandMoveDirection = Vector2.Zero;
        public Vector2 commandWantedAim = new Vector2(0.2f, 0);
        public Timer moveDisableTimer;
        public Timer dashPreventionTimer;
        public float commandJetpackLift;
        public bool commandWeaponChangeChoose;
        public bool commandWeaponChangeForward;
        public bool commandWeaponChageBackward;
        public bool commandShoot;
        public bool commandSuicide;
        public bool commandShield;
        public bool commandJump;
        public bool commandEMP;
        public bool commandSonicWave;
        public bool commandPrecisionAim;
        public bool commandEmoteTaunt;
        public bool commandEmoteScared;
        public bool commandDash;
        public bool commandHop;
        public CurrentAnim curAnimKey;

        public EmoteCharacterType emoteCharacterType;
        public int roundsWon;

        public Color color;
        public Color mineTopColor;
        public int money;
        public String playerName;
        public bool doSpeechLeftFlip;
        private SpriteEffects headEffect;
        public int hurlingCount;

        //NETWORK INPUT -
        //Those new variables will be checked to make tank move
        public float networkRotation;
        public Vector2 networkWantedAim = new Vector2(0.2f, 0);
        public Vector2 networkCommandMoveDirection = Vector2.Zero;
        public float networkJetpackLift;
        public float networkWantedShotPower;
        public bool networkCommandPrecisionAim;
        public bool networkCommandJump;
        public bool networkCommandHop;
        public bool networkCommandSuicide;
        public bool networkCommandDash;
        public bool netCommandWeaponChangeChoose;

        public bool networkHasSuicided = false;
        public bool networkPosFirstPosUpdate = false;
        public float networkTurretAngle = 0f;

        public bool prevCommandShoot;
        public bool prevCommandSuicide;
        public bool prevCommandDash;
        public bool prevCommandHop;

        public int weaponWheelCurSelection = -1;
        public bool weaponWheelActive;
        public float weaponWheelTrans = 1f;
        public bool prevCommandWeaponChangeChoose = false;
        public Timer weaponWheelTimer;
        private float[] weaponSelectHighlightAlpha = new float[GameConstants.MaxAllowedWeapons.Length];
        private float[] weaponSelectScale = new float[GameConstants.MaxAllowedWeapons.Length];
        private float[] weaponSelectDist = new float[GameConstants.MaxAllowedWeapons.Length];
        private float[] weaponSelectRotation = new float[GameConstants.MaxAllowedWeapons.Length];

        public float changedWeaponIconTranspar;
        public float crateWeaponIconTranspar;
        public int crateLastWeaponCollected;

        public float tankBallsAlpha;
        public float tankBallsTranspar = 1.0f;

        public bool showSpecialHighlight;

        public float tankRotNormAngle;
        public float movementWeight;

        public bool hitWhenFlying;

        public Vector2 oldPosition = Vector2.Zero;

        public Vector2 actualVelocity = Vector2.Zero;
        public Vector2 landNormalVec = Vector2.Zero;

        public bool isPrecisionAiming;
        AnimatedSprite jetPackFlame;
        AnimatedSprite hopThruster;

        #region network

        public NetGamer netGamer;

        public int tankPos = -1;
        public int netDistTooFarCounter = 0;

        #endregion network

        // Fields
        Timer pauseTimer;

        // Members
        const Int32 CollisionDistanceFromBottom = 10;

        public TankState tankstate;
        public ProjectileType selectedWeapon;
        public MissileProjectileSprite activeMissile;
        public ProjectileSprite activeMerv;
        public Vector2 turretOrigin = Vector2.Zero;
        public Facing facing;
        public PlayerIndex playerIndex;
        int belowGroundCounter;

#region aiming (threadSafe)

        public Vector2 arrowOriginPos;
        public Vector2 bulletOriginPos;
        public Vector2 shotPower;
        public float turretAngle;
        public Nullable<float> storedTurretAngle = 0.0f;
        public Nullable<float> netStoredTurretAngle = 0.0f;
        public float prevFireWaitTimer;
        public float fireWaitTimer;
        bool prevDead = false;

        float missileAimOffset = 0f;
        float missileSineOffset = 0f;

        float fuelEndPos;  
        float wantedfuelEndPos;

#endregion aiming (threadSafe)

        // ---------------- GameVariables -------------------------------------------
        public float health;

        public float energy;
        float damageSmokeTimer;

        public int currentWeapon;
        bool dead = false;
        public bool Dead {
            get {
                return dead;
            }

            set {
                dead = value;
                if (value == true) {
                    if (NetworkMgr.IsNetworkGame) {
                        NetworkMgr.recentlyKilledTanks.Enqueue(tankPos);
                        if (NetworkMgr.NetMap.NodeType == NodeType.CLIENT) {
                            NetworkMgr.tankDieTankposRemovers.Add(
                                new Timer(NetworkMgr.TANK_DIE_ERROR_RECREATE_TIME, true, tankPos));
                            // so that we make sure that the tank is not "deleted" instantly when recreating all tanks
                            // (after joining a game for example). 
                        }
                    }
                }
            }
        }
        public int landedTime;
        float drawnRotation;
        Vector2 drawnPos;
        float suicideHighlightRotation = 0f;
        float suicideHighlightScale = 0f;
        Vector2 decalVec = new Vector2(0f, 1f);

        bool knockedDown = false;
        public bool KnockedDown {
            get {
                return knockedDown;
            }
            set {
                if (value == true) {
                    setTankAnimProfile(tankstate == TankState.normal ? CurrentAnim.IDLE : CurrentAnim.FALL);
                    isRolling = false; // better not change to roll if you are supposed to be dead and your tank
                                       // animation is dull
                }
                knockedDown = value;
            }
        }
        float initialStrength;

        Timer vibrationTimer;

        public bool[] beepsDone;
        public Timer suicideTimer;
        public int suiPos;
        public int[] beepArray = new int[] {
            0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 1, 0, 0, 0, 1,
            0, 0, 0, 1, 0, 0, 1, 0, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 1, 1, 0, 0, 2
        };

        public int hitsGainedFromKilledPlanesMines;

        public string debugString = "";

        #region jetPack
        public float jetPackFuel = 0f;
        int jetFlameWidth = 70;
        int jetFlameHeight = 40;

        #endregion

        #region shields
        SpriteFont cartoonFont;
        public bool shieldOn;
        float shieldXValue;
        public Timer shieldTimer;
        public Timer sonicWaveVibrationDelayTimer;

        Vector4 shieldWantedColor = new Vector4(1, 1, 1, 1);
        public float shieldScale;
        public bool shieldBeenHit = true;
        bool shieldReachedHighestPointOfWhitenessLOL = true;

        #endregion shields

        #region jumpNHop

        public enum JumpType {
            HOP,
            JUMP
        };

        public bool isJumpAiming = false;
        public float jumpAngle = 0;
        public JumpType curJumpType;
        public float jumpPower;
        float lowerAngleLimit = 0f;
        float upperAngleLimit = 0f;
        float jumpAimFade = 0f;
        Vector2 randomJiggle = new Vector2(0f, 0f);

        #endregion jumpNHop

        #region emotes

        public EmoteType currentEmoteType;
        public int currentEmoteIndex;
        // emotes are 1-indexed so 0 means no call
        private int[,] lastUsedEmotes = new int[2, 3];
        // need these as the replay re-creation does not restart
        // the lastUsedEmotes matrix as the game is recorded
        private int[,] replayLastUsedEmotes;
        private int[,] replayLastUsedEmotesAfterGame;

        private int[] replayWeaponsInStock;
        private int[] replayWeaponsInStockAfterGame;
        private int[] curPos = new int[2];
        private int[] replayCurPos;
        public float emoticonTimer = 0;

        #endregion

        ///////////////////////////////////////////DRAW STUFF///////////////////////////////////
        /// 
        //fields
        public Color gunColor;
        static Color[] gunColors = {
            Color.Red
        };
        public int[] weaponsInStock = new int[GameConstants.MaxAllowedWeapons.Length];
        public ProjectileSprite nearProj; //what is the nearest proj to us?

        

        //
        public bool canDash;
        public bool isRolling;
        public bool isDashCharging;
        public Timer dashTimer;
        public Timer rollMinDurTimer;
        public Vector2 spinStartVel;
        public Queue<RollPrevPos> prevRollPositions = new Queue<RollPrevPos>();

        private float rollAlpha;
        public struct RollPrevPos {
            public Vector2 pos;
            public float rotation;

            public RollPrevPos(Vector2 pos, float rotation) {
                this.pos = pos;
                this.rotation = rotation;
            }
        }

        private float drawRotation;
        private float rollRotation;
        public List<MissileLineData> missileLineCache = new List<MissileLineData>();

        public struct MissileLineData {
            public Vector2 pos;
            public Color col;
            public float angle;

            public MissileLineData(Vector2 pos, Color col, float angle) {
                this.pos = pos;
                this.col = col;
                this.angle = angle;
            }
        }

        private Color drawCol;
        
        AnimatedSprite ears;

        Vector2 tankBallsOrigin;
        Color tankBallsColor;
        int energyIndex; 
        int tankBallsOnWidth;
        float tankBallsY; 
        byte highlightAlpha;
        float ballHighlightRotation = (float)(Game1.draw_random.NextDouble() * MathHelper.TwoPi);

        public TankSprite(int pHeight, int pWidth, Color pColor, Gamemode gamemode, Ai ai)
            : base(pHeight, pWidth, 1.0f, Game1.tank_mainTex, pWidth == 22 ? 1 : pWidth / 25, null) {
            this.moveDisableTimer = new Timer(0.22d, true);
            this.dashPreventionTimer = new Timer(0.11d, true);
            this.weaponWheelTimer = new Timer(0.16d, true);
            collisionApplicability = new bool[Game1.tanks.Length];
            this.pauseTimer = new Timer(0.3d, true);
            this.dashTimer = new Timer(0.68d, false);
            this.rollMinDurTimer = new Timer(1.6d, false);
            this.spinStartVel = new Vector2(0f, -1f);
            this.suicideTimer = new Timer(1.1d, false);
            this.beepsDone = new bool[beepArray.Length];

            hurlingCount = 0;
            this.roundsWon = 0;
            this.dead = false;
            this.knockedDown = false;
            tankstate = TankState.normal;
            this.selectedWeapon = ProjectileType.bomb;
            this.health = GameVariables.tankHealth;
            this.damageSmokeTimer = (health / GameVariables.tankHealth) * 1.6f;
            this.vibrationTimer = new Timer(0d, false);
            this.shieldTimer = new Timer(1.4d, false);
            this.sonicWaveVibrationDelayTimer = new Timer(0.4d, false);
            this.rotation = 0;
            this.velocity = new Vector2(0, 0);
            this.activeMissile = null;
            this.activeMerv = null;
            this.shotPower.X = 1.0f;
            this.shotPower.Y = 2.0f;
            this.turretAngle = (float)Math.PI * 2.5f;
            for (int i = 0; i < weaponsInStock.Length; i++) {
                weaponsInStock[i] = GameConstants.InitialWeapons[i];
            }
            if (gamemode == default(Gamemode)) {
                weaponsInStock[0] = -1;
            }
            this.facing = Facing.LEFT;
            this.fireWaitTimer = 1.5f;
            this.origin = new Vector2(texture.Width / 2, texture.Height / 2 + 4);

            boundingSphere = new BoundingSphere(new Vector3(position.X, position.Y, 0), (height + width) / 2 * 0.5f);

            jetPackFlame = new AnimatedSprite(position, rotation, 40, 70, 25, 120, true, Game1.flamePIC,
                                              new Vector2(Game1.flamePIC.Width / 25 / 2, 3), null);
            initLoopingSounds();
            gunColor = getGunColor(color);
            this.ai = ai;

            for (int i = 0; i < weaponSelectRotation.Length; i++) {
                weaponSelectRotation[i] = (float)Game1.draw_random.NextDouble() * MathHelper.TwoPi;

            }
            initDecals();
        }

        public TankSprite(PlayerIndex playerIndex) {
            this.playerIndex = playerIndex;
        }

        private void initLoopingSounds() {
            SoundMgr.WavExecMgr.stopAllSpriteSounds(this, false);
            SoundMgr.WavExecMgr.Play_now(
                SoundEffectType.jetPackHeavy, position.X, this, true, true); // play loop jetpack nois (heavy sounds)
            SoundMgr.WavExecMgr.Pause(this, SoundEffectType.jetPackHeavy);
        }

        public void netSetDead(bool isDead) {
            this.dead = isDead;
        }

        public static Color getGunColor(Color baseColor) {
            Color resCol = Color.Red;
            float maxDiff = float.MinValue;
            foreach (var c in gunColors) {
                float diff = (baseColor.ToVector3() - c.ToVector3()).Length();
                if (diff > maxDiff) {
                    resCol = c;
                    maxDiff = diff;
                }
            }
            return resCol;
        }

        private void reduceVelocityByLandRub() {
            reduceVelocityByLandRub(TankCheckPoint.UGROUND_CHCK_LOWER);
        }

        private void reduceVelocityByLandRub(TankCheckPoint checkPoint) {
            velocity = reduceVelocityByLandRub(checkPoint, velocity);
        }

        private Vector2 reduceVelocityByLandRub(Vector2 velocity) {
            return reduceVelocityByLandRub(TankCheckPoint.UGROUND_CHCK_LOWER, velocity);
        }

        private Vector2 reduceVelocityByLandRub(TankCheckPoint checkPoint, Vector2 velocity) {
            Vector2 landNormal = Game1.getLandNormal(getTankCheckPoint(checkPoint));
            float vVelDot = Vector2.Dot(landNormal, velocity);
            if (vVelDot < 0) {
                velocity -= vVelDot * landNormal;
            }

            // send/update host velocities as velocity so that the client somehow transparently manage to sync with the host
            if (NetworkMgr.IsNetworkGame && !NetworkMgr.isLocalPlayer(this.netGamer.GamerName)) {
                this.hostVel = this.velocity;
            }
            return velocity;

        }

        public void update(GameTime gametime, bool doUpdateInput) {
            update(gametime, doUpdateInput, false);
        }

        public void update(GameTime gametime, bool doUpdateInput, bool simulationRun) {
            if (curAnimKey == CurrentAnim.WALK || curAnimKey == CurrentAnim.WALKBACK) {
                Vector2 hostVelocity = velocity;
                if (NetworkMgr.IsNetworkGame && !NetworkMgr.isLocalPlayer(this.netGamer.GamerName)) {
                    hostVelocity = this.hostVel;
                }
                float speed = hostVelocity.Length();
                float minSpeed = Math.Abs(this.commandMoveDirection.X) * 0.65f * 0.5f;
                speed = MathHelper.Clamp(speed, minSpeed, 0.65f);
                animationSpeed = speed * GameConstants.tankAnimProfiles[emoteCharacterType][curAnimKey].animationSpeed;
            }

            if (activeMissile == null && activeMerv == null && Game1.theGame.gameBegun) {
                fireWaitTimer -= (float)gametime.ElapsedGameTime.TotalSeconds;
            }
            if (!simulationRun) {
                if (isRolling) {
                    if (isDashCharging) {
                        this.rollRotation +=
                            Math.Sign(getDashDir().X) *
                            (float)Math.Pow(1d - this.dashTimer.currentTime / 0.68f, 1.5);
						this.rollRotation = MathHelper.WrapAngle(this.rollRotation);
                    }
                    else {
                        rollRotation +=
                            Math.Sign(velocity.X) * velocity.Length() * 0.13f;
                        this.rollRotation = MathHelper.WrapAngle(this.rollRotation);
                    }

                }
                base.update(gametime);
                dashTimer.update(gametime, 1);
                rollMinDurTimer.update(gametime, 1);
                moveDisableTimer.update(gametime, 1);
                dashPreventionTimer.update(gametime, 1);
                weaponWheelTimer.update(gametime, 1);
            }

            if (Dead && prevDead == false) {
                SoundMgr.stopSpriteSounds(this, false);
            }
            prevDead = Dead;

            if (position.Y <= -500) {
                velocity.Y = 0;
                position.Y = -499;
            }

            //Suicide BEEP beep beep
            if (commandSuicide) {
                // The timer runs down, so fraction goes from 0 to 1 as the fuse burns. With 50
                // beepArray entries over 1.1 seconds each slot lasts about 22 ms. Entry 1 plays
                // the short beep and entry 2 the final one.
                float fraction = 1f - (float)(suicideTimer.currentTime / suicideTimer.totalTime);
                suiPos = (int)(fraction * beepsDone.Length);
                if (suiPos < beepsDone.Length) {
                    // beepsDone makes sure each slot sounds only once, even when several frames
                    // land in the same slot.
                    if (!beepsDone[suiPos]) {
                        beepsDone[suiPos] = true;
                        if (beepArray[suiPos] == 1) {
                            SoundMgr.slidingPlaySoundFromSprite(
                                SoundEffectType.beep1, position.X, this, true);
                        }
                        else if (beepArray[suiPos] == 2) {
                            SoundMgr.slidingPlaySoundFromSprite(
                                SoundEffectType.beep2, position.X, this, true);
                        }
                    }
                }
            }
            if (!Dead) {
		        if (suicideTimer.isRunning) {
			        double fraction = suicideTimer.getFraction();
			        // The square root makes the warning glow stay large for most of the fuse and
			        // shrink quickly only near the end.
			        double curFraction = Math.Pow(1.0f - fraction, 0.5);
			        this.suicideHighlightRotation = MathHelper.WrapAngle(this.suicideHighlightRotation + 0.05f + ((float)Game1.draw_random.NextDouble() * 0.01f - 0.005f));
			        this.suicideHighlightScale = (float)curFraction * 1.15f;
		        }
		        else {
			        this.suicideHighlightScale *= 0.9f;
		        }
		        this.suicideTimer.update(gametime, 1);
            }

            emoticonTimer -= (float)gametime.ElapsedGameTime.TotalSeconds;
            changedWeaponIconTranspar -= (float)gametime.ElapsedGameTime.TotalSeconds;
            crateWeaponIconTranspar -= (float)gametime.ElapsedGameTime.TotalSeconds;
            damageSmokeTimer -= (float)gametime.ElapsedGameTime.TotalSeconds;
            if (tankBallsTranspar > 0) {
                tankBallsTranspar -= (float)gametime.ElapsedGameTime.TotalSeconds / 1.5f;
                ballHighlightRotation += 0.015f;
                if (tankBallsTranspar <= 0) {
                    tankBallsTranspar = 0;
                }
                else {
                    tankBallsAlpha = (tankBallsAlpha * 19 + 1) / 20;
                }
            }
            else if (tankBallsAlpha > 0.01f) {
                tankBallsAlpha = (tankBallsAlpha * 19) / 20;
            }
            else {
                showSpecialHighlight = false;
                tankBallsAlpha = 0;
            }

            // Smoke appears only below half health. The next puff is timed by remaining health:
            // 1.6 * (0.1 + 0.9 * h/H), so half health gives 0.88 s and near zero gives 0.16 s.
            if (!Dead && damageSmokeTimer < 0 && (health / GameVariables.tankHealth < 0.5f) && !simulationRun) {
                Vector2 perpendicularToV;
                Vector2 vNorm = velocity;
                this.clampMinVecs();
                if (!vNorm.Equals(Vector2.Zero))
                    vNorm.Normalize();
                if (Game1.random.Next(2) == 0)
                    perpendicularToV = new Vector2(-velocity.Y, velocity.X);
                else
                    perpendicularToV = new Vector2(velocity.Y, -velocity.X);
                if (!perpendicularToV.Equals(Vector2.Zero))
                    perpendicularToV.Normalize();

                Vector2 sPos = new Vector2(position.X, position.Y) + perpendicularToV * (float)(Game1.random.NextDouble() * 3 * 3);
                Color sCol = Color.LightGray;
                if (KnockedDown) {
                    sCol = new Color(110, 110, 110, 255);
                }
                Vector2 sHVel = new Vector2(0, -(0.15f + (float)Game1.random.NextDouble() * 0.4f));

                new SmokeParticle(sPos, sHVel, 0, 100 / 28f, sCol, Size.large, true);

                // Clamping the divisor to at least 10 stops a very small configured tank health
                // from making the interval huge.
                damageSmokeTimer = 1.6f * (0.1f + (0.9f) * (health / MathHelper.Clamp(GameVariables.tankHealth, 10, GameVariables.tankHealth)));

            }
            if (KnockedDown) {
                setTankAnimProfile(CurrentAnim.KNOCKED);
                // A knocked-down tank refills energy by 0.15 per update. At 100 it stands up with
                // an eighth of full health, which takes about 667 updates.
                energy += 0.15f;
                if (energy >= 100) {
                    energy = 0;
                    this.KnockedDown = false;
                    Dead = false;
                    health = GameVariables.tankHealth / 8f;
                    SoundMgr.playCrowd(CrowdEvent.knocked_down_revived, 1, this);
                }
            }
            oldPosition = new Vector2(position.X, position.Y);
            bool controlAllowed = doUpdateInput && moveDisableTimer.timeUp();
            updateInput(controlAllowed, simulationRun);
            float oldE = energy;
            // Energy recharges only during play and stops while any EMP is active.
            if (Game1.theGame.gameBegun && energy < 100 && Game1.EMPs.Count == 0) {
                energy += 0.05f * GameVariables.EnergyRate;
            }
            // Fires once each time energy crosses a multiple of 25. For example, 24.98 rising to
            // 25.03 gives 0 then 1, which flashes the energy balls to show a new charge is ready.
            if ((int)(energy / 25) > (int)(oldE / 25)) {
                tankBallsTranspar = 1.0f;
                showSpecialHighlight = true;
            }

            pauseTimer.update(gametime, 1);
            if (pauseTimer.timeUp()) {
                pauseTimer.reset();
                pauseTimer.stop();
                SoundMgr.WavExecMgr.Pause(this, SoundEffectType.jetPackHeavy);
            }
            vibrationTimer.update(gametime, 1);
            shieldTimer.update(gametime, 1);

            sonicWaveVibrationDelayTimer.update(gametime, 1);
            if (sonicWaveVibrationDelayTimer.isRunning && sonicWaveVibrationDelayTimer.timeUp()) {
                sonicWaveVibrationDelayTimer.stop();
                foreach (TankSprite tank in Game1.tanks) {
                    if (!tank.Dead) {
                        tank.startVibration(0.65f, 0.92f);
                    }
                }
            }

            // The rumble fades linearly with the time left. A strength of 0.8 with half the time
            // gone gives 0.4.
            if (vibrationTimer.isRunning) {
                if (!vibrationTimer.timeUp()) {
                    float curFrac = (float)vibrationTimer.currentTime / (float)vibrationTimer.totalTime;
                    float curStrength = initialStrength * curFrac;
                    Input.setGamePadVibration(playerIndex, curStrength, curStrength);
                }
            }
            // A dead tank always has its rumble cut, whatever time the timer has left.
            if (dead || vibrationTimer.timeUp()) {
                Input.setGamePadVibration(playerIndex, 0, 0);
                vibrationTimer.stop();
            }

            // currentWeapon mirrors selectedWeapon as an index from 0 to 5. No other weapon type
            // changes it.
            if (selectedWeapon == ProjectileType.bomb) {
                currentWeapon = 0;
            }
            else if (selectedWeapon == ProjectileType.largeBomb) {
                currentWeapon = 1;
            }
            else if (selectedWeapon == ProjectileType.mine) {
                currentWeapon = 2;
            }
            else if (selectedWeapon == ProjectileType.missile) {
                currentWeapon = 3;
            }
            else if (selectedWeapon == ProjectileType.merv) {
                currentWeapon = 4;
            }
            else if (selectedWeapon == ProjectileType.nuke) {
                currentWeapon = 5;
            }



            // The wheel only takes input after weaponWheelTimer runs out, so a quick tap of Back
            // never opens it.
            if (weaponWheelActive && weaponWheelTimer.timeUp()) {
                if (!this.storedTurretAngle.HasValue) {
                    this.storedTurretAngle = turretAngle;
                }
                // Eases the transparency toward 1 by 1/14 of the gap each frame. The closed wheel eases it
                // toward 0 by 1/7, so the wheel fades out faster than it fades in.
                weaponWheelTrans = (weaponWheelTrans * 13 + 1) / 14;

                // A squared length of 0.25 means the stick must be pushed past half its travel.
                // Smaller nudges keep the current selection, so letting the stick spring back does
                // not change it.
                if (commandWantedAim.LengthSquared() > 0.25f) {
                    int itmCount = this.weaponsInStock.Length - 1;
                    // Maps the right stick to a wheel slot. The last weaponsInStock entry is left
                    // out of the wheel, so with seven entries there are six slots of 60 degrees
                    // each. Adding PI moves the atan2 range from -PI..PI to 0..2PI. The final %
                    // itmCount folds a rounded angle of a full turn back onto slot 0.
                    float angle = (float)Math.PI + (float)Math.Atan2(-commandWantedAim.Y, commandWantedAim.X) % MathHelper.TwoPi;
                    float angleStep = MathHelper.TwoPi / itmCount;
                    int part = (int)Math.Round(angle / angleStep) % itmCount;
                    if (this.weaponWheelCurSelection != part) {
                        this.weaponWheelCurSelection = part;
                        SoundMgr.slidingPlaySound(SoundEffectType.click_toggleOn2, position.X);
                    }
                }
            }
            else {
                weaponWheelTrans = (weaponWheelTrans * 6 + 0) / 7;
            }

            // Below this threshold the wheel counts as hidden. All slots snap to zero so the next
            // opening starts from the centre.
            if (weaponWheelTrans > 0.000005f) {
                for (int i = 0; i < this.weaponsInStock.Length - 1; i++) {
                    float scaleWanted = weaponWheelActive ?
                        (weaponWheelCurSelection == i ? 1f : 0.75f) :
                        0.0f;
                    this.weaponSelectScale[i] = (this.weaponSelectScale[i] * 4 + scaleWanted) / 5;

                    float distScaleWanted = weaponWheelActive ?
                        (this.weaponWheelCurSelection == i ? 1f : 0.85f) :
                        0.0f;
                    this.weaponSelectDist[i] = (this.weaponSelectDist[i] * 4 + distScaleWanted) / 5;
                    byte alphaTarget = this.weaponWheelCurSelection == i ? (byte)255 : (byte)0;
                    this.weaponSelectHighlightAlpha[i] = (byte)((this.weaponSelectHighlightAlpha[i] * 11 + alphaTarget) / 12);
                    this.weaponSelectRotation[i] += 0.015f;
                    MathHelper.WrapAngle(this.weaponSelectRotation[i]);
                }
            }
            else {
                for (int i = 0; i < this.weaponsInStock.Length - 1; i++) {
                    this.weaponSelectScale[i] = 0f;
                    this.weaponSelectDist[i] = 0f;
                    this.weaponSelectHighlightAlpha[i] = 0f;
                }
            }

            // A shield hit pushes shieldXValue up to 3 in steps of 0.3, then drops it to 1 and
            // lets it fall back to 0 in steps of 0.15. The shield colour blends toward
            // shieldWantedColor by this value.
            if (shieldBeenHit && !shieldReachedHighestPointOfWhitenessLOL) {
                shieldXValue += 0.3f;
                if (shieldXValue >= 3) {
                    shieldXValue = 1;
                    shieldReachedHighestPointOfWhitenessLOL = true;
                }
            }
            if (shieldBeenHit && shieldReachedHighestPointOfWhitenessLOL) {
                shieldXValue -= 0.15f;
                if (shieldXValue <= 0) {
                    shieldXValue = 0;
                    shieldBeenHit = false;
                    shieldReachedHighestPointOfWhitenessLOL = false;
                }
            }

            if (shieldTimer.timeUp()) {
                shieldTimer.stop();
                shieldTimer.reset();
                shieldOn = false;
            }
            // The shield stops blocking once less than 20% of its 1.4 s is left, about the last
            // 0.28 s, while it is still drawn fading out.
            if (shieldTimer.currentTime / 1.4f < 0.2f) {
                shieldOn = false;
            }

            if (!dead) {
                // Pressing fire again while a guided missile is flying gives up control of it
                // instead of firing.
                if (commandShoot && !prevCommandShoot && activeMissile != null && activeMissile.controlAllowed) {
                    if (NetworkMgr.IsNetworkGame) {
                        NetworkMgr.p2p_send_gameScreen_command_missileDisconnect(this.activeMissile);
                    }
                    SoundMgr.slidingPlaySound(SoundEffectType.missileDeactivate, activeMissile.position.X);
                    SoundMgr.slidingPlaySound(SoundEffectType.missileEarlyEnd, activeMissile.position.X);
                    SoundMgr.WavExecMgr.stopAllSpriteSounds(activeMissile, false);
                    activeMissile.removeControl();
                }

                // Needs more than 25 energy and costs 25. A shield cannot be restarted until its
                // timer has stopped.
                if (commandShield && !shieldOn && !shieldTimer.isRunning && energy > 25) {
                    shieldOn = true;
                    shieldTimer.start();
                    energy -= 25;
                    tankBallsTranspar = 1.0f;
                    showSpecialHighlight = false;
                    startVibration(0.18f, 0.7f);
                }
                if (!KnockedDown) {
                    // EMP needs a full 100 energy but costs only 75, and it is locked out while
                    // knocked down.
                    if (commandEMP && energy >= 100) {
                        energy -= 75;

                        Game1.theGame.createEMP(position, tankPos);
                        if (NetworkMgr.IsNetworkGame) {
                            NetworkMgr.p2p_send_gameScreen_command_EMP(this);
                        }
                        showSpecialHighlight = false;
                        knockOffJump();
                    }
                }

                if (commandSonicWave && energy >= 75) {
                    energy -= 75;
                    tankBallsTranspar = 1.0f;
                    showSpecialHighlight = false;

                    Game1.theGame.createSonicWave(position, tankPos);
                    commandSonicWave = false;
                    startVibration(0.28f, 0.6f);
                    sonicWaveVibrationDelayTimer.reset();
                    sonicWaveVibrationDelayTimer.start();
                    if (NetworkMgr.IsNetworkGame) {
                        NetworkMgr.p2p_send_gameScreen_command_shockwave(this);
                    }
                    knockOffJump();
                }
                // A mid-roll hop only triggers when the ground is within 2 px below and the tank
                // is not being driven into the slope, a dot product above -0.2.
                bool onGround = isRolling && Landscape.landBelow(this.getTankCheckPoint(TankCheckPoint.BOTTOM), 2);
                if ((!NetworkMgr.IsNetworkGame || NetworkMgr.isLocalPlayer(netGamer.GamerName)) && onGround && commandHop &&
                    !isDashCharging && !isJumpAiming && Vector2.Dot(Game1.getLandNormal(getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER)), this.velocity) > -0.2) {
                    doRollingJump();
                }

                if (tankstate == TankState.normal) {
                    // Switches to falling only when the point below the tank is empty and there is
                    // enough open space under it. One missing pixel is not enough.
                    if (!Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.BELOW_BOTTOM)) &&
                        Game1.theGame.hasEnoughSpace(new Vector2(this.position.X, this.position.Y + CollisionDistanceFromBottom), CollisionDistanceFromBottom, 0.6f, 2)) {
                        tankstate = TankState.falling;
                        interuptDashIfCharging();
                    }

                    // A full jump costs 50 energy at takeoff, so it needs more than 50 here. A hop
                    // is free.
                    if (((commandJump && (energy > 50)) || commandHop) && !isRolling && !isJumpAiming && !Dead) {
                        float windupAngle = -1;
                        if (commandJump) {
                            curJumpType = JumpType.JUMP;
                            windupAngle = 85f;
                        }
                        else if (commandHop) {
                            curJumpType = JumpType.HOP;
                            windupAngle = 145f;
                            // A hop borrows the turret as its aiming arrow, so the real aim is
                            // saved and restored on liftoff or in knockOffJump.
                            this.storedTurretAngle = turretAngle;
                        }
                        isJumpAiming = true;

                        velocity *= 0.85f;

                        Vector2 tankUpVector = getVectorUpwardsRelativeToTank();
                        float upwardsAngle = (float)Math.Atan2(tankUpVector.Y, tankUpVector.X);
                        // jumpAngle uses the same reversed convention as turretAngle: it points
                        // opposite the upward vector. The windup arc is 85 degrees for a jump and
                        // 145 degrees for a hop, centred on that angle.
                        jumpAngle = upwardsAngle + (float)Math.PI;

                        lowerAngleLimit = jumpAngle - MathHelper.ToRadians(windupAngle) / 2;
                        upperAngleLimit = jumpAngle + MathHelper.ToRadians(windupAngle) / 2;

                        jumpPower = 1.0f;

                    }
                    else if (isJumpAiming) {
                        //Windup
                        if (tankstate == TankState.normal) {
                            float windupAngle = -1;
                            if (commandJump) {
                                windupAngle = 85f;
                            }
                            else if (commandHop) {
                                windupAngle = 145f;
                            }
                            velocity *= 0.85f;

                            Vector2 tankUpVector = getVectorUpwardsRelativeToTank();
                            float upwardsAngle = (float)Math.Atan2(tankUpVector.Y, tankUpVector.X) + (float)Math.PI;

                            lowerAngleLimit = upwardsAngle - MathHelper.ToRadians(windupAngle) / 2;
                            upperAngleLimit = upwardsAngle + MathHelper.ToRadians(windupAngle) / 2;
                        }

                        //Jump aiming powerup
                        if ((curJumpType == JumpType.JUMP && commandJump) || (curJumpType == JumpType.HOP && commandHop)) {
                            setTankAnimProfile(CurrentAnim.PREP_JUMP);
                            if (jumpAimFade < 255f) {
                                jumpAimFade += 5f;
                            }

                            // jumpPower tends toward 12 for a jump. Rumble starts above 20% charge
                            // and a jitter is added to the arrow above 60%.
                            float windupFraction = jumpPower / 12f;
                            if (windupFraction > 0.20f) {
                                this.startVibration(windupFraction * 0.225f, 0.20f);
                            }
                            const float maxJiggle = 3.2f;
                            const float minBeforeJiggle = 0.6f;
                            randomJiggle = new Vector2(0, 0);
                            if (windupFraction > minBeforeJiggle) {

                                float randX = -maxJiggle / 2 + (float)Game1.draw_random.NextDouble() * windupFraction * maxJiggle;
                                float randY = -maxJiggle / 2 + (float)Game1.draw_random.NextDouble() * windupFraction * maxJiggle;

                                randomJiggle = new Vector2(randX, randY);
                            }

                            if (!simulationRun) {
                                if (commandMoveDirection.Length() > 0) {
                                    float newAngleWanted = (float)(Math.PI - Math.Atan2(this.commandMoveDirection.Y, this.commandMoveDirection.X));
                                    // Shortest-way blend: when the two angles are more than PI
                                    // apart, one of them is shifted by 2PI first. This keeps the
                                    // smoothing from swinging the long way round, for example from
                                    // 350 degrees to 10 degrees.
                                    if (Math.Abs(newAngleWanted - this.jumpAngle) < Math.PI) {
                                        this.jumpAngle = (this.jumpAngle * 7 + newAngleWanted) / 8;
                                    }
                                    else if (newAngleWanted < this.jumpAngle) {
                                        this.jumpAngle = (this.jumpAngle * 7 + newAngleWanted + (float)Math.PI * 2) / 8;
                                    }
                                    else {
                                        this.jumpAngle = (this.jumpAngle * 7 + newAngleWanted - (float)Math.PI * 2) / 8;
                                    }
                                }
                                // The clamp keeps the jump within the windup arc set when aiming
                                // began, even if the stick points outside it.
                                jumpAngle = MathHelper.Clamp(jumpAngle, lowerAngleLimit, upperAngleLimit);

                                if (curJumpType == JumpType.JUMP) {
                                    // Each frame closes 1/57 of the gap to 12 for a jump, or 1/29
                                    // of the gap to 4.6 for a hop, so holding longer gives a
                                    // stronger launch with diminishing returns.
                                    jumpPower = (jumpPower * 56 + 12f) / 57;
                                }
                                else {
                                    jumpPower = (jumpPower * 28 + 4.6f) / 29;
                                }

                                float wanted = jumpAngle + (float)Math.PI;
                                if (Math.Abs(wanted - this.turretAngle) < Math.PI) {
                                    this.turretAngle = (this.turretAngle * 3 + wanted) / 4;
                                }
                                else if (wanted < this.turretAngle) {
                                    this.turretAngle = (this.turretAngle * 3 + wanted + (float)Math.PI * 2) / 4;
                                }
                                else {
                                    this.turretAngle = (this.turretAngle * 3 + wanted - (float)Math.PI * 2) / 4;
                                }
                                if (this.turretAngle < 0) {
                                    this.turretAngle += (float)(Math.PI * 2);
                                }
                                if (this.turretAngle > (float)(Math.PI * 2)) {
                                    this.turretAngle -= (float)(Math.PI * 2);
                                }
                            }
                        }
                    }

                    //Shake R Bake
                    if (isJumpAiming) {
                        // Releasing the held button launches. Only the owning machine does this,
                        // and remote tanks follow by network messages.
                        if ((curJumpType == JumpType.JUMP && !commandJump) || (curJumpType == JumpType.HOP && !commandHop)) {
                            if (!NetworkMgr.IsNetworkGame || NetworkMgr.isLocalPlayer(netGamer.GamerName))
                                this.doLiftoff(false);
                        }
                    }

                    if (!isRolling && commandJetpackLift > 0.1f && !KnockedDown && !isPrecisionAiming) {
                        // Starting to fly with an empty tank spends one stocked jetpack unit to
                        // refill the fuel to just under 10.
                        if (weaponsInStock[6] > 0 && jetPackFuel <= 0) {
                            jetPackFuel = 9.9999f;
                            weaponsInStock[6]--;
                        }
                        Vector2 pos = position + velocity + getVectorUpwardsRelativeToTank() * 2 + getVectorUpwardsRelativeToTank() * 1;
                        bool isOutside = false;
                        for (int i = 0; i < 4; i++) {
                            if (position.Y >= 0 && !Game1.isInsideLandscape(pos))
                                isOutside = true;
                        }

                        // A stock of -1 means unlimited jetpack, so no fuel is needed.
                        if (!isJumpAiming && (jetPackFuel > 0 || weaponsInStock[6] == -1) && isOutside) {
                            tankstate = TankState.flying;
                            Vector2 vectorUp = new Vector2(0, -1);
                            int leastMargin = 15;
                            if (position.X > leastMargin || position.X < 1600 - leastMargin)
                                vectorUp = getVectorUpwardsRelativeToTank();
                            position += vectorUp * 2;
                            velocity += vectorUp * 1;

                            SoundMgr.WavExecMgr.Resume(
                                this, SoundEffectType.jetPackHeavy); // unpause loop jetpack nois (heavy sounds)
                        }
                    }

                }
                else if (tankstate == TankState.falling) {
                    if (velocity.Y > 0 || isRolling) {
                        if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER))) {
                            // landedTime is the impact speed times 4, capped at 25. Values under
                            // 10 are dropped, so only hard landings show the crouch animation.
                            landedTime = (int)MathHelper.Clamp(velocity.Y * 4, 0, 25);
                            if (landedTime < CollisionDistanceFromBottom)
                                landedTime = 0;

                            if (!isRolling)
                                moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER), !isRolling);

                            reduceVelocityByLandRub();
                            tankstate = TankState.normal;
                        }
                    }

                    // From falling, the jetpack can only restart if the tank was not shot out of
                    // the sky during this flight.
                    if (!isRolling && commandJetpackLift > 0.1f && !KnockedDown && (jetPackFuel > 0 || weaponsInStock[6] == -1 || weaponsInStock[6] > 0) && !hitWhenFlying && !isPrecisionAiming) {
                        tankstate = TankState.flying;
                        SoundMgr.WavExecMgr.Resume(
                            this, SoundEffectType.jetPackHeavy); // unpause loop jetpack nois (heavy sounds)
                    }
                }
                else if (tankstate == TankState.flying) {
                    if (velocity.Y > -1.5f) {
                        if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FLY_CHECK_LEFT)) || Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FLY_CHECK_RIGHT))) {
                            // A squared speed of 35 is about 5.9 px per frame. Slower contact
                            // lands the tank. Faster contact only pushes it out of the ground and
                            // keeps it flying.
                            if (velocity.LengthSquared() < 35) {
                                landedTime = (int)MathHelper.Clamp(velocity.Y * 4, 0, 25);
                                if (landedTime < CollisionDistanceFromBottom)
                                    landedTime = 0;

                                moveBackFromLand(getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER), false);
                                reduceVelocityByLandRub();
                                Vector2 landNormal = Game1.getLandNormal(getTankCheckPoint(TankCheckPoint.BOTTOM));
                                tankRotNormAngle = (float)Math.Atan2(landNormal.X, -landNormal.Y);
                                this.rotation = tankRotNormAngle;
                                tankstate = TankState.normal;

                                this.stopAllJetpackNoises(true);

                                startVibration(0.32f, 0.2f);
                            }
                            else {
                                moveBackFromLand(getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER), false);
                                reduceVelocityByLandRub(TankCheckPoint.UGROUND_CHCK_LOWER);
                                startVibration(0.32f, 0.2f);
                            }
                        }
                    }

                    // Out of fuel with no stock left and not unlimited: the tank drops.
                    if (weaponsInStock[6] <= 0 && weaponsInStock[6] != -1 && jetPackFuel <= 0) {
                        tankstate = TankState.falling;

                        this.stopAllJetpackNoises(true);
                    }
                }

                bool dashStarted = false;
                if (canDash) {
                    if (tankstate != TankState.hurling) {
                        if (!Dead) {
                            if (commandDash && dashPreventionTimer.timeUp()) {
                                // A dash normally needs a fresh press, but while falling holding
                                // the button is enough.
                                if (!prevCommandDash || tankstate == TankState.falling) {
                                    if (!KnockedDown && !isJumpAiming) {
                                        if (!NetworkMgr.IsNetworkGame ||
                                            NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                                            dashStarted = true;
                                            this.spinStartVel = new Vector2(velocity.X, velocity.Y);
                                            setTankAnimProfile(CurrentAnim.ROLLING);
                                            if (!isDashCharging) {
                                                isRolling = true;
                                                canDash = false;
                                                // On the ground the dash first charges for 0.68 s
                                                // with the tank held still. In the air the charge is
                                                // only 0.05 s and doDash launches at once.
                                                if (tankstate == TankState.normal) {
                                                    this.dashTimer.completeResetTo(0.68f);
                                                } else {
                                                    this.dashTimer.completeResetTo(0.05f);
                                                }
                                                
                                                rollRotation = 0;
                                                if (tankstate == TankState.normal) {
                                                    velocity = Vector2.Zero;
                                                    dashTimer.start();
                                                    isDashCharging = true;

                                                    SoundMgr.slidingPlaySoundFromSprite(
                                                        SoundEffectType.spinCharge, position.X, this, true);
                                                }
                                                else {
                                                    this.doDash();
                                                }

                                                if (tankstate == TankState.flying) {
                                                    tankstate = TankState.falling;
                                                }
                                            }
                                            else {
                                                this.isRolling = true; //dash charge should also roll
                                                canDash = false;
                                            }

                                        }    
                                    }
                                }
                            }
                        }
                    }
                }
                // The charge ends on its own when dashTimer runs out, unless a dash started this
                // frame or the tank is knocked down.
                if (!dashStarted && isDashCharging && dashTimer.timeUp() && !KnockedDown) {
                    this.doDash();
                }

                if (!NetworkMgr.IsNetworkGame ||
                    NetworkMgr.isLocalPlayer(
                        netGamer.GamerName)) { //this gets kinda messy when networking hopping onto a roll which we should be able to do mid roll... but not to start roll.
                    // The roll ends only after its minimum duration and once the dash button is
                    // released. Being hurled always ends it.
                    if (isRolling && rollMinDurTimer.timeUp()) {
                        if ((!isDashCharging && !commandDash) || tankstate == TankState.hurling) {
                            isRolling = false;
                            setTankAnimProfile(tankstate == TankState.normal ? CurrentAnim.IDLE : CurrentAnim.FALL);
                            this.setWaitTimer(this.selectedWeapon);
                        }
                    }
                }
                // The roll trail keeps up to 20 past positions. Its alpha fades at 0.85 per frame
                // once rolling stops, at 0.9 after the minimum duration, and both stack.
                if (this.rollAlpha > 0.01f) {
                    if (!isRolling) {
                        rollAlpha *= 0.85f;
                    }
                    if (rollMinDurTimer.timeUp()) {
                        rollAlpha *= 0.9f;
                    }
                    if (rollAlpha > 0.01f) {
                        this.prevRollPositions.Enqueue(new RollPrevPos(this.drawPosition, rollRotation));
                        if (this.prevRollPositions.Count > 20) {
                            this.prevRollPositions.Dequeue();
                        }
                    }
                    else {
                        rollAlpha = 0f;
                        this.prevRollPositions.Clear();
                    }
                }

                switch (tankstate) {
                    case TankState.normal: {
                            // this state is for: normal moving and flying through rolling and moving on land surface
                            // (upwards and elswise
                            if (!isRolling) {
                                canDash = true;
                            }
                            hitWhenFlying = false;
                            this.rotation = this.tankRotNormAngle;
                            // The land normal angle is turned into the direction along the slope.
                            // Walking velocity is set along this vector.
                            this.landNormalVec.X = (float)Math.Sin((Math.PI / 2) - tankRotNormAngle);
                            this.landNormalVec.Y = (float)Math.Cos((Math.PI / 2) - tankRotNormAngle);
                            // moving around
                            if (landedTime > 0)
                                landedTime--;

                            if (!KnockedDown && !isRolling && !isJumpAiming) {
                                // Stick values under 0.2 in both local and network input count as
                                // standing still.
                                if (Math.Abs(commandMoveDirection.X) < 0.2f && Math.Abs(networkCommandMoveDirection.X) < 0.2f || isJumpAiming || isPrecisionAiming) {
                                    if ((landedTime > 0 || commandMoveDirection.Y < -0.33f || networkCommandMoveDirection.Y < -0.33f) && GameConstants.tankAnimProfiles[emoteCharacterType].ContainsKey(CurrentAnim.PREP_JUMP)) {
                                        setTankAnimProfile(CurrentAnim.PREP_JUMP);
                                    }
                                    else {
                                        setTankAnimProfile(CurrentAnim.IDLE);
                                    }
                                }
                                else if ((int)this.headEffect == ((commandMoveDirection.X > 0 || networkCommandMoveDirection.X > 0) ? (int)SpriteEffects.None : (int)SpriteEffects.FlipHorizontally)) {
                                    setTankAnimProfile(CurrentAnim.WALK);
                                }
                                else {
                                    setTankAnimProfile(CurrentAnim.WALKBACK);
                                }
                            }
                            if (isRolling) {
                                Vector2 landNormall = Game1.getLandNormal(getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER));
                                if (!isDashCharging) {
                                    velocity += new Vector2(0, GameVariables.Gravity);
                                }

                                // A rolling tank whose velocity points away from the ground leaves
                                // it and starts falling. Otherwise the into-ground part of the
                                // velocity is removed.
                                if (Vector2.Dot(landNormall, velocity) > 0) {
                                    tankstate = TankState.falling;
                                }
                                else {
                                    reduceVelocityByLandRub();
                                }
                            }
                            // Collision detection etc.
                            float moveAwaySpeed = 0.5f;
                            float moveUp = 1.0f;
                            Vector2 lowerLandCheckPoint = getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER);
                            Vector2 upperLandCheckPoint = getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_UPPER);
                            int yPos;

                            // Moving upward on foot checks the column 7 to 12 px above the lower
                            // check point. If land is there, the tank stops, which keeps it from
                            // climbing into overhangs.
                            if (velocity.Y < 0 && !isRolling) {
                                Vector2 possiblePos = lowerLandCheckPoint + velocity;
                                if (isBlocked(possiblePos, 12, 7, out yPos)) {
                                    velocity = Vector2.Zero;
                                }
                            }

                            if (Game1.isInsideLandscape(lowerLandCheckPoint)) {
                                if (isRolling) {
                                    moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER), false);
                                }
                                else {
                                    moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER), false);
                                    // While the lower point is inside land the tank is lifted 0.5
                                    // px per frame. When it is clear but near the surface it is
                                    // lowered 1 px, so it follows slopes.
                                    position.Y -= moveAwaySpeed;
                                    belowGroundCounter++;

                                }
                            }
                            else {
                                if (!Game1.isInsideLandscape(upperLandCheckPoint) && Landscape.landBelow(position, 15) && !isRolling) {
                                    position.Y += moveUp;
                                }
                                belowGroundCounter = 0;
                            }
                        }
                        break;

                    case TankState.hurling: {
                            this.setTankAnimProfile(CurrentAnim.HURL);
                            // A hurled tank spins faster the faster it moves vertically, and the
                            // turret turns with the body.
                            if (velocity.Y < 0)
                                rotation -= velocity.Y / 6;
                            else
                                rotation += velocity.Y / 6;

                            velocity.Y += GameVariables.Gravity;
                            this.turretAngle = rotation;
                        }
                        break;

                    case TankState.falling: {
                            if (!isRolling) {
                                setTankAnimProfile(CurrentAnim.FALL);
                            }

                            if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FALL_LEFT))) {
                                moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.FALL_LEFT), !isRolling);
                                reduceVelocityByLandRub(TankCheckPoint.FALL_LEFT);
                            }
                            else if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FALL_RIGHT))) {
                                moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.FALL_RIGHT), !isRolling);
                                reduceVelocityByLandRub(TankCheckPoint.FALL_RIGHT);
                            }

                            if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FLY_TOP))) {
                                moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.FLY_TOP), !isRolling);
                                reduceVelocityByLandRub(TankCheckPoint.FLY_TOP);
                            }
                            if (!isDashCharging)
                                velocity.Y += GameVariables.Gravity;
                            // The falling tank leans toward its direction of travel. Adding 14 to
                            // Y keeps the lean small unless the sideways speed is large, and it is
                            // eased in at 1/31 per frame.
                            Vector2 tmpV = velocity.Y >= 0 ? velocity : -velocity;
                            tmpV.Y += 14;
                            float wantedAngle = MathHelper.WrapAngle((float)(Math.Atan2(tmpV.Y, tmpV.X) - Math.PI / 2));
                            this.rotation = MathHelper.WrapAngle(this.rotation);
                            int factor = 30;
                            if (Math.Abs(wantedAngle - this.rotation) < Math.PI) {
                                this.rotation = (this.rotation * factor + wantedAngle) / (factor + 1);
                            }
                            else if (wantedAngle < this.rotation) {
                                this.rotation = (this.rotation * factor + wantedAngle + (float)Math.PI * 2) / (factor + 1);
                            }
                            else {
                                this.rotation = (this.rotation * factor + wantedAngle - (float)Math.PI * 2) / (factor + 1);
                            }
                        }
                        break;

                    case TankState.flying: {
                            // this state is for: Flying through the skies of the game
                            if (!isRolling) {
                                canDash = true;
                            }
                            // Thrust below 0.25 shows gliding. Above that the flame animation
                            // speed scales with trigger pressure.
                            if (commandJetpackLift <= 0.25f) {
                                setTankAnimProfile(CurrentAnim.FLY);
                            }
                            else {
                                setTankAnimProfile(CurrentAnim.FLY_THRUST);
                                animationSpeed = commandJetpackLift * GameConstants.tankAnimProfiles[emoteCharacterType][curAnimKey].animationSpeed;
                            }

                            if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FLY_LEFT))) {
                                moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.FLY_LEFT), true);
                                reduceVelocityByLandRub(TankCheckPoint.FLY_LEFT);
                            }
                            else if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FLY_RIGHT))) {
                                moveBackFromLand(getTankCheckPoint(TankCheckPoint.FLY_RIGHT), true);
                                reduceVelocityByLandRub(TankCheckPoint.FLY_RIGHT);
                            }
                            if (Game1.isInsideLandscape(getTankCheckPoint(TankCheckPoint.FLY_TOP))) {
                                moveBackFromLand(this.getTankCheckPoint(TankCheckPoint.FLY_TOP), true);
                                reduceVelocityByLandRub(TankCheckPoint.FLY_TOP);
                            }

                            int xRightBoundary = 1600 - 10;
                            int xLeftBoundary = 10;
                            if (position.X < xLeftBoundary) {
                                position.X = xLeftBoundary;
                                if (velocity.X < 0)
                                    velocity.X = 0;
                            }
                            if (position.X > xRightBoundary) {
                                position.X = xRightBoundary;
                                if (velocity.X < 0)
                                    velocity.X = 0;
                            }

                            setJetpackVolume(commandJetpackLift);
                            Vector2 vup;
                            vup = new Vector2();
                            vup = getVectorUpwardsRelativeToTank();

                            if (commandJetpackLift > 0.1f && !KnockedDown) {
                                if (weaponsInStock[6] != -1) {
                                    jetPackFuel -= (float)gametime.ElapsedGameTime.TotalSeconds * commandJetpackLift;
                                }

                                // Below y = 85 the full thrust applies. Above it only a weak lift
                                // is given, so the tank hovers near the top.
                                if (position.Y > 85) //keeps jets from leaving the screen
							    {
                                    // AI tanks thrust straight up. Human tanks thrust along the
                                    // tank's own up vector, so tilting steers.
                                    if (ai == null) {
                                        velocity += vup * (1 + commandJetpackLift * 2) * 0.22f / 3;
                                    } else {
                                        velocity.Y -= (1 + commandJetpackLift * 2) * 0.22f / 3;
                                    }
                                } 
							    else {
                                    if (ai == null) {
                                        velocity += vup * 0.22f / 1.75f;
                                    } else {
                                        velocity.Y -= 0.22f / 1.75f;
                                    }
                                }

                                if (commandJetpackLift > 0.1f) {
                                    jetPackFlame.width = (int)(jetFlameWidth * commandJetpackLift + Game1.random.NextDouble() * 10);
                                    jetPackFlame.height = (int)(jetFlameHeight * commandJetpackLift + Game1.random.NextDouble() * 10);
                                }
                                jetPackFlame.color = Color.White;
                            }
                            else if (commandJetpackLift <= 0.1f && !KnockedDown) {
                                if (weaponsInStock[6] != -1) {
                                    // Idling in the air still burns fuel at a tenth of the rate
                                    // and gives a small lift.
                                    jetPackFuel -= (float)gametime.ElapsedGameTime.TotalSeconds / 10;
                                }

                                if (ai == null) {
                                    velocity += vup * 0.22f / 10;
                                } else {
                                    velocity.Y -= 0.22f / 10;
                                }

                                jetPackFlame.width = (int)(jetFlameWidth / 1.7f + Game1.random.NextDouble() * 5);
                                jetPackFlame.height = (int)(jetFlameHeight / 1.7f + Game1.random.NextDouble() * 5);
                                jetPackFlame.color = Color.LightGray;
                            }

                            if (jetPackFlame.width < jetFlameWidth / 1.7f) {
                                jetPackFlame.width = (int)(jetFlameWidth / 1.7f + Game1.random.NextDouble() * 5);
                            }
                            if (jetPackFlame.height < jetFlameHeight / 1.7f) {
                                jetPackFlame.height = (int)(jetFlameHeight / 1.7f + Game1.random.NextDouble() * 5);
                            }

                            velocity.X += 0.12f * commandMoveDirection.X * (0.5f + (0.5f * commandJetpackLift)); // down with the left and right
                                                                                                                 // movement
                            velocity.Y += GameVariables.Gravity;

                            if (Math.Abs(velocity.X) > 4) {
                                velocity.X *= 0.977f;
                            }
                            if (Math.Abs(velocity.Y) > 4) {
                                velocity.Y *= 0.977f;
                            }
                            if (position.Y <= 85) {
                                if (velocity.Y < 0) {
                                    velocity.Y = 0;
                                }
                            }
                            else {
								// Shrinks upward speed until 20 frames of travel would stay below
								// y = 85, so the tank slows before reaching the ceiling instead of
								// hitting it.
								while (position.Y + 20 * velocity.Y < 85 && velocity.Y < 0) {
                                    velocity.Y *= 0.95f;
                                }
                            }
                            if (position.X <= 10 && velocity.X < 0) {
                                velocity.X = 0;
                            }
                            else {
                                // The same look-ahead is used for the side walls, over 9 frames.
                                while (position.X + 9 * velocity.X < 10 && velocity.X < 0) {
                                    velocity.X *= 0.95f;
                                }
                            }
                            int xRightEdge = 1600 - 10;
                            if (position.X >= xRightEdge && velocity.X > 0) {
                                velocity.X = 0;
                            }
                            else {
                                while (position.X + 9 * velocity.X > xRightEdge && velocity.X > 0) {
                                    velocity.X *= 0.95f;
                                }
                            }
                            // An empty tank in flight spends the next stocked unit right away.
                            if (jetPackFuel <= 0 && weaponsInStock[6] > 0) {
                                jetPackFuel = 9.9999f;
                                weaponsInStock[6]--;
                            }

                            if (facing == Facing.LEFT) {
                                // Tilts the tank toward its sideways speed, scaled so that 4 px
                                // per frame gives a fixed lean.
                                float offsetFactor = velocity.X / (-4);
                                rotation = (float)(MathHelper.TwoPi - MathHelper.ToRadians(7) * Math.PI * offsetFactor);
                            }
                            else {
                                float offsetFactor = velocity.X / (4);
                                rotation = (float)(MathHelper.ToRadians(7) * Math.PI * offsetFactor);
                            }
                        }
                        break;
                }

                // avoid extreme motion
                if (velocity.LengthSquared() > 600) {
                    if (velocity != Vector2.Zero) {
                        velocity = Vector2.Normalize(velocity);
                    }
                    velocity *= (float)Math.Sqrt(600);
                }

                // The tank does not move while charging a dash or while dead. Velocity is still
                // kept.
                if (!this.isDashCharging && !dead) { // should not gain velocity when charging dashes
                    position += velocity; // global positing updating calculation bing-bong!
                }

                prevPosition = position;

                int xRightLimit = 1600 - 15;
                // Flying and hurled tanks use their own edge handling, so the 15 px side clamp is
                // skipped for them.
                if (tankstate != TankState.hurling && tankstate != TankState.flying) {
                    if (position.X <= 15) {
                        position.X = 15;
                        if (velocity.X < 0)
                            velocity.X *= 0.93f;
                    }
                    if (position.X >= xRightLimit) {
                        position.X = xRightLimit;
                        if (velocity.X > 0)
                            velocity.X *= 0.93f;
                    }
                }
            }

            if (!simulationRun) {
                updateDrawPos();
            }

            #region Calculate turret origins
            if (KnockedDown) {
                Vector2 vUp = Vector2.Transform(new Vector2(0, 8), Matrix.CreateRotationX(drawRotation));
                Vector2 vR = this.getVectorUpwardsRelativeToTank();
                turretOrigin = position + vUp + new Vector2(vR.Y, -vR.X) * 6f;
            }
            else {
                Vector2 vUp = this.getVectorUpwardsRelativeToTank();
                turretOrigin = (vUp * 6) + position;
            }

            boundingSphere.Center = new Vector3(position.X, position.Y, 0);
            
            // This is the real movement this frame, including pushes out of land, not just the
            // velocity.
            actualVelocity = position - oldPosition;
            #endregion Calculate turret origins

            // Keeps a dead tank's energy and health at zero, whatever set them during this update.
            if (Dead) {
                energy = 0;
                health = 0;
            }

            if (!simulationRun) {
                if (activeMissile != null) {
                    if (!activeMissile.active) {
                        activeMissile = null;
                    } else {
                        Vector2 origin = tankstate == TankState.hurling ? position : arrowOriginPos;
                        Vector2 diff = activeMissile.position - origin;
                        if (diff != Vector2.Zero) {
                            diff.Normalize();
                        }
                        float acc = Vector2.Dot(activeMissile.velocity, diff) / 5;
                        // The dashed guide line moves outward faster when the missile moves away
                        // from the tank. Wrapping at 14 keeps the offset inside one dash spacing.
                        missileAimOffset += 1.5f + (acc < 0 ? 0 : acc);
                        missileSineOffset += 0.075f + (acc < 0 ? 0 : acc / 25);
                        if (missileSineOffset > Math.PI * 2) {
                            missileSineOffset -= (float)(Math.PI * 2);
                        }
                        if (missileAimOffset >= 14) {
                            missileAimOffset -= 14;
                        }
                    }
                }
            }

            // rotation is wrapped to -PI..PI before drawRotation eases toward it by 1/3 per frame
            // the short way round. While rolling the roll spin is used directly.
            rotation = MathHelper.WrapAngle(rotation);
            if (isRolling) {
                drawRotation = rollRotation;
            }
            else if (Math.Abs(rotation - drawRotation) < (float)Math.PI) {
                drawRotation = (drawRotation * 2 + rotation) / 3;
            }
            else if (rotation < drawRotation) {
                drawRotation = (drawRotation * 2 + rotation + (float)(Math.PI * 2)) / 3;
            }
            else {
                drawRotation = (drawRotation * 2 + rotation - (float)(Math.PI * 2)) / 3;
            }

            if (ears != null) {
                ears.update(gametime);
            }

            jetPackFlame.setPos(drawPosition);
            jetPackFlame.update(gametime);

            // prevFireWaitTimer keeps this frame's value for next frame's comparison.
            this.prevFireWaitTimer = this.fireWaitTimer;
        }

        /// <summary>
        /// Launches the tank from a jump or hop. A full jump costs 50 energy. Above 80% charge it
        /// leaves a small crater with a loud boom, above 63% a tiny crater, and below that it only
        /// leaves a dent. With ignoreForce the effects still play, but the position and velocity
        /// are restored.
        /// </summary>
        public void doLiftoff(bool ignoreForce) {
            int radiusClosest = 12;
            int radiusEffect = 8;
            CraterSize craterSize = (CraterSize)(-1);
            SoundEffectType sound = SoundEffectType.smallJumpBoom;

            if (curJumpType == JumpType.JUMP) {
                startVibration(0.48f, 0.2f);

                //Cost of energy
                energy -= 50;
                tankBallsTranspar = 1.0f;
                showSpecialHighlight = false;

                //Actual jump
                startVibration(0.65f, 0.25f);
                jumpAimFade = 0f;
                isJumpAiming = false;

                float jumpFrac = jumpPower / 12f;

                //Different versions of jumps
                if (jumpFrac > 0.8f) {
                    craterSize = CraterSize.small;
                    radiusClosest = 18;
                    radiusEffect = 12;
                    sound = SoundEffectType.largeJumpBoom;
                }
                else if (jumpFrac > 0.63f) {
                    craterSize = CraterSize.tiny;
                    radiusClosest = 15;
                    radiusEffect = 10;
                    sound = SoundEffectType.medJumpBoom;
                }
            }

            float tAng = (float)(this.turretAngle - Math.PI);
            Vector2 tankFacing = new Vector2((float)Math.Sin(Math.PI * 2.5 - tAng), (float)Math.Cos(Math.PI * 2.5 - tAng));
            Vector2 pos = this.turretOrigin + tankFacing * 17;
            float top = Game1.theGame.landscape.getLandHeight(pos);
            float bottom = this.position.Y + (this.height / 2) + 2;
            Vector2 liftoffPoint;
            // If the ground under the turret is within 10 px of the tank's feet, the crater goes
            // on that ground. Otherwise it goes at the feet.
            if (Math.Abs(top - bottom) < 10) {
                liftoffPoint = new Vector2(pos.X, (float)top);
            }
            else {
                liftoffPoint = new Vector2(pos.X, (float)bottom);
            }

            Vector2 landNorm = Game1.getLandNormal(liftoffPoint);
            Vector2 craterPos = liftoffPoint;
            // -1 is used as "no crater". The crater is moved into the land along the normal by its
            // size in pixels.
            if ((int)craterSize != -1) {
                craterPos -= landNorm * (int)craterSize;
            }

            if (!NetworkMgr.IsNetworkGame || netGamer.IsLocal) {
                doJumpEffects(this, radiusClosest, radiusEffect, craterPos, landNorm);
                if (NetworkMgr.IsNetworkGame && NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                    NetworkMgr.p2p_send_gameScreen_command_doHopEffects(this, radiusClosest, radiusEffect, (int)craterSize, liftoffPoint, landNorm);
                }
            }


            Vector2 resultVec = new Vector2();
            // Turns jumpAngle into a unit vector. The 3PI/2 offset undoes the reversed angle
            // convention used for aiming.
            resultVec.X = (float)Math.Sin((Math.PI * 3 / 2) - jumpAngle);
            resultVec.Y = (float)Math.Cos((Math.PI * 3 / 2) - jumpAngle);
            if (!resultVec.Equals(Vector2.Zero))
                resultVec.Normalize();


            Vector2 tempPos = position;
            Vector2 tempVelocity = velocity;
            position += resultVec * 2f;
            velocity += resultVec * jumpPower;
            if (curJumpType == JumpType.JUMP) {
                rotation = (float)Math.Atan2(velocity.Y, velocity.X) + (float)(Math.PI / 2);
                turretAngle = rotation + (float)(Math.PI / 2);
            }

            if (ignoreForce) {
                position = tempPos;
                velocity = tempVelocity;
            }
            else {

                if (this.storedTurretAngle.HasValue) {
                    this.turretAngle = this.storedTurretAngle.Value;
                }
                if ((int)craterSize != -1) {
                    // A client carves its own crater without sending it the usual way, then
                    // reports the deformation to peers explicitly.
                    if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT) {
                        Game1.theGame.makeCrater(craterSize, liftoffPoint, false, this, false, true, -1, false, false);
                        NetworkMgr.p2p_gameScreen_command_landscapeDeformation(null, this.tankPos, craterSize,
                            liftoffPoint, true);
                    }
                    else {
                        Game1.theGame.makeCrater(craterSize, liftoffPoint, false, this, false, true, -1, true, false);
                    }
                    if (!NetworkMgr.IsNetworkGame || !NetworkMgr.ONLY_CHECK_TANK_ON_EXPLOSION_HOST ||
                        NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                        // A strong jump hits every other tank as a medium explosion at the liftoff
                        // point. When only the host checks tanks, other machines skip this.
                        Game1.tanks.Where(tank => tank != this).ToList().ForEach(tank => {
                            tank.checkTankOnExpolosion(null, liftoffPoint, CraterSize.medium, false, tankPos, false);
                        });
                    }
                }
                else {
                    Game1.theGame.makeCrater(CraterSize.tiny, liftoffPoint + new Vector2(0, 3), false, this, false, true, -1, false, false);
                }
            }

            SoundMgr.slidingPlaySound(sound, position.X);
            startVibration(0.42f, 0.22f);

            dashPreventionTimer.reset();
            dashPreventionTimer.start();

            knockOffJump();
            tankstate = TankState.falling;

            jumpPower = 0.0f;
            jumpAngle = 0.0f;
        }
        /// <summary>
        /// Despite the parameter names, the second argument is the dirt particle count and the
        /// third the smoke puff count. doLiftoff passes radiusClosest and radiusEffect into them.
        /// </summary>
        public static void doJumpEffects(TankSprite tank, int DIRT_PARTICLES_NUM, int NUM_SMOKE_PUFFS, Vector2 liftoffPoint, Vector2 landNorm) {
            for (int k = 0; k < NUM_SMOKE_PUFFS; k++) {
                Vector2 tmpV = new Vector2(-landNorm.Y, landNorm.X);
                if (k % 2 == 0)
                    tmpV = new Vector2(landNorm.Y, -landNorm.X);

                float variationDist = 0.22f;
                float variationLong = 0.32f;
                float offsetY = -variationDist + (float)(Game1.random.NextDouble() * (variationDist * 2));
                float offsetX = -variationLong + (float)(Game1.random.NextDouble() * (variationLong * 2));
                tmpV.X += offsetX;
                tmpV.Y += offsetY;

                // Integer division pairs the puffs, (k+2)/2 gives 1,1,2,2,3..., so each pair flies
                // out on opposite sides at the same speed.
                float outwardsMult = (k + 2) / 2 * 0.075f;
                tmpV *= outwardsMult;

                // Puff size grows with k. The cast to int picks a Size value from 1 to 3 for k
                // from 0 to 14.
                Size smokeSize = (Size)(int)(1.0f + (k / 14f) * 2.0f);

                new SmokeParticle(liftoffPoint, tmpV, 0, 2.3f, new Color((tank.color.ToVector3() + Vector3.One) / 2), smokeSize);
            }

            float minLenght = 50f;
            float maxLength = 100f;
            Vector2 downSpeed = new Vector2(minLenght, maxLength);
            float minHeight = 175f;
            float maxHeight = 175f + 60f;
            Vector2 outSpeed = new Vector2(minHeight, maxHeight);
            for (int i = 0; i < DIRT_PARTICLES_NUM; i++) {
                //Bury finder
                Vector2 pt = Game1.findClosestNonLandSpot(new Point((int)liftoffPoint.X, (int)liftoffPoint.Y));
                Vector2 normal = Game1.getLandNormal(pt);
                Vector2 offsetPt = pt + normal * 2;
                // If nudging out along the normal still lands inside land, the particle starts
                // from the empty spot itself.
                if (Game1.isInsideLandscape(offsetPt)) {
                    offsetPt = pt;
                }

                Vector2 vel = new Vector2(-1 + (float)Game1.random.NextDouble() * 2, (float)Game1.random.NextDouble() * -1);
                vel.X *= downSpeed.X + (float)Game1.random.NextDouble() * (downSpeed.Y - downSpeed.X);
                vel.Y *= outSpeed.X + (float)Game1.random.NextDouble() * (outSpeed.Y - outSpeed.X);
                Game1.theGame.addDirtParticle(offsetPt, vel);
            }
        }

        private void doSmallJump() {
            float windupAngle = MathHelper.ToRadians(145);

            Vector2 tankUp = getVectorUpwardsRelativeToTank();
            float upwardsAngle = (float)Math.Atan2(tankUp.Y, tankUp.X);

            lowerAngleLimit = upwardsAngle - windupAngle / 2;
            upperAngleLimit = upwardsAngle + windupAngle / 2;
            float windupNormAngleWantedInRad = (float)Math.Atan2(-1, commandMoveDirection.X);
            windupNormAngleWantedInRad = MathHelper.Clamp(
                windupNormAngleWantedInRad, lowerAngleLimit, upperAngleLimit);

            Vector2 outhopVector;
            outhopVector.X = (float)Math.Sin((Math.PI / 2) - (windupNormAngleWantedInRad));
            outhopVector.Y = (float)Math.Cos((Math.PI / 2) - (windupNormAngleWantedInRad));
            if (!outhopVector.Equals(Vector2.Zero))
                outhopVector.Normalize();

            commandHop = false;
            tankstate = TankState.falling;
            position += outhopVector * 2f;

            Vector2 outhopSpeed = outhopVector * 4.6f * 0.65f * new Vector2(0.75f, 1.25f);
            if (this.KnockedDown) {
                outhopSpeed *= 0.5f;
            }
            velocity += outhopSpeed;
            jumpPower = 0.0f;
            windupNormAngleWantedInRad = 0f;

            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.smallJump, position.X, this, true);
            const int PUFFS = 0;
            for (int i = 0; i < PUFFS; i++) {
                new SmokeParticle(new Vector2(this.position.X + Game1.random.Next(-4, 4),
                                     this.position.Y + this.height + Game1.random.Next(-14, -12)),
                    new Vector2(0, 0), 0f, 2.5f, Color.LightGray, Size.tiny);
            }
        }

        public void knockOutOfSky() {
            hitWhenFlying = true;
            tankstate = TankState.falling;

            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                NetworkMgr.host_send_gameScreen_command_tankShotDown(this);
            }
        }

        public void checkCollisions() {
            Game1.collisionChecker.checkOtherTanksCollision(this);
            Game1.collisionChecker.checkTankProj(this);
            Game1.collisionChecker.checkTankPlane(this);
        }

        /// <summary>
        /// A hop from a roll. It aims within 145 degrees around the tank's up vector, using the
        /// stick's horizontal part. The launch is stronger vertically (3.2) than horizontally (1.2)
        /// and halved when knocked down.
        /// </summary>
        private void doRollingJump() {
            float windupAngle = MathHelper.ToRadians(145);

            Vector2 tankUp = getVectorUpwardsRelativeToTank();
            float upwardsAngle = (float)Math.Atan2(tankUp.Y, tankUp.X);

            lowerAngleLimit = upwardsAngle - windupAngle / 2;
            upperAngleLimit = upwardsAngle + windupAngle / 2;
            float windupNormAngleWantedInRad = (float)Math.Atan2(-1, commandMoveDirection.X);
            windupNormAngleWantedInRad = MathHelper.Clamp(
                windupNormAngleWantedInRad, lowerAngleLimit, upperAngleLimit);

            Vector2 outhopVector;
            outhopVector.X = (float)Math.Sin((Math.PI / 2) - (windupNormAngleWantedInRad));
            outhopVector.Y = (float)Math.Cos((Math.PI / 2) - (windupNormAngleWantedInRad));
            if (!outhopVector.Equals(Vector2.Zero))
                outhopVector.Normalize();

            commandHop = false;
            tankstate = TankState.falling;
            position += outhopVector * 2.5f;

            Vector2 outhopSpeed = new Vector2(outhopVector.X * 1.2f, outhopVector.Y * 3.2f);
            if (this.KnockedDown) {
                outhopSpeed *= 0.5f;
            }
            velocity += outhopSpeed;
            jumpPower = 0.0f;
            windupNormAngleWantedInRad = 0f;

            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.smallJump, position.X, this, true);

            int particleCount = 6;
            float groundY = Game1.theGame.landscape.getLandHeight(position);
            Vector2 craterPos = new Vector2(position.X, (float)groundY);
            Vector2 landNorm = Game1.getLandNormal(craterPos);
            doJumpEffects(this, 0, particleCount, craterPos, landNorm);
            if (NetworkMgr.IsNetworkGame && NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                NetworkMgr.p2p_send_gameScreen_command_doHopEffects(this);
            }

        }

        /// <summary>
        /// Dash direction comes from the left stick with Y flipped to screen coordinates. With the
        /// stick centred it follows the turret, rotated by PI for the reversed aim convention.
        /// </summary>
        private Vector2 getDashDir() {
            Vector2 resVec;
            if (Math.Abs(commandMoveDirection.X) > 0.1 ||
                Math.Abs(commandMoveDirection.Y) > 0.1) { // inverse y-axis
                resVec = new Vector2(commandMoveDirection.X, -commandMoveDirection.Y);
                resVec.Normalize();
            }
            else {
                resVec = new Vector2((float)Math.Cos(turretAngle + Math.PI), (float)Math.Sin(turretAngle + Math.PI));
                if (resVec != Vector2.Zero) {
                    resVec.Normalize();
                }
            }
            return resVec;
        }

        /// <summary>
        /// A hit during the charge turns it into a plain roll, so the launch never happens.
        /// </summary>
        public void interuptDashIfCharging() {
            if (isDashCharging) {
                isRolling = true;
                isDashCharging = false;
                this.rollMinDurTimer.reset();
                this.rollMinDurTimer.start();
                this.prevRollPositions.Clear();
            }
        }

        /// <summary>
        /// On the ground the dash runs along the slope at 7.4 in the stick's horizontal direction.
        /// In the air it goes along the dash direction at 3.4, with extra upward push. Velocity
        /// parts that oppose the dash are zeroed first.
        /// </summary>
        private void doDash() {
            SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.spinLaunch, position.X, this, true);
            this.stopAllJetpackNoises(false);
            this.isDashCharging = false;
            this.isRolling = true;
            rollAlpha = 1f;
            this.rollMinDurTimer.reset();
            this.rollMinDurTimer.start();
            this.prevRollPositions.Clear();

            Vector2 dashDir = getDashDir();

            const float defaultSpeed = 3.4f;
            float speed = defaultSpeed;
            if (tankstate == TankState.normal) {
                speed = 7.4f;
                Vector2 landNorm = Game1.getLandNormal(getTankCheckPoint(TankCheckPoint.UGROUND_CHCK_LOWER));
                if (dashDir.X >= 0) {
                    dashDir = new Vector2(-landNorm.Y, landNorm.X);
                }
                else {
                    dashDir = new Vector2(landNorm.Y, -landNorm.X);
                }
            }
            else {
                if (dashDir.Y < 0) {
                    dashDir.Y *= tankstate == TankState.flying ? 1.6f : 1.38f;
                }
				if (Math.Sign(dashDir.Y) != Math.Sign(velocity.Y))
					velocity.Y = 0;
				if (Math.Sign(dashDir.X) != Math.Sign(velocity.X))
					velocity.X = 0;
            }

            const float launchClampBottomY = 15;
            const float launchClampTopY = 150;
            // Upward dashes weaken near the top. Between y = 150 and y = 15 the upward part is
            // scaled from 1 down to 0, so at y = 82.5 it is halved.
            if (position.Y < launchClampTopY && dashDir.Y < 0) { // this clamps Y so that we don't spin too far upwards
                float range = launchClampTopY - launchClampBottomY;
                float posInClampRange = (position.Y - launchClampBottomY) / range;
                dashDir.Y *= posInClampRange;
            }


            // Active EMPs cut dash speed to a quarter.
            if (Game1.EMPs.Count > 0) {
                speed *= 0.25f;
            }

            velocity.X += dashDir.X * speed;
            velocity.Y += dashDir.Y * speed;
        }

        /// <summary>
        /// Snaps near-zero values to zero so the later Equals(Vector2.Zero) checks succeed before
        /// normalising.
        /// </summary>
        private void clampMinVecs() {
            if (Math.Abs(position.X) < 0.00001f) {
                position.X = 0;
            }
            if (Math.Abs(position.Y) < 0.00001f) {
                position.Y = 0;
            }
            if (Math.Abs(velocity.X) < 0.00001f) {
                velocity.X = 0;
            }
            if (Math.Abs(velocity.Y) < 0.00001f) {
                velocity.Y = 0;
            }
        }

        public Vector2 getVectorUpwardsRelativeToTank() {
            return getVectorUpwardsRelativeToTank(0f);
        }

        /// <summary>
        /// returns the vector from the tank bottom
        /// blob pointing to that blob pointing upwards.
        /// </summary>
        /// <returns></returns>
        public Vector2 getVectorUpwardsRelativeToTank(float angleOffset) {
            Vector2 result = new Vector2();
            // sin(2.5PI - a) and cos(2.5PI - a) equal cos(a) and sin(a), so this returns the unit
            // vector at rotation - PI/2. That is straight up for rotation 0.
            float angle = (float)(this.rotation - Math.PI / 2);
            angle += angleOffset;
            result.X = (float)Math.Sin(Math.PI * 2.5 - (angle));
            result.Y = (float)Math.Cos(Math.PI * 2.5 - (angle));
            if (!result.Equals(Vector2.Zero))
                result.Normalize();
            return result;

        }

        private void processInput() {
            this.commandWantedAim = Input.getGpadState(playerIndex).ThumbSticks.Right;
            this.commandWeaponChangeChoose = Input.getGpadState(playerIndex).Buttons.Back == ButtonState.Pressed;
            this.commandPrecisionAim = Input.getGpadState(playerIndex).Buttons.LeftStick == ButtonState.Pressed;

            this.commandEmoteTaunt = Input.getGpadState(playerIndex).DPad.Up == ButtonState.Pressed &&
                             Input.getPrevGpadState(playerIndex).DPad.Up ==
                             ButtonState.Released;
            this.commandEmoteScared = Input.getGpadState(playerIndex).DPad.Down == ButtonState.Pressed &&
                              Input.getPrevGpadState(playerIndex).DPad.Down ==
                              ButtonState.Released;
            
            if (Game1.theGame.gameBegun) {
                commandMoveDirection = Input.getGpadState(playerIndex).ThumbSticks.Left;
                commandJetpackLift = Input.getGpadState(playerIndex).Triggers.Left;
                commandShoot = Input.getGpadState(playerIndex).Triggers.Right > 0.2f;
                commandDash = Input.getGpadState(playerIndex).Buttons.RightShoulder == ButtonState.Pressed;

                if (Game1.EMPs.Count == 0) {
                    commandShield = (Input.getGpadState(playerIndex).Buttons.X == ButtonState.Pressed) &&
                                     (Input.getPrevGpadState(playerIndex).Buttons.X == ButtonState.Released);

                    
                    
                    commandSonicWave = (Input.getGpadState(playerIndex).Buttons.B == ButtonState.Pressed) &&
                                        (Input.getPrevGpadState(playerIndex).Buttons.B == ButtonState.Released);

                    commandEMP = (Input.getGpadState(playerIndex).Buttons.Y == ButtonState.Pressed) &&
                                  (Input.getPrevGpadState(playerIndex).Buttons.Y == ButtonState.Released);

                    // Suicide needs both sticks clicked at once. Precision aim is bound to the
                    // left stick click too, so it is cancelled here to stop both from starting
                    // together.
                    commandSuicide = Input.getGpadState(playerIndex).Buttons.LeftStick == ButtonState.Pressed && Input.getGpadState(playerIndex).Buttons.RightStick == ButtonState.Pressed;
                    if (commandSuicide)
                        commandPrecisionAim = false;

                    // commandJump is set only on the press edge and stays true while A is held.
                    // The jump windup keeps charging for as long as this flag remains true.
                    if (!commandJump) {
                        if (Input.getGpadState(playerIndex).Buttons.A == ButtonState.Pressed) {
                            if (Input.getPrevGpadState(playerIndex).Buttons.A == ButtonState.Released) {
                                commandJump = true; // not automatically unset
                            }
                        }
                    }
                    else {
                        if (Input.getGpadState(playerIndex).Buttons.A != ButtonState.Pressed) {
                            commandJump = false;
                        }
                    }

                    if (!commandHop) {
                        if (Input.getGpadState(playerIndex).Buttons.LeftShoulder == ButtonState.Pressed) {
                            if (Input.getPrevGpadState(playerIndex).Buttons.LeftShoulder == ButtonState.Released) {
                                commandHop = true;
                            }
                        }
                    }
                    else {
                        if (Input.getGpadState(playerIndex).Buttons.LeftShoulder != ButtonState.Pressed) {
                            commandHop = false;
                        }
                    }


                }
                else { //EMP
                    commandShield = false;
                    commandSonicWave = false;
                    commandEMP = false;
                    commandSuicide = false;
                    commandJump = false;

                }
            }
        }

        #region knockOffJump
        /// <summary>
        /// Cancels a jump windup and, if a hop is held, puts back the turret angle saved when the
        /// hop began.
        /// </summary>
        public void knockOffJump() {
            if (this.isJumpAiming) {
                this.isJumpAiming = false;
                commandJump = false;
            }
            if (this.commandHop) {
                if (this.storedTurretAngle.HasValue) {
                    this.turretAngle = this.storedTurretAngle.Value;
                }
                this.storedTurretAngle = null;
            }
        }
        #endregion knockOffJump

        #region network

        private void networkProcessInput() {
            commandWantedAim = networkWantedAim;
            commandPrecisionAim = networkCommandPrecisionAim;
            commandMoveDirection = networkCommandMoveDirection;
            commandJetpackLift = networkJetpackLift;
            commandJump = networkCommandJump;
            commandHop = networkCommandHop;
            commandSuicide = networkCommandSuicide;
            commandDash = networkCommandDash;
            commandWeaponChangeChoose = this.netCommandWeaponChangeChoose;
        }
        #endregion

        #region replayStuff

        private void processReplayInput() {
            // Past the end of the recording the commands stay as resetInput left them, so the tank
            // idles.
            if (Game1.replayFrameNo < replayControls.Count) {
                tankReplayControls tctemp = replayControls[Game1.replayFrameNo];
                commandMoveDirection = tctemp.commandMoveDirection;
                commandWantedAim = tctemp.commandWantedAim;
                commandJetpackLift = tctemp.commandJetpackLift;
                commandWeaponChangeForward = tctemp.commandWeaponChageForward;
                commandWeaponChageBackward = tctemp.commandWeaponChageBackward;
                commandShoot = tctemp.commandShoot;
                commandSuicide = tctemp.commandSuicide;
                commandShield = tctemp.commandShield;
                commandJump = tctemp.commandJump;
                commandEMP = tctemp.commandEMP;
                commandSonicWave = tctemp.commandSonicWave;
                commandPrecisionAim = tctemp.commandPrecisionAim;
                commandEmoteTaunt = tctemp.commandEmoteTaunt;
                commandEmoteScared = tctemp.commandEmoteScared;
                commandDash = tctemp.commandDash;
                commandHop = tctemp.commandHop;
                commandWeaponChangeChoose = tctemp.commandWeaponChangeChoose;
            }
        }

        private void recordReplayInput() {
            var tctemp = new tankReplayControls();
            tctemp.commandMoveDirection = commandMoveDirection;
            tctemp.commandWantedAim = commandWantedAim;
            tctemp.commandJetpackLift = commandJetpackLift;
            tctemp.commandWeaponChageForward = commandWeaponChangeForward;
            tctemp.commandWeaponChageBackward = commandWeaponChageBackward;
            tctemp.commandShoot = commandShoot;
            tctemp.commandSuicide = commandSuicide;
            tctemp.commandShield = commandShield;
            tctemp.commandJump = commandJump;
            tctemp.commandEMP = commandEMP;
            tctemp.commandSonicWave = commandSonicWave;
            tctemp.commandPrecisionAim = commandPrecisionAim;
            tctemp.commandEmoteTaunt = commandEmoteTaunt;
            tctemp.commandEmoteScared = commandEmoteScared;
            tctemp.commandDash = commandDash;
            tctemp.commandHop = commandHop;
            tctemp.commandWeaponChangeChoose = commandWeaponChangeChoose;
            replayControls.Add(tctemp);
        }

        #endregion replayStuff

        //resets all inputs to AI-controllable values
        private void resetInput(bool doResetJump) {
            // A tiny upward value instead of zero keeps code that normalises the move direction
            // from dividing by a zero length.
            this.commandMoveDirection = new Vector2(0, -0.01f); //avoid normalisation to 0,0
            this.commandWantedAim = new Vector2(0, 0f);
            this.commandWeaponChangeForward = false;
            this.commandWeaponChageBackward = false;
            this.commandJetpackLift = 0;
            this.commandSuicide = false;
            this.commandShoot = false;
            if (doResetJump) {
                commandJump = false;
                commandHop = false;
            }
            this.commandShield = false;
            this.commandEMP = false;
            this.commandSonicWave = false;
            this.commandPrecisionAim = false;
            this.commandEmoteTaunt = false;
            this.commandEmoteScared = false;
        }
        private void updateInput(bool controlAllowed, bool simulationRun) {
            // The previous-frame copies must be taken before resetInput clears the commands, or
            // every edge test against prevCommand* would see false.
            this.prevCommandShoot = this.commandShoot;
            this.prevCommandSuicide = this.commandSuicide;
            this.prevCommandDash = this.commandDash;
            this.prevCommandHop = this.commandHop;
            this.prevCommandWeaponChangeChoose = this.commandWeaponChangeChoose;
            // Passing false keeps commandJump and commandHop. They are held flags that
            // processInput only clears when the button is released, and the jump windup reads them
            // across frames.
            this.resetInput(false); // only done before all input is to reset these values

            // The AI only steers once the round-start countdown has gone below zero. Until then it
            // falls through to the replay or local branches.
            if (this.ai != null && Game1.theGame.roundBeginTimer.currentTime < 0) {
                this.ai.UpdateMovement();
            }
            else if (Game1.replayMode) {
                processReplayInput();
            }
            else {
                if (controlAllowed)
                    if (netGamer == null || netGamer.IsLocal)
                        processInput();
                    else
                        networkProcessInput();
                // Every locally or network-driven frame is recorded, even when control is blocked,
                // so replay frame numbers stay in step with game frames.
                this.recordReplayInput();
            }


            if (!Dead) {
                // A new emote is allowed in the last second of the previous emote's timer, and
                // only if the tank is not already speaking.
                if (emoticonTimer <= 1f && !SoundMgr.WavExecMgr.isTalking(this)) {
                    if (commandEmoteTaunt) {
                        doTauntSpeak();
                    }
                    else if (commandEmoteScared) {
                        doScaredSpeak();
                    }
                }

                // The weapon wheel cannot be opened until the round-start countdown has finished.
                if (Game1.theGame.roundBeginTimer.timeUp()) // must we wait to show weapon wheel? 
                {
                    if ((commandWeaponChangeChoose == true) && prevCommandWeaponChangeChoose == false) // just activated
                    {
                        this.weaponWheelActive = true;
                        this.weaponWheelTimer.reset();
                        this.weaponWheelTimer.start();
                        this.weaponWheelCurSelection = -1;
                    }
                    else if (this.prevCommandWeaponChangeChoose == true && commandWeaponChangeChoose == false) { // deactivated by choosing a weapon or revert to the weapon before the wheel toggle.
                        this.weaponWheelActive = false;
                        // Releasing Back while weaponWheelTrans is still low means the wheel never
                        // faded in. That counts as a quick tap and cycles to the next weapon
                        // instead of picking from the wheel.
                        if (weaponWheelTrans <= 0.28f) {
                            if (!NetworkMgr.IsNetworkGame || NetworkMgr.isLocalPlayer(this.netGamer.GamerName)) {
                                ProjectileType oldV = selectedWeapon;
                                changeWeaponForwards();
                                if (oldV != selectedWeapon) {
                                    Game1.playWeaponLoadNoise((int)selectedWeapon, false, (int)position.X, this);
                                }
                                if (NetworkMgr.IsNetworkGame)
                                    NetworkMgr.p2p_send_gameScreen_command_tank_qChangeWeap(
                                        this, (int)this.selectedWeapon);
                            }
                        }
                        else if (weaponWheelCurSelection != -1) {
                            // A stock of -1 means unlimited, so that slot can be picked even
                            // though its count is not positive.
                            if (weaponsInStock[weaponWheelCurSelection] > 0 ||
                                weaponsInStock[weaponWheelCurSelection] == -1) {
                                selectedWeapon = (ProjectileType)weaponWheelCurSelection;
                                this.setWaitTimer(this.selectedWeapon);
                                Game1.playWeaponLoadNoise((int)selectedWeapon, false, (int)position.X, this);
                            }
                            else {
                                SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, position.X);
                            }
                            if (!NetworkMgr.IsNetworkGame || NetworkMgr.isLocalPlayer(this.netGamer.GamerName)) {
                                // Puts the turret back where it was before the wheel opened. The
                                // right stick steered the wheel, not the aim, and
                                // storedTurretAngle was captured when the wheel became active.
                                if (this.storedTurretAngle.HasValue) {
                                    this.turretAngle = this.storedTurretAngle.Value;
                                }
                                this.storedTurretAngle = null;
                            }
                        }
                        this.weaponWheelTimer.stop();
                    }
                }


                if ((this.commandWeaponChageBackward)) {
                    changeWeaponBackwards();
                }
                if (this.commandWeaponChangeForward) {
                    changeWeaponForwards();
                }
                if (!isJumpAiming) {
                    if (isPrecisionAiming) {
                        if (!commandPrecisionAim) {
                            isPrecisionAiming = false;
                        }
                    }
                    else if (commandPrecisionAim && tankstate == TankState.normal) {
                        isPrecisionAiming = true;
                    }
                    if (!NetworkMgr.IsNetworkGame || NetworkMgr.isLocalPlayer(this.netGamer.GamerName)) {
                        // While steering a guided missile the turret tracks it, using the same
                        // reversed angle as normal aim.
                        if (activeMissile != null && activeMissile.controlAllowed) {
                            Vector2 diff = activeMissile.position - this.arrowOriginPos;
                            this.turretAngle = (float)(Math.Atan2(diff.Y, diff.X) - Math.PI);
                        } else if (!isPrecisionAiming) {
                            if (ai != null) {
                                ai.UpdateAim();
                            }

                            float aimPadLenght = commandWantedAim.Length();
                            if (!simulationRun && aimPadLenght > 0.25f) {
                                //We reversed it to multiple things easier later
                                float newAngleWanted = (float)(Math.PI - Math.Atan2(this.commandWantedAim.Y, this.commandWantedAim.X));
                                if (Math.Abs(newAngleWanted - this.turretAngle) < Math.PI) {
                                    this.turretAngle = (this.turretAngle * 3 + newAngleWanted) / 4;
                                } else if (newAngleWanted < this.turretAngle) {
                                    this.turretAngle = (this.turretAngle * 3 + newAngleWanted + (float)Math.PI * 2) / 4;
                                } else {
                                    this.turretAngle = (this.turretAngle * 3 + newAngleWanted - (float)Math.PI * 2) / 4;
                                }
                                if (this.turretAngle < 0) {
                                    this.turretAngle += (float)(Math.PI * 2);
                                }
                                if (this.turretAngle > (float)(Math.PI * 2)) {
                                    this.turretAngle -= (float)(Math.PI * 2);
                                }
                            }
                                                

                            if (aimPadLenght < 0f)
                                aimPadLenght = 0f;

                            // Outside precision aim the arrow length eases toward 1 + 2 x stick
                            // deflection, reaching 3 at full tilt.
                            shotPower.X = ((shotPower.X * 19) + 1f + commandWantedAim.Length() * 2f) / 20;
                        } else {
                                // Precision aim uses a 0.25 dead zone. Horizontal stick turns the
                                // turret by up to 0.035 rad per frame and vertical stick changes
                                // power within 1..3.
                                float dz = 0.25f;
                                float turnSpeed = 0.035f;
                                float targSpeed = 0.035f;
                                float hor = Math.Abs(commandWantedAim.X);
                                if (hor > dz) {
                                    float val = (float)Math.Pow((hor - dz) / (1 - dz), 1f);
                                    this.turretAngle += Math.Sign(commandWantedAim.X) * (turnSpeed * val);
                                }

                                float vert = (float)Math.Pow((Math.Abs(commandWantedAim.Y) - dz) / (1 - dz), 1f);
                                if (commandWantedAim.Y > dz && this.shotPower.X < 3f) {
                                    shotPower.X += targSpeed * vert;
                                }
                                else if (commandWantedAim.Y < -dz && this.shotPower.X > 1f) {
                                    shotPower.X -= targSpeed * vert;
                                }
                        }
                    }

                    if (commandMoveDirection.X > 0.2f) {
                        this.facing = Facing.RIGHT;
                    }
                    else if (commandMoveDirection.X < -0.2f) {
                        this.facing = Facing.LEFT;
                    }

                    if (tankstate == TankState.normal) { // move tank for all rotation types
                        Vector2 landNormal = Game1.getLandNormal(this.getTankCheckPoint(TankCheckPoint.BOTTOM));
                        // This is the ground angle under the tank. When walking into an uphill
                        // slope the body tilt is clamped to 58.5 degrees.
                        this.tankRotNormAngle = (float)Math.Atan2(landNormal.X, -landNormal.Y);

						float flipAngleUnits = MathHelper.ToRadians(76.5f);
                        float wheelFlipAngleUnits = MathHelper.ToRadians(58.5f);
                        if (!this.isRolling && !this.KnockedDown && Vector2.Dot(new Vector2(commandMoveDirection.X, 0), landNormal) > 0) {
                        	this.tankRotNormAngle = MathHelper.Clamp(this.tankRotNormAngle, -wheelFlipAngleUnits, wheelFlipAngleUnits);
                        }


                        // movementWeight grows with slope against 76.5 degrees, to the power 1.18.
                        // A 38 degree slope gives about 0.44, so uphill walking keeps about 56% of
                        // its speed.
                        movementWeight = (float)Math.Pow(Math.Abs(this.tankRotNormAngle) / flipAngleUnits, 1.18);
                    }

                    if (!isPrecisionAiming && !KnockedDown) {
                        if (tankstate == TankState.normal) // if in control of tank movements
                        {
                            if (Math.Abs(commandMoveDirection.X) <= 0.2f) {
                                // With no stick input, ground friction is 0.995 while rolling,
                                // 0.97 during the short move-disable after a hit, and 0.85
                                // otherwise.
                                velocity *= (isRolling ? 0.995f : (!moveDisableTimer.timeUp() && moveDisableTimer.isRunning ? 0.97f : 0.85f));
                            }
                            else if (!isRolling && commandMoveDirection.X < -0.2f) {
                                if (position.X > 15) { // Clamp tank position;
                                    float hillMult = 1f;
                                    // Only uphill walking is slowed. Downhill keeps hillMult at 1.
                                    if (this.tankRotNormAngle > 0f) {
                                        hillMult = 1f - this.movementWeight;
                                    }
                                    velocity = this.landNormalVec * commandMoveDirection.X * 0.86f * hillMult;
                                }
                                else
                                    velocity = Vector2.Zero;
                            }
                            else if (!isRolling && commandMoveDirection.X > 0.2f) {
                                if (position.X < 1600 - 15) {// Clamp tank position;
                                    float hillMult = 1f;
                                    if (this.tankRotNormAngle < 0f) {
                                        hillMult = 1f - this.movementWeight;
                                    }
                                    velocity = this.landNormalVec * commandMoveDirection.X * 0.86f * hillMult;
                                }
                                else
                                    velocity = Vector2.Zero;
                            }
                        }
                    } else if (tankstate == TankState.normal) { //knocked down and precision aim friction
                        velocity *= 0.85f;
                    }
                }

                if (!isDashCharging &&
                    !simulationRun) { // This should point to the same way as a charg spin if the tank starts dashing
                    if (this.isJumpAiming == false) {
                        // Remote tanks ease toward the angle and power sent over the network
                        // instead of using local input.
                        if (NetworkMgr.IsNetworkGame && !NetworkMgr.isLocalPlayer(this.netGamer.GamerName)) {
                            if (Math.Abs(networkTurretAngle - turretAngle) < (float)Math.PI) {
                                turretAngle = (turretAngle * 3 + networkTurretAngle) / 4;
                            }
                            else if (networkTurretAngle < turretAngle) {
                                turretAngle = (turretAngle * 3 + networkTurretAngle + (float)Math.PI * 2) / 4;

                            }
                            else {
                                turretAngle = (turretAngle * 3 + networkTurretAngle - (float)Math.PI * 2) / 4;
                            }

                            if (turretAngle < 0) {
                                turretAngle += (float)(Math.PI * 2);
                            }
                            if (turretAngle > (float)(Math.PI * 2)) {
                                turretAngle -= (float)(Math.PI * 2);
                            }
                            this.shotPower.X = Game1.smoothToward(shotPower.X, this.networkWantedShotPower, 0.95f);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Picks a taunt from 1 to 6 that is not among the last three used. With at most three
        /// excluded, the retry loop always finds one. The choice is stored in a ring of three per
        /// emote type.
        /// </summary>
        private int doTauntSpeak() {
            int index = Game1.random.Next(1, 7);
            this.currentEmoteType = EmoteType.Taunt;
            emoticonTimer = 2f;
            bool repeat = false;
            do { //Hard Rule: Do not repeat indeces that is within you lastUsedEmotes
                index = Game1.random.Next(1, 7);
                repeat = false;
                for (int emo = 0; emo < lastUsedEmotes.GetLength(1); emo++) {
                    if (lastUsedEmotes[(int)currentEmoteType, emo] == index) {
                        repeat = true;
                        break;
                    }
                }
            }
            while (repeat);
            this.lastUsedEmotes[(int)currentEmoteType, curPos[(int)currentEmoteType]] = index;
            curPos[(int)currentEmoteType] = (curPos[(int)currentEmoteType] + 1) % lastUsedEmotes.GetLength(1);

            SoundMgr.playVoice(
                this, this.emoteCharacterType.ToString() + "-taunt-" + index, position.X);

            // Voice lines are 1-based, so index - 1 selects the matching picture in the emote
            // table.
            this.currentEmoteIndex = GameConstants.TauntEmoteIndicies[this.emoteCharacterType][index - 1];
            this.setSpeechFlip();
            if (NetworkMgr.IsNetworkGame && NetworkMgr.isLocalPlayer(this.netGamer.GamerName))
                NetworkMgr.p2p_send_gameScreen_command_tank_taunt(this, 1, index);
            return index;
        }

        /// <summary>
        /// Near either screen edge the speech bubble is forced to open toward the middle, within
        /// 160 px. Otherwise it follows which way the head faces.
        /// </summary>
        public void setSpeechFlip() {
            if (position.X > 1600 - 160) {
                this.doSpeechLeftFlip = true;
            }
            else if (position.X < 160) {
                this.doSpeechLeftFlip = false;
            }
            else {
                this.doSpeechLeftFlip = this.headEffect == SpriteEffects.FlipHorizontally;
            }
        }

        public void doScaredSpeak() {
            int index = Game1.random.Next(1, 7);
            this.currentEmoteType = EmoteType.Scared;
            emoticonTimer = 2f;
            bool repeat = false;
            do { //Hard Rule: Do not repeat indeces that is within you lastUsedEmotes
                index = Game1.random.Next(1, 7);
                repeat = false;
                for (int emo = 0; emo < lastUsedEmotes.GetLength(1); emo++) {
                    if (lastUsedEmotes[(int)currentEmoteType, emo] == index) {
                        repeat = true;
                        break;
                    }
                }
            }
            while (repeat);
            this.lastUsedEmotes[(int)currentEmoteType, curPos[(int)currentEmoteType]] = index;
            curPos[(int)currentEmoteType] = (curPos[(int)currentEmoteType] + 1) % lastUsedEmotes.GetLength(1);

            SoundMgr.playVoice(
                this, this.emoteCharacterType.ToString() + "-scared-" + index, position.X);

            this.currentEmoteIndex = GameConstants.ScaredEmoteIndicies[this.emoteCharacterType][index - 1];
            this.setSpeechFlip();
            if (NetworkMgr.IsNetworkGame && NetworkMgr.isLocalPlayer(this.netGamer.GamerName))
                NetworkMgr.p2p_send_gameScreen_command_tank_taunt(this, 0, index);
        }

        public void startVibration_nuke(Vector2 position) {
            //really we want "a vibration was asked for"
            float distance = Vector2.Distance(this.position, position);
            distance = MathHelper.Clamp(distance, 0, 675f);
            // Full strength at the blast centre, falling linearly to a floor of 0.32 at 675 px or
            // more.
            float yep = (675f - distance) / 675f;
            float strength = 0.32f + yep * (1 - 0.32f);
            this.startVibration(CraterSize.large, strength);
        }

        /// <summary>
        /// A new rumble replaces the current one only if it is stronger than what the current one
        /// has decayed to. For example, a 0.8 rumble with half its time left counts as 0.4, so a
        /// new 0.5 wins. Nothing rumbles during replays.
        /// </summary>
        public void startVibration(CraterSize explosionSize, float fraction) {
            if (!Game1.replayMode) {
                bool throughAway = false;
                float curFrac = -1;
                float[] vals = getExplosionVibrationVars(explosionSize);
                float strength = vals[0];
                float time = vals[1];
                strength *= fraction;
                if (this.vibrationTimer.totalTime != 0) {
                    throughAway = true;
                    curFrac = (float)(vibrationTimer.currentTime / vibrationTimer.totalTime);
                }

                if (!throughAway || (throughAway && strength > initialStrength * curFrac)) {
                    vibrationTimer.completeResetTo(time);
                    vibrationTimer.start();
                    Input.setGamePadVibration(playerIndex, strength, strength);
                    initialStrength = strength;
                }
            }
        }

        public static float[] getExplosionVibrationVars(CraterSize explosionSize) {
            float strength = -1, time = -1;
            switch (explosionSize) {
                case CraterSize.tiny:
                    strength = 0.7f;
                    time = 0.2f;
                    break;
                case CraterSize.small:
                    strength = 0.7f;
                    time = 0.2f;
                    break;
                case CraterSize.smallish:
                    strength = 0.8f;
                    time = 0.3f;
                    break;
                case CraterSize.medium:
                    strength = 0.9f;
                    time = 0.4f;
                    break;
                case CraterSize.large:
                    strength = 1f;
                    time = 2f;
                    break;
            }
            return new[] { strength, time };
        }

        /// <summary>
        /// Same replacement rule as above, with the strength and duration given directly.
        /// </summary>
        public void startVibration(float strength, float duration) {
            if (!Game1.replayMode) {
                float currentFraction = -1;
                bool hadPriorVibrations = false;

                if (vibrationTimer.totalTime != 0) {
                    hadPriorVibrations = true;
                    currentFraction = (float)(vibrationTimer.currentTime / vibrationTimer.totalTime);
                }

                if (!hadPriorVibrations || (hadPriorVibrations && strength > initialStrength * currentFraction)) {
                    vibrationTimer.completeResetTo(duration);
                    vibrationTimer.start();
                    Input.setGamePadVibration(playerIndex, strength, strength);
                    initialStrength = strength;
                }
            }
        }

        private void setJetpackVolume(float commandJetThrust) {
            // The jetpack loop never goes below 30% volume while flying, even with the trigger
            // barely pressed.
            commandJetThrust = MathHelper.Max(commandJetThrust, 0.3f);
            commandJetThrust = MathHelper.Min(commandJetThrust, 1f);
            SoundMgr.WavExecMgr.trackedSoundSetVol(this, SoundEffectType.jetPackHeavy, commandJetThrust * GameVariables.AudioEffectsVolume);
        }

        public void resetTank(Vector2 pPosition, Gamemode gamemode) {
            networkHasSuicided = false;
            networkPosFirstPosUpdate = false;
            netDistTooFarCounter = 0;
            Dead = false;
            KnockedDown = false;
            initLoopingSounds();
            weaponWheelActive = false;
            weaponWheelCurSelection = -1;
            weaponWheelTrans = 1f;
            prevCommandWeaponChangeChoose = false;
            tankstate = TankState.normal;
            vibrationTimer.resetTo(0d);
            if (gamemode == Gamemode.Missile_Madness) {
                selectedWeapon = ProjectileType.missile;
            }
            else {
                selectedWeapon = ProjectileType.bomb;
            }
            // This uses currentWeapon from the last update, not the weapon selected just above.
            setWaitTimer((ProjectileType)currentWeapon);
            health = GameVariables.tankHealth;
            isPrecisionAiming = false;
            rotation = 0;
            velocity = new Vector2(0, 0);
            activeMissile = null;
            activeMerv = null;
            position = pPosition;
            velocity = Vector2.Zero;
            actualVelocity = velocity;
            shotPower.X = 1.0f;
            shotPower.Y = 2.0f;
            turretAngle = (float)Math.PI * 2.5f;
            facing = Facing.LEFT;
            landNormalVec = Vector2.Zero;
            fireWaitTimer = 1.5f;
            origin = new Vector2(texture.Width / 2, texture.Height / 2 + 4);
            boundingSphere = new BoundingSphere(new Vector3(position.X, position.Y, 0), (height + width) / 2 * 0.5f);
            energy = 0;
            jetPackFuel = 0;
            if (!Game1.replayMode) {
                replayControls = new List<tankReplayControls>();
            }
            if (ai != null) {
                ai.resetVars();
            }
            hitWhenFlying = false;
            turretOrigin = Vector2.Zero;
            // The stock, emote history and ring positions are saved at the start of each round. A
            // replay restores them so its random emote choices and weapon counts match the
            // recorded game.
            if (Game1.replayMode) {
                lastUsedEmotes = (int[,])replayLastUsedEmotes.Clone();
                weaponsInStock = (int[])replayWeaponsInStock.Clone();
                curPos = (int[])replayCurPos.Clone();
            }
            else {
                replayWeaponsInStock = (int[])weaponsInStock.Clone();
                replayLastUsedEmotes = (int[,])lastUsedEmotes.Clone();
                replayCurPos = (int[])curPos.Clone();
            }
            fuelEndPos = 0;
            wantedfuelEndPos = 0;
            damageSmokeTimer = 0;
            emoticonTimer = 0;
            resetInput(true);
            initDecals();
        }

        public void resetVibrations() {
            vibrationTimer.resetTo(0d);
            Input.setGamePadVibration(playerIndex, 0, 0);
        }

        /// <summary>
        /// Starts the reload countdown for the given weapon.
        /// </summary>
        public void setWaitTimer(ProjectileType pProjectileType) {
            fireWaitTimer = getTotalWaitTime(pProjectileType);
        }

        public float getTotalWaitTime(ProjectileType pProjectileType) {
            if (pProjectileType == ProjectileType.bomb) {
                return GameConstants.WaitTimes[0] * GameVariables.FireWaitWeight;
            }
            if (pProjectileType == ProjectileType.largeBomb) {
                return GameConstants.WaitTimes[1] * GameVariables.FireWaitWeight;
            }
            if (pProjectileType == ProjectileType.mine) {
                return GameConstants.WaitTimes[2] * GameVariables.FireWaitWeight;
            }
            if (pProjectileType == ProjectileType.missile) {
                return GameConstants.WaitTimes[3] * GameVariables.FireWaitWeight;
            }
            if (pProjectileType == ProjectileType.merv) {
                return GameConstants.WaitTimes[4] * GameVariables.FireWaitWeight;
            }
            if (pProjectileType == ProjectileType.nuke) {
                return GameConstants.WaitTimes[5] * GameVariables.FireWaitWeight;
            }
            // Any other weapon type, including the jetpack slot, has no wait.
            return 0f;
        }

        /// <summary>
        /// Steps back through slots 0 to 5, wrapping from 0 to 5, to the first weapon in stock or
        /// unlimited. If none is available the selection stays the same.
        /// </summary>
        public void changeWeaponBackwards() {
            changedWeaponIconTranspar = 1.42f;
            int oldWeapon = (int)selectedWeapon;
            for (int i = (int)selectedWeapon - 1; i != (int)selectedWeapon; i--) {
                if (i == -1) {
                    i = 5;
                }
                if (weaponsInStock[i] > 0 || weaponsInStock[i] == -1) {
                    selectedWeapon = (ProjectileType)i;
                    break;
                }
            }
            if ((int)selectedWeapon != oldWeapon) {
                setWaitTimer(selectedWeapon);
            }
        }

        /// <summary>
        /// Steps forward through slots 0 to 5, wrapping at 6, to the first weapon in stock or
        /// unlimited. The reload only resets when the weapon actually changes.
        /// </summary>
        public void changeWeaponForwards() {
            changedWeaponIconTranspar = 1.42f;
            int oldWeapon = (int)selectedWeapon;
            for (int i = (int)selectedWeapon + 1; i != (int)selectedWeapon; i++) {
                if (i == 6) {
                    i = 0;
                }
                if (weaponsInStock[i] > 0 || weaponsInStock[i] == -1) {
                    selectedWeapon = (ProjectileType)i;
                    break;
                }
            }
            if ((int)selectedWeapon != oldWeapon) {
                setWaitTimer(selectedWeapon);
            }
        }

        public void setTankNameAndColour(string pName, Color pColor, EmoteCharacterType emote) {
            playerName = pName;
            color = pColor;
            emoteCharacterType = emote;
            mineTopColor = MineProjectileSprite.getTopColor(color);
            // The shield tint is one part player colour and two parts white.
            shieldWantedColor = new Vector4((color.ToVector3() + Color.White.ToVector3() * 2f) / 3f, 1f);
            if (Game1.nameEntryObjects.Length >= tankPos + 1) {
                Game1.nameEntryObjects[tankPos].tankColor = pColor;
            }
            Texture2D sheet = getTexFromEmote(emoteCharacterType);
            Vector3 sheetSize = GameConstants.EmoteSheetSizes[emoteCharacterType];
            // The frame width assumes each sheet row holds X frames plus padding of Z on both
            // sides.
            reinitialise(sheet.Width / (int)(sheetSize.X + sheetSize.Z * 2f), (int)sheetSize.Z, sheet);
            recalculateOrigin();
            firstFrame = 0;
            lastFrame = 11;
        }

        public void checkTankOnExpolosion(Sprite exploding_obj, CraterSize explosionSize, bool directHit, int playerPosWhoFired) {
            checkTankOnExpolosion(exploding_obj, Vector2.Zero, explosionSize, directHit, playerPosWhoFired, false);
        }

        /// <summary>
        /// Applies one explosion to this tank: damage, knockdown or hurl, rumble, floating text,
        /// money and push. A zero explodePos means "use the exploding object's position", so it
        /// must then be given an object.
        /// </summary>
        public void checkTankOnExpolosion(Sprite exploding_obj, Vector2 explodePos, CraterSize explosionSize, bool directHit, int playerPosWhoFired, bool hybridNetReceived) {
            if (dead) {
                return;
            }
            if (explodePos == Vector2.Zero) {
                explodePos = exploding_obj.position;
            }
            TankSprite[] tanks = Game1.tanks;
            bool isProjectile = exploding_obj != null && typeof(ProjectileSprite).IsAssignableFrom(exploding_obj.GetType());
            ProjectileSprite proj = null;
            int projType = -1;
            if (isProjectile) {
                proj = (ProjectileSprite)exploding_obj;
                projType = (int)proj.projectileType;
            }
            float killBonus = 0f;
            float hitMoney = 0f;
            float totalDamage = 0f;
            bool killed = false;
            float damageDealt = 0f;
            float distance = Vector2.Distance(position, explodePos);
            TankState prevState = tankstate;
            Vector2 prevVelocity = velocity;
            bool noMercy = false;

            if (directHit) {
                knockOffJump();
                interuptDashIfCharging();
                if (tankstate == TankState.flying) {
                    knockOutOfSky();
                }
                suicideTimer.stop();
                suicideTimer.reset();
                beepsDone = new bool[beepArray.Length];
                suiPos = 0;
                if (!NetworkMgr.IsNetworkGame && exploding_obj != null && isProjectile) {
                    Game1.addInterestingEventToReplay(0.65f * CollisionChecker.getProjIntWeight(proj, proj));
                }
                startVibration(explosionSize, 1f);
                if (NetworkMgr.IsNetworkGame && !hybridNetReceived && NetworkMgr.NetMap.NodeType == NodeType.HOST && !NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                    float[] vib = getExplosionVibrationVars(explosionSize);
                    NetworkMgr.host_send_gameScreen_command_vibration(this, vib[0], vib[1], position);
                }
                // A direct hit does damage equal to the crater size value. A large blast does one
                // and a half times that.
                float damage = (int)explosionSize;
                if (explosionSize == CraterSize.large) {
                    damage = (int)explosionSize + (int)explosionSize / 2f;
                }
                health -= damage;
                totalDamage += damage;
                // Remote shots arrive without a projectile object, so a tank index with no object
                // still counts as a real hit for money.
                bool firedByRemote = playerPosWhoFired != -1 && NetworkMgr.IsNetworkGame && !Game1.tanks[playerPosWhoFired].netGamer.IsLocal && exploding_obj == null;
                if (health <= 0) {
                    hurlingCount++;
                    if (tankstate != TankState.hurling) {
                        killed = true;
                    }
                    if (KnockedDown) {
                        KnockedDown = false;
                        energy = 0;
                        SoundMgr.playCrowd(CrowdEvent.knocked_down_death, 1f, this);
                    }
                    else if (explosionSize == CraterSize.large) {
                        SoundMgr.playCrowd(CrowdEvent.nuke_kill, 1f, this, playerPosWhoFired);
                    }
                    else {
                        int fromPlane = 0;
                        if (exploding_obj != null && exploding_obj.GetType() == typeof(MineProjectileSprite) && ((MineProjectileSprite)exploding_obj).fromPlane) {
                            fromPlane = 1;
                        }
                        SoundMgr.playCrowd(CrowdEvent.tank_begin_hurl, 1f, this, new int[] { playerPosWhoFired, projType, fromPlane });
                    }
                    tankstate = TankState.hurling;
                    knockOffJump();
                    interuptDashIfCharging();
                    isRolling = false;
                    doDeathSpeak();
                    startVibration(0.25f, 1.5f);
                    if (NetworkMgr.IsNetworkGame && !hybridNetReceived && NetworkMgr.NetMap.NodeType == NodeType.HOST && !NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                        NetworkMgr.host_send_gameScreen_command_vibration(this, 0.25f, 1.5f, position);
                    }
                    Game1.addInterestingEventToReplay(0.65f);
                    // Hurled tanks leave at a random angle between 1.25PI and 1.75PI, the upper
                    // half, with vertical speed multiplied by 7 to 9.
                    float hurlAngle = (float)(Math.PI * (Game1.random.NextDouble() * 0.5 + 1.25));
                    velocity.X = (float)Math.Sin(Math.PI * 2.5 - hurlAngle);
                    velocity.Y = (float)Math.Cos(Math.PI * 2.5 - hurlAngle);
                    velocity.Y *= Game1.random.Next(7, 10);
                    origin = new Vector2(texture.Width / 2, texture.Height / 2);
                }
                else if (tankPos != playerPosWhoFired && playerPosWhoFired != -1 && (isProjectile || firedByRemote)) {
                    hitMoney += getDirectHitMoney(explosionSize, proj);
                }
            }
            else if (tankstate != TankState.hurling) {
                // Splash damage only reaches tanks closer than the crater size in pixels.
                if (distance < (int)explosionSize) {
                    knockOffJump();
                    interuptDashIfCharging();
                    float damage, damageFraction;
                    handleIndirectDmg(explodePos, explosionSize, distance, out damage, out damageFraction);
                    startVibration(explosionSize, damageFraction);
                    if (NetworkMgr.IsNetworkGame && !hybridNetReceived && NetworkMgr.NetMap.NodeType == NodeType.HOST && !NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                        float[] vib = getExplosionVibrationVars(explosionSize);
                        vib[0] *= damageFraction;
                        NetworkMgr.host_send_gameScreen_command_vibration(this, vib[0], vib[1], explodePos);
                    }
                    if (playerPosWhoFired != tankPos) {
                        Game1.addInterestingEventToReplay(0.35f);
                    }
                    if (KnockedDown) {
                        // A knocked-down tank loses energy at twice the damage. Going below zero
                        // kills it outright.
                        energy -= damage * 2f;
                        if (energy < 0) {
                            Dead = true;
                            KnockedDown = false;
                            noMercy = true;
                            Game1.theGame.makeCrater(CraterSize.medium, position, true, this, false, true, -1);
                            SoundMgr.playCrowd(CrowdEvent.knocked_down_death, 1f, this);
                            if (tankPos != playerPosWhoFired && playerPosWhoFired != -1) {
                                killed = true;
                                totalDamage = damage;
                            }
                        }
                    }
                    else {
                        float healthBefore = health;
                        health -= damage;
                        damageDealt = healthBefore - health;
                        // The recorded damage is capped at the health the tank had, so overkill
                        // does not pay extra money.
                        if (damageDealt > healthBefore) {
                            damageDealt = healthBefore;
                        }
                    }
                    float explosionStrength = (int)explosionSize;
                    damageFraction = damageDealt / explosionStrength;
                    totalDamage += damageDealt;
                    if (playerPosWhoFired != -1 && playerPosWhoFired != tankPos && !Dead) {
                        hitMoney += getDirectHitMoney(explosionSize, proj) * damageFraction;
                    }
                    if (tankstate == TankState.normal) {
                        position.Y--;
                    }
                    tankstate = TankState.falling;
                }
                // Splash that empties health knocks the tank down instead of killing it. Only
                // being near the centre of a large blast, within 70% of its radius, hurls it
                // straight away.
                if (health <= 0 && !Dead && tankstate != TankState.hurling) {
                    bool closeToCentre = Vector2.Distance(position, explodePos) < (int)explosionSize * 0.7f;
                    if (explosionSize == CraterSize.large && closeToCentre) {
                        SoundMgr.playCrowd(CrowdEvent.nuke_kill, 1f, this, playerPosWhoFired);
                        Game1.addInterestingEventToReplay(0.65f);
                        tankstate = TankState.hurling;
                        isRolling = false;
                        if (emoticonTimer <= 1f && !SoundMgr.WavExecMgr.isTalking(this)) {
                            doDeathSpeak();
                        }
                    }
                    else if (!KnockedDown) {
                        if (NetworkMgr.IsNetworkGame && !hybridNetReceived && NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                            NetworkMgr.host_send_gameScreen_command_tankKnocked(this);
                        }
                        SoundMgr.playCrowd(CrowdEvent.tank_knocked_down, 1f, this);
                        energy = 0;
                        KnockedDown = true;
                        interuptDashIfCharging();
                        if (emoticonTimer <= 1f && !SoundMgr.WavExecMgr.isTalking(this)) {
                            doScaredSpeak();
                        }
                        if (Game1.isOnScreen(position)) {
                            Game1.addInterestingEventToReplay(0.7f);
                        }
                    }
                }
            }

            if (explosionSize == CraterSize.large) {
                startVibration_nuke(explodePos);
                if (NetworkMgr.IsNetworkGame && !hybridNetReceived && NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                    NetworkMgr.host_send_gameScreen_command_vibration(null, 1f, 2f, explodePos);
                }
            }
            if (killed) {
                killBonus += 20f;
            }

            // Apart from the final round, rounds in the default and Jet Skirmish modes pay money.
            // In all other cases only the damage number is shown.
            if ((Game1.gamemode != default(Gamemode) && Game1.gamemode != Gamemode.Jet_Skirmish) || Game1.theGame.numberOfRoundsPlayed == GameVariables.NumberOfRoundsPerGame - 1f) {
                if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                    if (noMercy) {
                        if (playerPosWhoFired != -1) {
                            new FloatingText(Translator.theTranslator.get(LangPhrase.GAME_NOMERCY), drawPosition, tanks[playerPosWhoFired].color);
                        }
                    }
                    else if (totalDamage > 0 && playerPosWhoFired != tankPos) {
                        int shownDamage = (int)Math.Ceiling(totalDamage / GameVariables.tankHealth * 100f);
                        if (playerPosWhoFired != -1) {
                            new FloatingText(shownDamage + " dmg", drawPosition, tanks[playerPosWhoFired].color);
                        }
                        else {
                            new FloatingText(shownDamage + " dmg", drawPosition, Color.Gray);
                        }
                    }
                }
            }
            else if (hitMoney > 0 || killBonus > 0) {
                if (playerPosWhoFired != -1 && !tanks[playerPosWhoFired].Dead) {
                    if (!NetworkMgr.IsNetworkGame || NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                        // Money is scaled so a full health bar of damage is worth 160 at a money
                        // rate of 1.
                        float moneyScale = 160f / GameVariables.tankHealth;
                        int earned = (int)(hitMoney * moneyScale * GameVariables.MoneyRate) + (int)(killBonus * GameVariables.MoneyRate);
                        tanks[playerPosWhoFired].money += earned;
                        new FloatingText("$" + earned, drawPosition, tanks[playerPosWhoFired].color);
                    }
                }
            }

            if (exploding_obj != null && typeof(Plane).IsAssignableFrom(exploding_obj.GetType())) {
                Game1.pushGameObject(this, exploding_obj, explodePos, (int)explosionSize, 2f, false);
            }
            else if (explosionSize == CraterSize.large) {
                Game1.pushGameObject(this, exploding_obj, explodePos, (int)explosionSize, 2f, directHit);
            }
            else if (explosionSize == CraterSize.small) {
                Game1.pushGameObject(this, exploding_obj, explodePos, (int)explosionSize, 0.4f, directHit);
            }
            else if (explosionSize == CraterSize.tiny) {
                Game1.pushGameObject(this, exploding_obj, explodePos, (int)explosionSize, 0.75f, directHit);
            }
            else {
                Game1.pushGameObject(this, exploding_obj, explodePos, (int)explosionSize, 1f, directHit);
            }

            // A client does not hurl tanks on its own. It waits for the host to say so.
            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.CLIENT && tankstate == TankState.hurling) {
                tankstate = prevState;
            }
            // For remote players the host sends the push and then restores the old velocity, so
            // the push is applied only once the client receives it.
            if (NetworkMgr.IsNetworkGame && !hybridNetReceived && NetworkMgr.NetMap.NodeType == NodeType.HOST && !prevVelocity.Equals(velocity) && !NetworkMgr.isLocalPlayer(netGamer.GamerName)) {
                NetworkMgr.host_send_gameScreen_command_tankPush(this);
                if (tankstate != TankState.hurling) {
                    velocity = prevVelocity;
                }
            }
        }

        /// <summary>
        /// Splash damage falls off linearly with distance: size - distance, or 1.5 x size -
        /// distance for large blasts. A shield cuts both damage and fraction by a quarter.
        /// </summary>
        private void handleIndirectDmg(Vector2 pos, CraterSize explosionSize, float forceDistance, out float damage, out float damageFraction) {
            if (explosionSize == CraterSize.large) {
                damage = (int)explosionSize + (int)explosionSize / 2 - forceDistance;
                damageFraction = damage / ((int)explosionSize + (int)explosionSize / 2);
                if (Vector2.Distance(position, pos) < (int)explosionSize / 2f && tankstate == TankState.flying) {
                    knockOutOfSky();
                }
            }
            else if (explosionSize != CraterSize.tiny) {
                damage = (int)explosionSize - forceDistance;
                damageFraction = damage / (int)explosionSize;
            }
            else {
                damage = (int)(((int)explosionSize - forceDistance) / (int)explosionSize) * 5;
                damageFraction = damage / 5f;
            }
            if (shieldOn) {
                shieldBeenHit = true;
                damage = damage * 0.75f;
                damageFraction = damageFraction * 0.75f;
            }
        }

        /// <summary>
        /// Mines dropped from a shot-down plane pay 10 / n to the tank that shot it, where n counts
        /// its hits so far, so the rewards shrink: 10, 5, 3, 2... Other direct hits pay 10, except
        /// tiny ones.
        /// </summary>
        private int getDirectHitMoney(CraterSize explosionSize, ProjectileSprite proj) {
            int reward = 0;
            if (proj != null && proj.projectileType == ProjectileType.mine) {
                MineProjectileSprite mine = (MineProjectileSprite)proj;
                if (mine.tankPosFromPlaneKill != -1) {
                    Game1.tanks[mine.tankPosFromPlaneKill].hitsGainedFromKilledPlanesMines++;
                    int hits = Game1.tanks[mine.tankPosFromPlaneKill].hitsGainedFromKilledPlanesMines;
                    reward += (int)(10f / hits);
                }
            }
            else if (explosionSize != CraterSize.tiny) {
                reward += 10;
            }
            return reward;
        }

        /// <summary>
        /// Death lines only play if the tank is not already speaking, and they stop its other
        /// sounds first.
        /// </summary>
        private void doDeathSpeak() {
            if (!SoundMgr.WavExecMgr.isTalking(this)) {
                currentEmoteType = EmoteType.Death;
                emoticonTimer = 2f;
                SoundMgr.stopSpriteSounds(this, false);
                int index = Game1.random.Next(1, 7);
                SoundMgr.playVoice(this, this.emoteCharacterType.ToString() + "-die-" + index, position.X);
                currentEmoteIndex = GameConstants.DeathEmoteIndicies[emoteCharacterType][index - 1];
                if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST) {
                    NetworkMgr.p2p_send_gameScreen_command_tank_taunt(this, 2, index);
                }
                setSpeechFlip();
            }
        }

        public void stopAllJetpackNoises(bool playShutOff) {
            if (SoundMgr.WavExecMgr.isPlaying(this, SoundEffectType.jetPackHeavy)) {
                SoundMgr.WavExecMgr.Pause(this, SoundEffectType.jetPackHeavy);
                if (playShutOff) {
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.jetPackShutOff, position.X, this, true);
                }
            }
        }

        public void drawTankBalls(SpriteBatch spriteBatch) {
            if (tankBallsAlpha > 0) {
                spriteBatch.Draw(
                    Game1.tankBallsOffPIC, new Vector2(drawPosition.X, tankBallsY), null,
                    tankBallsColor, 0.0f, tankBallsOrigin, 1.0f, SpriteEffects.None, 0.0f);
                spriteBatch.Draw(
                    Game1.tankBallsOnPIC, new Vector2(drawPosition.X, tankBallsY),
                    new Rectangle(0, 0, tankBallsOnWidth, Game1.tankBallsOnPIC.Height), tankBallsColor, 0.0f,
                    tankBallsOrigin, 1.0f, SpriteEffects.None, 0.0f);
            }
        }

        public void drawTankBallsHighlight(SpriteBatch spriteBatch) {
            if (tankBallsAlpha > 0) {
                tankBallsOrigin = new Vector2(
                    Game1.tankBallsOffPIC.Width / 2, Game1.tankBallsOffPIC.Height / 2);
                tankBallsColor = new Color(1.0f, 1.0f, 1.0f, tankBallsAlpha);

                // Each 25 energy lights one ball, and the lit strip is 1 + 14 px per ball.
                energyIndex = (int)(energy / 25);
                tankBallsOnWidth = (1 + 14 * energyIndex);
                // Keeps the balls from dropping below y = 895 when the tank is at the bottom.
                tankBallsY = Math.Min(895f, drawPosition.Y + 40);

                if (showSpecialHighlight && energyIndex > 0) {
                    Vector2 drawPos = new Vector2(drawPosition.X + tankBallsOnWidth - 6.5f - tankBallsOrigin.X,
                        tankBallsY + 1);
                    Vector2 originHighlight = new Vector2(
                        Game1.specialHighlightPIC.Width / 2, Game1.specialHighlightPIC.Height / 2);

                    Color highlightCol;
                    // The highlight alpha follows the cube of the balls' alpha, so it fades out
                    // faster than they do.
                    byte targAlpha = (byte)(255 * Math.Pow(tankBallsColor.A / 255f, 3));
                    if (highlightAlpha < targAlpha) {
                        highlightAlpha = (byte)((highlightAlpha * 11 + targAlpha) / 12);
                    }
                    else {
                        highlightAlpha = targAlpha;
                    }
                    switch (energyIndex) {
                        case 1:
                            highlightCol = new Color(140, 140, 255, (int)highlightAlpha);
                            drawPos.Y -= 1.75f;
                            break;
                        case 2:
                            highlightCol = new Color(90, 255, 90, (int)highlightAlpha);
                            drawPos.Y += 0.5f;
                            break;
                        case 3:
                            highlightCol = new Color(255, 120, 120, (int)highlightAlpha);
                            break;
                        case 4:
                            highlightCol = new Color(255, 255, 20, (int)highlightAlpha);
                            drawPos.Y -= 1.75f;
                            break;
                        default:
                            highlightCol = new Color(255, 255, 255, (int)highlightAlpha);
                            break;
                    }

                    spriteBatch.Draw(
                        Game1.specialHighlightPIC, drawPos, null, highlightCol, ballHighlightRotation, originHighlight,
                        1.0f, SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(
                        Game1.specialHighlight2PIC, drawPos, null, highlightCol, -ballHighlightRotation,
                        originHighlight, 1.0f, SpriteEffects.None, 0.0f);
                } else {
                    highlightAlpha = 0;
                }
            }
        }

        public void drawHUDBehind(SpriteBatch spriteBatch) {
            if (isJumpAiming && curJumpType == JumpType.JUMP) {
                Color baseColor = new Color(40, 150, 40, (int)(byte)jumpAimFade);

                if (GameVariables.landscapeType == LandscapeType.Cheesetastic) {
                    baseColor = new Color(40, 40, 40, (int)(byte)jumpAimFade);
                }
                else if (GameVariables.landscapeType == LandscapeType.WildWest) {
                    baseColor = new Color(40, 90, 40, (int)(byte)jumpAimFade);
                }
                else if (GameVariables.landscapeType == LandscapeType.Woodland) {
                    baseColor = new Color(50, 120, 50, (int)(byte)jumpAimFade);
                }
                Vector2 pos = turretOrigin + drawPosition - position;
                spriteBatch.Draw(
                    Game1.jumpAimBack, pos, null, baseColor, rotation - (float)Math.PI / 4, new Vector2(
                        Game1.jumpAimBack.Width / 10, Game1.jumpAimBack.Height / 10 * 9), 1.5f, SpriteEffects.None, 0f);
            }
        }

        public void drawHUDBehindAdditive(SpriteBatch spriteBatch) {
            if (isJumpAiming && curJumpType == JumpType.JUMP) {
                Color baseColor = new Color(40, 150, 40, (int)(byte)jumpAimFade);
                if (GameVariables.landscapeType == LandscapeType.Cheesetastic) {
                    baseColor = new Color(40, 140, 40, (int)(byte)jumpAimFade);
                }
                else if (GameVariables.landscapeType == LandscapeType.WildWest) {
                    baseColor = new Color(40, 200, 40, (int)(byte)jumpAimFade);
                }
                else if (GameVariables.landscapeType == LandscapeType.Woodland) {
                    baseColor = new Color(40, 140, 40, (int)(byte)jumpAimFade);
                }
                Vector2 pos = turretOrigin + drawPosition - position;
                spriteBatch.Draw(
                        Game1.jumpAimBack, pos, null, baseColor, rotation - (float)Math.PI / 4, new Vector2(
                            Game1.jumpAimBack.Width / 10, Game1.jumpAimBack.Height / 10 * 9), 1.5f, SpriteEffects.None, 0f);
            }
            if (this.suicideHighlightScale > 0.001f) {
                bool flash = suiPos < beepArray.Length && (beepArray[suiPos] == 1 || beepArray[suiPos] == 2);
				Vector2 posFudge = position + new Vector2((float)Game1.draw_random.NextDouble() - 0.5f, (float)Game1.draw_random.NextDouble() - 0.5f);
				Vector2 origin = new Vector2(Game1.specialHighlightPIC.Width / 2, Game1.specialHighlightPIC.Height / 2);
				Color col = flash ?
					Color.White :
					(this.emoteCharacterType == EmoteCharacterType.Baaz ?
						new Color(this.color.ToVector3() * 0.2f) :
						this.color);
				spriteBatch.Draw(Game1.specialHighlightPIC, posFudge, null, col, -suicideHighlightRotation, origin,
					this.suicideHighlightScale, SpriteEffects.None, 0.0f);
				spriteBatch.Draw(Game1.specialHighlight2PIC, posFudge, null, col, suicideHighlightRotation,
					origin, this.suicideHighlightScale, SpriteEffects.None, 0.0f);
            }
        }

        public void drawWeaponSelectHighlight(SpriteBatch spriteBatch) {
            if (weaponWheelTrans > 0.000005f) {
                float baseDist = 40f;
                float radOffset = (float)(Math.PI * 2) / (weaponsInStock.Length - 1);
                float sprocketMarg = 1.25f;
                float xMarg = 1.42f;


                Vector2 basePos = drawPosition;

                // Keeps the whole wheel, radius 40 px plus margin, inside the 1600 x 900 screen.
                basePos.Y = MathHelper.Clamp(basePos.Y, 0 + baseDist * sprocketMarg, 900f - baseDist * sprocketMarg);
                basePos.X = MathHelper.Clamp(basePos.X, 0 + baseDist * xMarg, 1600 - baseDist * xMarg);

                float transFactor = (float)Math.Pow(weaponWheelTrans, 3.0);
                for (int i = 0; i < weaponsInStock.Length - 1; i++) {
                    Vector2 origin = new Vector2(Game1.specialHighlightPIC.Width / 2, Game1.specialHighlightPIC.Height / 2);
                    bool weaponSelected = weaponWheelCurSelection == i && (weaponsInStock[i] > 0 || weaponsInStock[i] == -1);
                    float angle = (float)(Math.PI + radOffset * i);
                    Vector2 wantedDir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                    // A tiny power pushes the selected slot's distance and scale close to 1 at
                    // once, so it pops out while the others ease.
                    float dist = weaponSelected ?
                        (float)Math.Pow(weaponSelectDist[i], 0.02) :
                        weaponSelectDist[i];
                    Vector2 pos = basePos + wantedDir * baseDist * dist;
                    float scale = weaponSelected ?
                        (float)Math.Pow(weaponSelectScale[i], 0.06) :
                        weaponSelectScale[i];

                    Color texCol;
                    float texScale;

                    float hidden = weaponSelected ? (float)Math.Pow(transFactor, 0.3) : transFactor;
                    if (weaponsInStock[i] > 0 || weaponsInStock[i] == -1) {
                        texCol = new Color(255, 255, 20, (int)(byte)(weaponSelectHighlightAlpha[i] * 0.78f * hidden));
                        texScale = 1.65f * scale;
                    }
                    else {
                        texCol = new Color(255, 80, 80, (int)(byte)(weaponSelectHighlightAlpha[i] * 0.40f * hidden));
                        texScale = 1.55f * scale;
                    }

                    spriteBatch.Draw(
                        Game1.specialHighlightPIC, pos, null, texCol, weaponSelectRotation[i], origin, texScale,
                        SpriteEffects.None, 0.0f);
                    spriteBatch.Draw(
                        Game1.specialHighlight2PIC, pos, null, texCol, -weaponSelectRotation[i],
                        origin, texScale, SpriteEffects.None, 0.0f);
                }
            }
        }

        public void drawHUDFront(SpriteBatch spriteBatch) {

            if (weaponWheelTrans > 0.000005f) {
                float baseDist = 40f;
                float baseTexAspectRatio = 0.6f;
                float radOffset = (float)(Math.PI * 2) / (weaponsInStock.Length - 1);
                float sprocketMarg = 1.25f;
                float xMarg = 1.42f;
                Vector2 basePos = drawPosition;

                basePos.Y = MathHelper.Clamp(basePos.Y, 0 + baseDist * sprocketMarg, 900f - baseDist * sprocketMarg);
                basePos.X = MathHelper.Clamp(basePos.X, 0 + baseDist * xMarg, 1600 - baseDist * xMarg);

                float transFactor = (float)Math.Pow(weaponWheelTrans, 3.0);
                for (int i = 0; i < weaponsInStock.Length - 1; i++) {
                    bool weaponSelected = weaponWheelCurSelection == i && (weaponsInStock[i] > 0 || weaponsInStock[i] == -1);
                    float hidden = weaponSelected ? (float)Math.Pow(transFactor, 0.15) : transFactor;

                    var lst = getTexFromWeapIndex(i);
                    Vector2 wantedDir = new Vector2((float)Math.Cos(Math.PI + radOffset * i), (float)Math.Sin(Math.PI + radOffset * i));
                    float dist = weaponSelected ?
                        (float)Math.Pow(weaponSelectDist[i], 0.02) :
                        weaponSelectDist[i];
                    Vector2 pos = basePos + wantedDir * baseDist * dist;
                    float scale = weaponSelected ?
                        (float)Math.Pow(weaponSelectScale[i], 0.06) :
                        weaponSelectScale[i];

                    foreach (var tup in lst) {
                        Texture2D tex = tup.Item1;
                        Color col = tup.Item2;
                        Vector3 v = col.ToVector3();
                        float opac = 0.75f + 0.25f * (weaponSelectHighlightAlpha[i] / 255f);
                        if (weaponWheelCurSelection == i) {
                            opac *= 0.85f;
                            if (!(weaponsInStock[weaponWheelCurSelection] > 0 || weaponsInStock[weaponWheelCurSelection] == -1)) {
                                v = new Vector3(v.X * 0.7f, v.Y * 0.2f, v.Z * 0.2f);
                            }
                        }
                        else {
                            opac *= 0.79f;
                            // Empty slots are darkened. A stock of -2 keeps its colour.
                            if (weaponsInStock[i] == 0 || weaponsInStock[i] == -2/*not black if animated*/) {
                                v *= 0.55f;
                                opac *= 0.65f;
                            }
                        }
                        spriteBatch.Draw(
                            tex, pos, null,
                            new Color(v.X, v.Y, v.Z, opac * hidden), 0.0f, this.getCentreOrigin(tex),
                            baseTexAspectRatio * scale, SpriteEffects.None, 0.0f);
                    }
                }
            }

            if (activeMissile != null && activeMissile.controlAllowed) {
                Vector2 origin = tankstate == TankState.hurling ? position : arrowOriginPos;
                Vector2 diff = activeMissile.position - origin;
                float len = diff.Length();
                if (len != 0) {
                    diff /= len;
                }
                Vector2 left = new Vector2(-diff.Y, diff.X);
                float fadeLenght = len * 0.6f;
                float missileLocText = len * 0.1f;
                float missileBorderTextStart = len - fadeLenght;
                Vector2 prevPos = origin;
                Vector3 mainColor = (this.color.ToVector3() * 10 + new Vector3(1, 1, 1)) / 11;
                float mainAlpha = (float)(3 + Math.Sin(this.missileSineOffset * 0.5) + Math.Sin(this.missileSineOffset * 2)) / 5;
                this.missileLineCache.Clear();
                Vector2 comp = new Vector2(Game1.missileLinePic.Width / 2, Game1.missileLinePic.Height / 2);
                // Dashes are placed every 14 px from the moving offset and bent into a sine wave
                // that is widest halfway to the missile. The list is cached so the additive pass
                // can draw the same points.
                for (float temp = missileAimOffset; temp < len; temp += 14) {
                    Vector2 point = temp * diff + origin;

                    float tp = temp / len;
                    point += 12 * (float)(Math.Sin(Math.PI * tp) * Math.Sin(missileSineOffset + temp / 15)) * left;
                    
                    Vector2 ptdf = point - prevPos;
                    float rot = (float)(Math.Atan2(ptdf.Y, ptdf.X) + Math.PI / 2);
                    Color col = new Color(mainColor);
                    if (temp < missileLocText) {
                        col.A = (byte)(mainAlpha * 255 * Math.Pow(temp / missileLocText, 0.75));
                    }
                    else if (temp > missileBorderTextStart) {
                        col.A = (byte)(mainAlpha * 255 * Math.Pow((1 - (temp - missileBorderTextStart) / fadeLenght), 0.5));
                    }
                    else {
                        col.A = (byte)(mainAlpha * 255);
                    }
                    spriteBatch.Draw(
                        Game1.missileLinePic, point, null, col, rot, comp, 1f, SpriteEffects.None, 0f);
                    this.missileLineCache.Add(new MissileLineData(point, col, rot));

                    prevPos = point;
                }
            }

            if (weaponsInStock[6] != -1 && tankstate == TankState.flying) {
                Vector2 pos = new Vector2(
                    position.X - Game1.fuelBackPIC.Width / 2,
                    position.Y - 32);
                spriteBatch.Draw(Game1.fuelBackPIC, pos, Color.White);

                // The fuel bar spans 2 to 17 px for fuel from 0 to just under 10. It eases 10% of
                // the way per frame. Spare units are drawn as 4 px blocks from x = 18.
                wantedfuelEndPos = 2 + 15 * jetPackFuel / 9.9999f;
                fuelEndPos = wantedfuelEndPos * 0.1f + fuelEndPos * 0.9f;
                int endInt = (int)Math.Ceiling(this.fuelEndPos);

                Color col = new Color((color.ToVector3() + new Vector3(1, 1, 1)) / 2);
                spriteBatch.Draw(Game1.fuelFrontPIC, pos, new Rectangle(0, 0, endInt - 1, Game1.fuelFrontPIC.Height), col);
                spriteBatch.Draw(Game1.fuelEndPIC, pos + new Vector2(endInt - 1, 0), col);
                spriteBatch.Draw(
                    Game1.fuelFrontPIC, pos + new Vector2(18, 0), new Rectangle(
                        18, 0, 4 * weaponsInStock[6], Game1.fuelFrontPIC.Height),
                    new Color(225, 225, 225));
            }



            Vector2 towardsFace = new Vector2((float)Math.Cos(turretAngle), (float)Math.Sin(turretAngle));
            Vector2 perpTowardsFace = new Vector2(-towardsFace.Y, towardsFace.X);
            Vector2 turPos = this.turretOrigin + perpTowardsFace * (this.headEffect == SpriteEffects.None ? -4 : 4);
            #region Calculate Turret origins
            bulletOriginPos = turPos;
            // The aim arrow starts 28 px out from the turret on the facing side and is drawn with
            // the same offset as the tank.
            arrowOriginPos = turPos - 28 * towardsFace;
            Vector2 recalculatedArrowOriginPos = arrowOriginPos + (drawPosition - position);
            #endregion

            if (!weaponWheelActive || !weaponWheelTimer.timeUp()) {
                if (!isRolling && tankstate != TankState.hurling && !Dead && !isJumpAiming) {
                    if (activeMissile == null || !activeMissile.controlAllowed) {

                        if (isPrecisionAiming) {//Draw Precision Aimer
                            Color wasp;
                            float redScale;
                            if (GameVariables.landscapeType == LandscapeType.Gothic || GameVariables.landscapeType == LandscapeType.Winter) {
                                wasp = new Color(100, 100, 220, 150);
                                redScale = 0.5f;
                            }
                            else {
                                wasp = new Color(45, 45, 255, 170);
                                redScale = 0.02f;
                            }
                            spriteBatch.Draw(
                                Game1.arrowOutlinePIC, recalculatedArrowOriginPos, null, wasp, turretAngle,
                                new Vector2(Game1.arrowOutlinePIC.Width, Game1.arrowOutlinePIC.Height / 2),
                                shotPower / 4, SpriteEffects.None, 0.0f);
                            if (fireWaitTimer < 0.0f) {
                                spriteBatch.Draw(
                                    Game1.arrowPIC2, recalculatedArrowOriginPos, null, wasp, turretAngle,
                                    new Vector2(Game1.arrowAddPIC2.Width, Game1.arrowAddPIC2.Height / 2),
                                    shotPower / 4, SpriteEffects.None, 0.0f);
                            }
                            else {

                                // prog is the part of the arrow still reloading. That part is
                                // drawn dark and the rest in colour, so the arrow fills toward the
                                // tip.
                                int prog = (int)(Game1.arrowPIC2.Width * (fireWaitTimer) / getTotalWaitTime(selectedWeapon));
                                spriteBatch.Draw(
                                    Game1.arrowPIC2, recalculatedArrowOriginPos, new Rectangle(
                                        prog, 0, Game1.arrowPIC2.Width - prog, Game1.arrowPIC2.Height), wasp,
                                    turretAngle, new Vector2(
                                        Game1.arrowPIC2.Width - prog, Game1.arrowPIC2.Height / 2),
                                    shotPower / 4, SpriteEffects.None, 0f);

                                wasp = new Color(wasp.ToVector3() * redScale);
                                wasp.A = 120;
                                spriteBatch.Draw(
                                    Game1.arrowPIC2, recalculatedArrowOriginPos, new Rectangle(0, 0, prog, Game1.arrowPIC2.Height), wasp, turretAngle, new Vector2(
                                        Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2), shotPower / 4, SpriteEffects.None, 0f);
                            }
                        }
                        else {//Draw Default Aimer
                            Color col = new Color(color.ToVector3());
                            col.A = 150;

                            spriteBatch.Draw(
                                Game1.arrowOutlinePIC, recalculatedArrowOriginPos, null, col, turretAngle,
                                new Vector2(Game1.arrowOutlinePIC.Width, Game1.arrowOutlinePIC.Height / 2),
                                shotPower / 4, SpriteEffects.None, 0f);
                            if (fireWaitTimer <= 0.0f) {
                                spriteBatch.Draw(
                                    Game1.arrowPIC2, recalculatedArrowOriginPos, null, col, turretAngle,
                                    new Vector2(Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2),
                                    shotPower / 4, SpriteEffects.None, 0.0f);
                            }
                            else {
                                int prog = (int)(Game1.arrowPIC2.Width * (fireWaitTimer) / getTotalWaitTime(selectedWeapon));
                                spriteBatch.Draw(
                                    Game1.arrowPIC2, recalculatedArrowOriginPos, new Rectangle(
                                        prog, 0, Game1.arrowPIC2.Width - prog, Game1.arrowPIC2.Height), col, turretAngle,
                                    new Vector2(
                                        Game1.arrowPIC2.Width - prog, Game1.arrowPIC2.Height / 2), shotPower / 4,
                                    SpriteEffects.None, 0f);

                                col = new Color(col.ToVector3() * (GameVariables.landscapeType == LandscapeType.Gothic || GameVariables.landscapeType == LandscapeType.Winter ? 0.5f : 0.02f));
                                col.A = 140;

                                spriteBatch.Draw(
                                    Game1.arrowPIC2, recalculatedArrowOriginPos, new Rectangle(0, 0, prog, Game1.arrowPIC2.Height), col,
                                    turretAngle, new Vector2(Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2),
                                    shotPower / 4, SpriteEffects.None, 0f);
                            }

                        }
                    }
                }
            }

            if (isJumpAiming) {
                // While jump aiming the arrow is moved to 20 px from the turret along jumpAngle,
                // and its length grows with jumpPower.
                arrowOriginPos = turretOrigin - 20f * new Vector2((float)Math.Cos(jumpAngle), (float)Math.Sin(jumpAngle));
                recalculatedArrowOriginPos = arrowOriginPos + (drawPosition - position);

                spriteBatch.Draw(
                    Game1.arrowPIC2, recalculatedArrowOriginPos + randomJiggle, null, new Color(0, 170, 0, 160),
                    jumpAngle, new Vector2(Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2),
                    new Vector2(jumpPower / 16, 0.5f), SpriteEffects.None, 0.0f);
            }
        }

        public void drawHUDFrontAdditive(SpriteBatch spriteBatch) {
            if (activeMissile != null && activeMissile.controlAllowed) {
                Vector2 comp = new Vector2(Game1.missileLinePic.Width / 2, Game1.missileLinePic.Height / 2);
                foreach (var dat in this.missileLineCache) {
                    spriteBatch.Draw(
                        Game1.missileLinePic, dat.pos, null, dat.col, dat.angle, comp, 0.5f, SpriteEffects.None, 0f);
                }
            }

            Vector2 recalculatedArrowOriginPos = arrowOriginPos + (drawPosition - position);

            if (!weaponWheelActive || !weaponWheelTimer.timeUp()) {
                if (!isRolling && tankstate != TankState.hurling && !Dead && !isJumpAiming && activeMissile == null) {
                    if (isPrecisionAiming) {
                        Color col = new Color(150, 150, 200, 140);

                        if (fireWaitTimer <= 0.0f) {
                            spriteBatch.Draw(
                                Game1.arrowAddPIC2, recalculatedArrowOriginPos, null, new Color(150, 150, 200, 140),
                                turretAngle,
                                new Vector2(Game1.arrowAddPIC2.Width, Game1.arrowAddPIC2.Height / 2), shotPower / 4,
                                SpriteEffects.None, 0.0f);
                            
                        }
                        else {
                            int progress = (int)(Game1.arrowPIC2.Width * fireWaitTimer / getTotalWaitTime(selectedWeapon));
                            spriteBatch.Draw(
                                Game1.arrowAddPIC2, recalculatedArrowOriginPos, new Rectangle(
                                    progress, 0, Game1.arrowPIC2.Width - progress, Game1.arrowPIC2.Height), col, turretAngle,
                                new Vector2(Game1.arrowPIC2.Width - progress, Game1.arrowPIC2.Height / 2),
                                shotPower / 4, SpriteEffects.None, 0f);

                            col = new Color(col.ToVector3() * (GameVariables.landscapeType == LandscapeType.Gothic || GameVariables.landscapeType == LandscapeType.Winter ? 0.5f : 0.02f));
                            col.A = 120;

                            spriteBatch.Draw(
                                Game1.arrowAddPIC2, recalculatedArrowOriginPos, new Rectangle(
                                    0, 0, progress, Game1.arrowPIC2.Height), col, turretAngle,
                                new Vector2(Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2), shotPower / 4,
                                SpriteEffects.None, 0f);
                        }
                    }
                    else {
                        Color col = new Color(color.ToVector3());
                        
                        col.A = 140;
                        if (fireWaitTimer <= 0.0f) {
                            spriteBatch.Draw(
                                Game1.arrowAddPIC2, recalculatedArrowOriginPos, null, col, turretAngle,
                                new Vector2(Game1.arrowOutlinePIC.Width, Game1.arrowOutlinePIC.Height / 2),
                                shotPower / 4, SpriteEffects.None, 0f);
                        }
                        else {
                            int progress = (int)(Game1.arrowPIC2.Width * fireWaitTimer / getTotalWaitTime(selectedWeapon));
                            spriteBatch.Draw(
                                Game1.arrowAddPIC2, recalculatedArrowOriginPos, new Rectangle(
                                    progress, 0, Game1.arrowPIC2.Width - progress, Game1.arrowPIC2.Height), col,
                                turretAngle, new Vector2(
                                    Game1.arrowPIC2.Width - progress, Game1.arrowPIC2.Height / 2), shotPower / 4,
                                SpriteEffects.None, 0f);

                            col = new Color(col.ToVector3() * (GameVariables.landscapeType == LandscapeType.Gothic || GameVariables.landscapeType == LandscapeType.Winter ? 0.5f : 0.02f));
                            col.A = 120;

                            spriteBatch.Draw(
                                Game1.arrowAddPIC2, recalculatedArrowOriginPos, new Rectangle(
                                    0, 0, progress, Game1.arrowPIC2.Height), col, turretAngle, new Vector2(
                                        Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2), shotPower / 4,
                                SpriteEffects.None, 0f);
                        }
                    }
                }
            }

            if (isJumpAiming) {
                spriteBatch.Draw(
                    Game1.arrowPIC2, recalculatedArrowOriginPos + randomJiggle, null, new Color(0, 170, 0, 160),
                    jumpAngle, new Vector2(Game1.arrowPIC2.Width, Game1.arrowPIC2.Height / 2),
                    new Vector2(jumpPower / 16, 0.5f), SpriteEffects.None, 0.0f);
            }
        }

        //http://forums.create.msdn.com/forums/t/67079.aspx
        public float spline(float t, float P0, float P1, float P2, float P3) {
            return 0.5f *
            ((2 * P1) + (-P0 + P2) * t + (2 * P0 - 5 * P1 + 4 * P2 - P3) * t * t + (-P0 + 3 * P1 - 3 * P2 + P3) * t * t *
             t);
        }

        public double easeOutElastic(double curTime, double initValue, double changeInValue, double duration, double amplitude) {
            return easeOutElastic(curTime, initValue, changeInValue, duration, amplitude, duration * 0.3f);
        }

        /// <summary>
        /// Elastic ease-out: overshoots, then settles at initValue + changeInValue. When amplitude
        /// is below the change it is raised to match.
        /// </summary>
        public double easeOutElastic(double curTime, double initValue, double changeInValue, double duration, double amplitude, double period) {
            if (curTime == 0)
                return initValue;

            if ((curTime = curTime / duration) == 1)
                return initValue + changeInValue;

            double s;
            if (amplitude < Math.Abs(changeInValue)) {
                amplitude = changeInValue;
                s = period / 4;
            } else {
                s = period / (Math.PI * 2) * Math.Asin(changeInValue / amplitude);
            }

            return amplitude * Math.Pow(2, -10 * curTime) * Math.Sin((curTime * duration - s) * (Math.PI * 2) / period) + changeInValue + initValue;
        }

        public void drawAdditive(SpriteBatch spriteBatch) {
            if (suiPos < beepArray.Length && (beepArray[suiPos] == 1 || beepArray[suiPos] == 2)) {
                drawTankBody(spriteBatch, false, Color.White);
            }

            //shield

            if (shieldTimer.isRunning) {
                float fraction = 1f - (float)(shieldTimer.currentTime / 1.4f);
                float shieldAlpha = 0;


                if (fraction < 0.1) {
                    shieldAlpha = (float)(Math.Sin(fraction * 10 * Math.PI / 2));
                }
                else if (fraction < 0.5) {
                    shieldAlpha = 1.0f;
                }
                else {
                    shieldAlpha = 1.0f - (float)Math.Sin((fraction - 0.5) * 2 * Math.PI / 2);
                }
                Vector4 vanColor = (color.ToVector4() + new Vector4(1f, 1f, 1f, shieldAlpha)) / 2f;
                Color shieldColor = new Color(shieldXValue * shieldWantedColor + (1 - shieldXValue) * vanColor);
                shieldColor.A = (byte)(shieldAlpha * 255);

                spriteBatch.Draw(
                    Game1.tank_shieldAdd, new Vector2(drawPosition.X, drawPosition.Y), null, shieldColor, 0.0f,
                    new Vector2(Game1.tank_shieldAdd.Width / 2, Game1.tank_shieldAdd.Height / 2), shieldScale,
                    SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// Only remote tanks in a network game use the base smoothing. Local tanks draw exactly
        /// where they are.
        /// </summary>
        protected override void updateDrawPos() {
            if (NetworkMgr.IsNetworkGame) { //base jitter decider **not for remote clients sprites
                if (!NetworkMgr.isLocalPlayer(netGamer.GamerName)) {//none host or client is not local player.
                    base.updateDrawPos();
                } else {//none host or client is local player.
                    drawPosition = position;
                }
            } else {
                drawPosition = position;
            }
        }

        /// <summary>
        /// Draws all tanks in four passes: HUD behind, its additive glow, bodies, then additive
        /// shields. It restarts the batch with non-premultiplied blending so the caller can keep
        /// drawing.
        /// </summary>
        public static void draw(TankSprite[] tanks, SpriteBatch spriteBatch) {
            foreach (TankSprite tank in tanks) {
                // Remote tanks that have not received any update yet are skipped, so they do not
                // show at a default position.
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawHUDBehind(spriteBatch);
                }
            }

            spriteBatch.End();
            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, null);
            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawHUDBehindAdditive(spriteBatch);
                }
            }

            spriteBatch.End();
            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.AnisotropicClamp,
                DepthStencilState.None, RasterizerState.CullNone, null, null);
            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.draw(spriteBatch);
                }
            }

            spriteBatch.End();

            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, null);
            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawAdditive(spriteBatch);
                }
            }

            spriteBatch.End();

            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, null);
        }

        public static void drawExtra(TankSprite[] tanks, SpriteBatch spriteBatch) {
            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawTankExtras(spriteBatch);
                }
            }
        }

        /// <summary>
        /// Draws the front HUD in additive and non-premultiplied passes in turn, and ends with a
        /// non-premultiplied batch open for the caller.
        /// </summary>
        public static void drawHUDFrontAll(TankSprite[] tanks, SpriteBatch spriteBatch) {
            spriteBatch.End();
            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, null);
            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawTankBallsHighlight(spriteBatch);
                }
            }

            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawWeaponSelectHighlight(spriteBatch);
                }
            }

            spriteBatch.End();
            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, null);
            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawTankBalls(spriteBatch);
                }
            }

            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawHUDFront(spriteBatch);
                }
            }

            spriteBatch.End();

            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null, null);

            foreach (TankSprite tank in tanks) {
                if (!tank.dead && (!NetworkMgr.IsNetworkGame || NetworkMgr.recievedAnyUpd(tank))) { //local deviations for none-local networked tanks are not handled
                    tank.drawHUDFrontAdditive(spriteBatch);
                }
            }

            spriteBatch.End();
            spriteBatch.Begin(
                SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null, null);
        }

        public static Vector2 RotatePoint(Vector2 pointToRotate, Vector2 centerPoint, double angleInRadians) {
            double cosTheta = Math.Cos(angleInRadians);
            double sinTheta = Math.Sin(angleInRadians);
            return new Vector2 {
                X =
                    (float)
                    (cosTheta * (pointToRotate.X - centerPoint.X) - sinTheta * (pointToRotate.Y - centerPoint.Y) + centerPoint.X),
                Y = (float)(sinTheta * (pointToRotate.X - centerPoint.X) + cosTheta *
                            (pointToRotate.Y - centerPoint.Y) + centerPoint.Y)
            };
        }

        /// <summary>
        /// A knocked-down tank is drawn lying on its side, turned by a quarter turn and moved down
        /// 8 px.
        /// </summary>
        public void draw(SpriteBatch spriteBatch) {
            if (KnockedDown) {
                Vector2 vUp = Vector2.Transform(new Vector2(0, 8), Matrix.CreateRotationX(drawRotation));
                this.drawnRotation = drawRotation - MathHelper.PiOver2;
                if (vUp.Y < 0) {
                    vUp.Y = -vUp.Y;
                }
                drawnPos = drawPosition + vUp;
            }
            else {
                drawnRotation = drawRotation;
                drawnPos = drawPosition;
            }
            float tAngNorm = (float)((drawnRotation < 0 ? MathHelper.TwoPi : 0) + drawnRotation % MathHelper.TwoPi);
            float headAngle = (float)(turretAngle - MathHelper.PiOver2);
            headAngle = (float)((headAngle < 0 ? MathHelper.TwoPi : 0) + headAngle % MathHelper.TwoPi);
            float diff = tAngNorm - headAngle;
            // The head flips to face the turret, but only when they differ by more than 0.1 rad
            // and never while rolling.
            if (!this.isRolling && Math.Abs(diff) > 0.1f) {
                headEffect = (diff > Math.PI || (diff < 0 && diff > -Math.PI)) ?
                    SpriteEffects.None :
                    SpriteEffects.FlipHorizontally;
            }

            Tuple<EmoteCharacterType, CurrentAnim> key = new Tuple<EmoteCharacterType, CurrentAnim>(this.emoteCharacterType, this.curAnimKey);
            if (GameConstants.emoteAnimProfileRotationOffset.ContainsKey(key)) {
                this.drawnRotation += ((headEffect == SpriteEffects.None) ? 1 : -1) * GameConstants.emoteAnimProfileRotationOffset[key];
            }

            
            drawCol = color;
            if (!isRolling || GameConstants.tankAnimProfiles[emoteCharacterType].ContainsKey(CurrentAnim.ROLLING)) {
                drawCol = Color.White;
            }
            if (suiPos < beepArray.Length) {
                if (beepArray[suiPos] == 1 || beepArray[suiPos] == 2) {
                    drawCol = Color.LightGray;
                }
            }

            if (!isRolling) {
                SpriteEffects headFlip = headEffect == SpriteEffects.FlipHorizontally ?
                    SpriteEffects.None :
                    SpriteEffects.FlipVertically;
                Vector3 cSize = GameConstants.EmoteSheetSizes[this.emoteCharacterType];
                Vector2 cTop = new Vector2(cSize.X, cSize.Y) / 2;
                // The gun moves with the current frame of the walk cycle. The offset is mirrored
                // for a flipped head and turned with the body.
                Vector2 gunBob = GameConstants.GunBobOffsets[this.emoteCharacterType][(int)this.currentFrame];
                if (gunBob != Vector2.Zero) {
                    if (headEffect == SpriteEffects.FlipHorizontally) {
                        gunBob.X = cSize.X - gunBob.X;
                    }
                    gunBob = RotatePoint(gunBob, cTop, drawnRotation) - cTop;
                }

                Vector2 turretOrigin = new Vector2(23f, 13f);
                if (headFlip == SpriteEffects.FlipVertically) {
                    turretOrigin.Y = Game1.turretPIC.Height - turretOrigin.Y;
                }

                Vector2 drawAlT = this.turretOrigin + drawPosition - position;

                spriteBatch.Draw(
                    Game1.turret2, drawAlT + gunBob, null, gunColor, turretAngle, turretOrigin, 1f, headFlip, 0f);
                spriteBatch.Draw(
                    Game1.turretPIC, drawAlT + gunBob, null, drawCol, turretAngle, turretOrigin, 1f, headFlip, 0f);
            }

            this.drawTankBody(spriteBatch, true, null);


            //shield
            if (shieldTimer.isRunning) {
                float fraction = 1f - (float)(shieldTimer.currentTime / 1.4f);
                float shieldAlpha = 0;
                if (fraction < 0.1) {
                    shieldAlpha = (float)Math.Sin(fraction * 10 * Math.PI / 2);
                }
                else if (fraction < 0.5) {
                    shieldAlpha = 1.0f;
                }
                else {
                    shieldAlpha = 1.0f - (float)Math.Sin(((double)fraction - 0.5) * 2D * (Math.PI / 2));
                }
                if (fraction < 0.5f) {
                    // For the first half of its life the shield springs from 0.75 to full size. In
                    // the last quarter it shrinks back to 0.75.
                    this.shieldScale = (float)easeOutElastic(Math.Pow(fraction, 3D), 0.75, 0.25, Math.Pow(0.5, 3D), 0.15);
                }
                else if (fraction > 0.75f) {
                    this.shieldScale = 0.75f + (1 - (fraction - 0.75f) / 0.25f) * 0.25f;
                }
                else {
                    this.shieldScale = 1f;
                }

                Vector4 vanColor = color.ToVector4() + new Vector4(0, 0, 0, shieldAlpha);
                Color shieldColor = new Color(shieldXValue * shieldWantedColor + (1 - shieldXValue) * vanColor) {
                	A = (byte)(shieldAlpha * 180)
                };
            
                spriteBatch.Draw(
                    Game1.tank_shield, new Vector2(drawPosition.X, drawPosition.Y), null, shieldColor, 0.0f,
                    new Vector2(Game1.tank_shield.Width / 2, Game1.tank_shield.Height / 2), this.shieldScale,
                    SpriteEffects.None, 0.0f);
            }
        }

        public void drawTankBody(SpriteBatch spriteBatch, bool doDrawRollTrail, Color? drawColOverride) {
            var tex = getTexFromEmote(this.emoteCharacterType);
            if (doDrawRollTrail && this.prevRollPositions.Count > 0) {
                int index = 0;
                foreach (RollPrevPos pos in this.prevRollPositions) {
                    Color col = color;
                    // Older trail entries come first in the queue, so they get the lowest alpha.
                    col.A = (byte)(Math.Pow(rollAlpha * 190 * index / 20, 0.75));
                    spriteBatch.Draw(
                        Game1.tank_rolling, pos.pos, null, col, 0.0f,
                        new Vector2(Game1.tank_rolling.Width / 2, Game1.tank_rolling.Height / 2), 1.0f,
                        SpriteEffects.None, 0.0f);
                    index++;
                }
            }

            if (isRolling && !GameConstants.tankAnimProfiles[this.emoteCharacterType].ContainsKey(CurrentAnim.ROLLING)) {
                spriteBatch.Draw(
                    Game1.tank_rolling, drawnPos, null, drawCol, drawnRotation,
                    new Vector2(Game1.tank_rolling.Width / 2, Game1.tank_rolling.Height / 2) +
                    new Vector2(2, 2), 1.0f, headEffect, 0.0f);
            }
            else {
                Vector2 renderOffset = new Vector2(-4f, 2f);

                Color drawCol = drawColOverride != null ? (Color)drawColOverride : this.drawCol;
                this.drawDecals(spriteBatch, drawCol);

                Vector2 origPos = origin;
                // Rolling uses its own origin. The shared origin field is put back afterwards so
                // later draws and physics see the normal value.
                if (isRolling) {
                    renderOffset = new Vector2(0, 1);
                    origin = new Vector2(12.5f, 14);
                }
                this.drawWithParams(
                    tex, drawnPos, drawCol, drawnRotation, 0.1f, headEffect, renderOffset, spriteBatch);
                origin = origPos;
            }
        }

        public void drawDecals(SpriteBatch spriteBatch, Color col) {
            if (ears != null) {
                if (isRolling || tankstate == TankState.flying || tankstate == TankState.falling || tankstate == TankState.hurling) {
                    SpriteEffects eff = this.headEffect;

                    Vector3 cSize = GameConstants.EmoteSheetSizes[this.emoteCharacterType];
                    Vector2 cTop = new Vector2(cSize.X, cSize.Y) / 2;
                    Vector2 decalBob = isRolling ?
                        new Vector2(10, 6.5f) :
                        new Vector2(19, 1);
                    if (decalBob != Vector2.Zero) {
                        if (headEffect == SpriteEffects.FlipHorizontally) {
                            decalBob.X = cSize.X - decalBob.X;
                        }
                        decalBob = RotatePoint(decalBob, cTop, drawnRotation) - cTop;
                    }

                    Vector2 origin = isRolling ?
                        new Vector2(16, 13) :
                        new Vector2(16, 13);
                    if (eff == SpriteEffects.FlipHorizontally) {
                        origin.X = ears.width - origin.X;
                    }
                    // The ears trail opposite to movement. Below a squared speed of 0.5 they point
                    // straight up.
                    Vector2 vel = this.velocity + new Vector2(0, -0.1f);
                    if (vel.LengthSquared() < 0.5f) {
                        vel = new Vector2(0, -1f);
                    }
                    else {
                        vel.Normalize();
                    }
                    if (isRolling && this.tankstate == TankState.normal) {
                        Vector2 tankAxis = new Vector2((float)Math.Cos(drawnRotation), (float)Math.Sin(drawnRotation));
                        float relativeDot = Vector2.Dot(this.landNormalVec, tankAxis);
                        if (relativeDot < 0.5) {
                            relativeDot = (float)Math.Pow(-(relativeDot - 0.5) / 1.5, 1);
                            Vector2 wanted = this.landNormalVec;
                            if ((vel - wanted).LengthSquared() > 0.25f) {
                                wanted = -wanted;
                            }
                            vel = this.landNormalVec * relativeDot + vel * (1 - relativeDot);
                        }
                    }
                    // Eases the ear direction 30% per frame toward its new target.
                    this.decalVec = vel * 0.3f + this.decalVec * 0.7f;

                    float angle = eff == SpriteEffects.FlipHorizontally ?
                        (float)Math.Atan2(-decalVec.Y, -decalVec.X) :
                        (float)Math.Atan2(decalVec.Y, decalVec.X);
                    float scale = this.decalVec == Vector2.Zero ? 0f : this.decalVec.Length();
                    this.ears.position = this.drawnPos + decalBob;
                    this.ears.origin = origin;
                    this.ears.effect = eff;
                    this.ears.rotation = angle;
                    this.ears.scale = scale;
                    this.ears.animationSpeed = this.velocity.LengthSquared();
                    this.ears.draw(spriteBatch);
                }
            }
        }

        public void initDecals() {
            if (this.emoteCharacterType == EmoteCharacterType.Buck_Royale) {
                this.ears = new AnimatedSprite(
                    Game1.tank_rabbitEars.Height, Game1.tank_rabbitEars.Width / 5, 1.0f, Game1.tank_rabbitEars, 5,
                    null);
            }
        }

        public void drawTankExtras(SpriteBatch spriteBatch) {
            if (tankstate == TankState.flying) {
                jetPackFlame.rotation = rotation;
                jetPackFlame.draw(spriteBatch);
            }
        }

        public Vector2 getCentreOrigin(Texture2D tex) {
            return new Vector2(tex.Width, tex.Height) / 2;
        }

        public void setTankAnimProfile(CurrentAnim key) {
            if (key != this.curAnimKey) {
                this.curAnimKey = key;
                if (GameConstants.tankAnimProfiles[emoteCharacterType].ContainsKey(key)) {
                    setFromProfile(GameConstants.tankAnimProfiles[emoteCharacterType][key]);
                }
            }
        }

        public static Texture2D getTexFromEmote(EmoteCharacterType emote) {
            switch (emote) {
                case EmoteCharacterType.Baaz:
                    return Game1.sheep;
                case EmoteCharacterType.protopuzz:
                    return Game1.cat;
                case EmoteCharacterType.Meta_Mouze:
                    return Game1.mouse;
                case EmoteCharacterType.Dr_Oinkz:
                    return Game1.pig;
                case EmoteCharacterType.ducksworth:
                    return Game1.duck;
                case EmoteCharacterType.Buck_Royale:
                    return Game1.rabbit;
            }
            return null;
        }

        public Vector2 getTankCheckPoint(TankCheckPoint checkPoint) {
            return getTankCheckPoint(checkPoint, position);
        }

        public Vector2 getTankCheckPoint(TankCheckPoint checkPoint, Vector2 tankPos) {
            return getTankCheckPoint(checkPoint, tankPos, new Vector2(0, 4f));
        }

        /// <summary>
        /// Collision probe points around the tank. All are moved down 4 px by default. Side and top
        /// points sit 6 px above centre, and bottom points are 0 to 6 px above the sprite's lower
        /// edge.
        /// </summary>
        public Vector2 getTankCheckPoint(TankCheckPoint checkPoint, Vector2 tankPos, Vector2 offset) {
            float yPosOffset = -6;
            switch (checkPoint) {
                case TankCheckPoint.BOTTOM:
                    return tankPos + offset + new Vector2(0, height / 2 - 4);
                case TankCheckPoint.BELOW_BOTTOM:
                    return tankPos + offset + new Vector2(0, height / 2 - 3);
                case TankCheckPoint.REAL_BOTTOM:
                    return tankPos + offset + new Vector2(0, height / 2);
                case TankCheckPoint.UGROUND_CHCK_LOWER:
                    return tankPos + offset + new Vector2(0, height / 2 - 6);
                case TankCheckPoint.UGROUND_CHCK_UPPER:
                    return tankPos + offset + new Vector2(0, height / 2 - 4);
                case TankCheckPoint.FALL_LEFT:
                    return tankPos + offset + new Vector2(-width / 8, 0 + yPosOffset);
                case TankCheckPoint.FALL_RIGHT:
                    return tankPos + offset + new Vector2(width / 8, 0 + yPosOffset);
                case TankCheckPoint.FLY_LEFT:
                    return tankPos + offset + new Vector2(-width / 3, 0 + yPosOffset);
                case TankCheckPoint.FLY_RIGHT:
                    return tankPos + offset + new Vector2(width / 3, 0 + yPosOffset);
                case TankCheckPoint.FLY_TOP:
                    return tankPos + offset + new Vector2(0, -height / 3 + yPosOffset);
                case TankCheckPoint.FLY_CHECK_LEFT:
                    return tankPos + offset + new Vector2((float)(-width / 4) + 0, height / 2 + yPosOffset - 2);
                case TankCheckPoint.FLY_CHECK_RIGHT:
                    return tankPos + offset + new Vector2((float)(width / 4) - 0, height / 2 + yPosOffset - 2);
                default:
                    throw new Exception("Unknown tank checkpoint type");
            }
        }

        /// <summary>
        /// Scans upward from ignoreCnt to checkCount px above pos, both ends included, and returns
        /// the first height that is inside land.
        /// </summary>
        bool isBlocked(Vector2 pos, int checkCount, int ignoreCnt, out int yPos) {
            yPos = -1;
            for (int i = ignoreCnt; i < checkCount + 1; i++) {
                if (Game1.isInsideLandscape(new Vector2(pos.X, pos.Y - i))) {
                    yPos = i;
                    return true;
                }
            }
            return false;
        }

        private Tuple<Texture2D, Color>[] getTexFromWeapIndex(int index) {
            switch (index) {
                case 0:
                    return new Tuple<Texture2D, Color>[] { new Tuple<Texture2D, Color>(Game1.theGame.iconBombPIC, new Color(1f, 1f, 1f)) };
                case 1:
                    return new Tuple<Texture2D, Color>[] { new Tuple<Texture2D, Color>(Game1.theGame.iconLargeBombPIC, new Color(1f, 1f, 1f)) };
                case 2:
                    return new Tuple<Texture2D, Color>[] {
                        new Tuple<Texture2D, Color>(Game1.theGame.iconMinePIC, new Color(1f, 1f, 1f)),
                        new Tuple<Texture2D, Color>(Game1.theGame.iconMineBasePIC, new Color(this.color.ToVector3().X, this.color.ToVector3().Y, this.color.ToVector3().Z)),
                        new Tuple<Texture2D, Color>(Game1.theGame.iconMineTopPIC, new Color(this.mineTopColor.ToVector3().X, this.mineTopColor.ToVector3().Y, this.mineTopColor.ToVector3().Z))
                    };
                case 3:
                    return new Tuple<Texture2D, Color>[] { new Tuple<Texture2D, Color>(Game1.theGame.iconMissilePIC, new Color(1f, 1f, 1f)) };
                case 4:
                    return new Tuple<Texture2D, Color>[] { new Tuple<Texture2D, Color>(Game1.theGame.iconMervPIC, new Color(1f, 1f, 1f)) };
                case 5:
                    return new Tuple<Texture2D, Color>[] { new Tuple<Texture2D, Color>(Game1.theGame.iconNukePIC, new Color(1f, 1f, 1f)) };
                case 6:
                    return new Tuple<Texture2D, Color>[] { new Tuple<Texture2D, Color>(Game1.theGame.jetPackPIC, new Color(1f, 1f, 1f)) };
                default:
                    throw new Exception("Error: Weapon index does not exist");
            }
        }
    }
}
