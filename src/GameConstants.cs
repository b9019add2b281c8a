/*
 * Holds the game's tuning values as constants and static tables on one class: weapons and
 * projectiles, smoke and fire effects, tank movement and animation, AI, controller vibration,
 * landscape generation, gameplay timers, debug switches and quickstart settings. Many tables are
 * parallel. The weapon arrays share one index per weapon, the emote, animation and gun-offset
 * tables are keyed by the same six characters, and the landscape tables line up with LevelCount,
 * FeatureCount and NumberOfCustomLevels. The const members are copied into every place that reads
 * them when the code is built. The static arrays and dictionaries are created once during the
 * class's static initialisation, and their contents can still be changed at run time. The two
 * #define lines switch on DEBUG and PROFILE for this source file only, which is why they sit above
 * the using directives.
 */
#define DEBUG
#define PROFILE

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Ionic.Zip;
using Microsoft.Xna.Framework;
using System.Diagnostics;

namespace RoboCritters
{
    /// <summary>
    /// It has no access modifier, so it is internal to its assembly. Every member is const or
    /// static, so callers read it through the type name and no instance carries any state.
    /// </summary>
    class GameConstants
    {
        public const float MaxSpeedOfGameObjects = 600.0f;
        /// <summary>
        /// WeaponNames, MaxAllowedWeapons, WeaponPrices, InitialWeapons and weaponAdvantageWeights
        /// each hold seven entries in the same order, so one index describes one weapon across all
        /// of them. For example, index 3 is Missile, with a limit of 10, a price of 25, a starting
        /// count of 0 and a weight of 0.35. Adding or reordering a weapon means editing every one
        /// of these arrays together. They are static and not readonly, so any code may replace them
        /// or change their elements at run time.
        /// </summary>
        public static string[] WeaponNames = { "Bomb", "LargeBomb", "Mine", "Missile", "Merv", "Nuke", "JetPack" };
        /// <summary>
        /// Bomb at index 0 and Nuke at index 5 are the only weapons capped at 1, while LargeBomb
        /// allows the most, at 20.
        /// </summary>
        public static int[] MaxAllowedWeapons = { 1,20, 15, 10, 5, 1, 3};
        /// <summary>
        /// Bomb costs 0 and Nuke is the dearest at 125, above JetPack at 100.
        /// </summary>
        public static int[] WeaponPrices = { 0, 5, 15, 25, 50,125,100 };
        /// <summary>
        /// All seven entries are zero, so every weapon count starts empty unless other code fills
        /// it.
        /// </summary>
        public static int[] InitialWeapons = { 0, 0, 0, 0, 0, 0, 0 };


		//The value by which each weapon is weighted during the targetweapon(tank) check
		// and afects which weapon will win out. This stat inquires with the pricing and the effect and convenience
		//which the wapons are in dire situations
		public static float[] weaponAdvantageWeights = { 0.05f, 0.075f, 0.15f, 0.35f, 0.4f, 0.65f, 1.2f };

		// Wait times for lookforwards and lookbackwards when at ledge
		public static float[] WaitTimes = {1.5f, 1.75f, 2.1f, 2.45f, 3.7f, 4.2f };




        /// <summary>
        /// These are per-projectile draw scales, and LargeBomb at 1.1 is the only one above 1.
        /// </summary>
        public const float MineScale = 0.8f;
        public const float BombScale = 0.85f;
        public const float LargeBombScale = 1.1f;
        public const float MissileScale = 0.8f;
        public const float NukeScale = 0.8f;
        public const float MervScale = 0.8f;
        /// <summary>
        /// These bounding-sphere scales are separate from the draw scales above. The unprefixed
        /// value is 0.75, while LargeBomb, Nuke and Missile have their own values, all 0.95 or
        /// higher.
        /// </summary>
        public const float ProjectilesBoundingSphereScale = 0.75f;
        public const float LargeBombBoundingSphereScale = 0.98f;
        public const float NukeProjectilesBoundingSphereScale = 0.95f;
        public const float MissileProjectilesBoundingSphereScale = 0.95f;


        /// <summary>
        /// These are two min/max bounce-reduction ranges for mines. The Net pair spans 0.6 to 0.65,
        /// which is narrower than the other pair's 0.55 to 0.7 and lies inside it. Keep each Min at
        /// or below its Max.
        /// </summary>
        public const float MineBounceReductionNetMin = .6f;
        public const float MineBounceReductionNetMax = .65f;
        public const float MineBounceReductionMin = .55f;
        public const float MineBounceReductionMax = .7f;

        /// <summary>
        /// MineDirRandMin and MineDirRandMax sit 0.07 below and 0.07 above 1.0.
        /// </summary>
        public const float MineDirRandMin = .93f;
        public const float MineDirRandMax = 1.07f;
        public const float MineBounceNormCheckRadius = 20.0f;
        /// <summary>
        /// MineFuseTimer and MineFuseTimeNetwork form a pair, 35 against 18, so the network value
        /// is roughly half. Both are floats, although both hold whole numbers.
        /// </summary>
        public const float MineFuseTimer = 35;
        public const float MineFuseTimeNetwork = 18;
        /// <summary>
        /// This is a count of mines stored as a float, and its network counterpart below is 10
        /// against 17 here.
        /// </summary>
        public const float PlaneMinesDroppedOnExplode = 17;


        public const float PlaneMinesDroppedOnExplodeNetwork = 10;
        /// <summary>
        /// In the Merv group, MervClusterBigMin and MervClusterBigMax are 3 and 4, so both fit
        /// within MervClusterCount of 8.
        /// </summary>
        public const float MervExplosionForce = 3.5f;
        public const int MervClusterCount = 8;
        public const int MervClusterBigMin = 3;
        public const int MervClusterBigMax = 4;
        public const float MervAngleBetweenClusters = 0.87964594f;
        public const float MervBulletsSpeedReduction = .8f;

        
        /// <summary>
        /// MissileSpeed, MissileFriction and MissileControlTimer are grouped for the missile. The
        /// control timer of 5 is a float, like the other timers here.
        /// </summary>
        public const float MissileSpeed = 0.8f;
        public const float MissileFriction = 0.9f;
        public const float MissileControlTimer = 5;

        
        public const float secondsPerUnit = 9.9999f;
        /// <summary>
        /// Upward acceleration of 0.22 is almost twice the sideways value of 0.12, and
        /// maxSideWaysSpeed is 4. maxTiltAngle is in degrees, so any code working in radians has to
        /// convert it.
        /// </summary>
        public const float upwardsAcceleration = 0.22f;
        public const float sidewaysAcceleration = 0.12f;
        public const float maxSideWaysSpeed = 4;
        public const float maxTiltAngle = 7; // degrees

        /// <summary>
        /// NUKE_PUSH_FORCE is 100000, roughly 1.5 million times PushForce of 0.065 and far above
        /// MinePushForce of 0.17, so these three values are on very different scales.
        /// </summary>
        public const float NUKE_PUSH_FORCE = 100000;

        public const float MinePushForce = 0.17f;
        public const float PushForce = 0.065f;
        public const float ExplosionRad = 2.5f;

        /// <summary>
        /// EnergyChargeMax is 100 and EnergyChargeRate is 0.05, so going from 0 to full in steps of
        /// 0.05 takes 2000 steps.
        /// </summary>
        public const float EnergyChargeMax = 100.0f;
        public const float EnergyChargeRate = 0.05f;
      

        /// <summary>
        /// ShieldRadius is a distance and ShieldTimeActive is a time. ShieldSplashDamageReduction
        /// and the velocity reduction pair below are all between 0 and 1.
        /// </summary>
        public const float ShieldRadius = 20;
        public const float ShieldSplashDamageReduction = 0.75f;
        public const float ShieldTimeActive = 1.4f;
        /// <summary>
        /// ShieldVelocityReductionMin of 0.65 and ShieldVelocityReductionMax of 0.94 form a range,
        /// so keep Min at or below Max.
        /// </summary>
        public const float ShieldVelocityReductionMin = 0.65f;
        public const float ShieldVelocityReductionMax = 0.94f;
        public const float ShieldBounceMinVelocity = 2.1f;

        
        public const float EMPTimeActive = 3.6f;
        public const int EMPNumberOfBolts = 15;
        public const int NumberOfBoltChanges = 70;

        
        public const float rateOfDrain = 0.235f;

        
        /// <summary>
        /// This is a const true, so any branch that tests it is fixed when the code is built, and
        /// changing it needs a rebuild.
        /// </summary>
        public const bool doAlternativeSonicWave = true;

        ///////////SMOKE
        public const float SmokeStayingTime = 5;
        /// <summary>
        /// Regular smoke stays for 5 and tiny smoke for 2.5, which is half as long.
        /// </summary>
        public const float TinySmokeStayingTime = 2.5f;
        public const float TinySmokePuffTimer = 0.0175f;
        /// <summary>
        /// The missile puff timer of 0.005 is half the regular 0.01, and tiny smoke uses 0.0175.
        /// </summary>
        public const float SmokePuffTimer = 0.01f;
        public const float SmokePuffTimer_missile = 0.005f;
        public const float SmokePuffDistanceApart = 3f;
        public const float SmokeMovementAmount = 0.1f;
        public const float SmokeMovementAmplitude = 0.1f;
        /// <summary>
        /// Both fade start ratios are fractions below 1, and tiny smoke's 0.65 lies later in the
        /// range than regular smoke's 0.5.
        /// </summary>
        public const float SmokeFadeStartRatio = 0.5f;
        public const float TinySmokeFadeStartRatio = .65f;
        /// <summary>
        /// The smoke scales rise in order: Tiny 0.5, Smoke 0.6, Medium 0.7, Large 0.9 and Larger
        /// 1.2. Only Larger is above 1.
        /// </summary>
        public const float TinySmokeScale = .5f;
        public const float SmokeScale = .6f;
        public const float MediumSmokeScale = .7f;
        public const float LargeSmokeScale = .9f;
        public const float LargerSmokeScale = 1.2f;

        // The smoke effect, using small particles.
        public const float SmallParticleStartingScale = .6f;
        /// <summary>
        /// This is the small-particle group. SmallParticleTimer, at 0.0000000005, is far smaller
        /// than any other timer in this class.
        /// </summary>
        public const float SmallParticleStayingTime = .5f;
        public const float SmallParticleTimer = 0.0000000005f;
        public const float SmallParticleSpeed = 5.0f;
        public const float SmallParticleSpread = 0.15f;
        public const float SmallParticleMultiplier = 2f;

        public const bool ColorCodeProjectileSmoke = true;
        ///////////END_SMOKE



        /// <summary>
        /// FIRE EFFECTS CONSTANTS
        /// </summary>
        public const int FireWidth = 52;
        /// <summary>
        /// FireHeight matches FireWidth at 52, so the fire size is square.
        /// </summary>
        public const int FireHeight = 52;
        /// <summary>
        /// The smaller explosions use animation speeds of 25 to 30 and the larger ones 12 to 15,
        /// with fire in between at 16.
        /// </summary>
        public const float FireAnimationSpeed = 16f;
        public const float TinyExplosionAnimationSpeed = 25f;
        public const float SmallExplosionAnimationSpeed = 30;
        public const float SmallishExplosionAnimationSpeed = 25;
        public const float MediumExplosionAnimationSpeed = 15;
        public const float LargeExplosionAnimationSpeed = 12f;
        public const float FireRingScalingSpeed = 6f;
        public const float FireRingLifetime = 1.5f;
        

        ///////////BEGIN_TANK
        // Jumping constants
        public const float tankDashTime_air = 0.05f;
        /// <summary>
        /// Dash values come in ground and air pairs. The ground dash lasts 0.68 against 0.05 in the
        /// air, and ground power of 7.4 is a little over twice the air value of 3.4.
        /// </summary>
        public const float tankDashTime_ground = 0.68f;
        public const float dashPower_ground = 7.4f;
        public const float dashPower_air = 3.4f;
        public const float rollingMinDur = 1.6f;
        public const float KnockedOutEnergyRegainRate = 0.15f;
        public const float TimeToSuicide = 1.1f;

        // Maximum Move length and Angle of directions
        public const int TankCheckersDistanceApart = 10;
        public const float TankMaxMoveAngleWeight = 0.85f;//what fraction of checkers do we use to decide movement
        public const float TankMaxRotAngleWeight = 0.65f;
        /// <summary>
        /// MaximumVelLenSquared and MaximumVelLen are two separate literals, and neither is
        /// computed from the other.
        /// </summary>
        public const float MaximumVelLenSquared = 280.0f;
        public const float MaximumVelLen = 17.3205f;

        /// <summary>
        /// There are two edge buffers: 15, and 10 for the Flying case.
        /// </summary>
        public const int MovementScreenEdgeBuffer = 15;
        public const int MovementScreenEdgeBufferFlying = 10;

        public const float TankBoundingSphereScale = 0.5f;

        // Control
        public const float TankSpeed = 0.86f;
        /// <summary>
        /// The three friction values rise from 0.85 to 0.97 to 0.995, and all are below 1.
        /// </summary>
        public const float TankStoppingFriction = 0.85f;
        public const float TankStoppingFriction_Lesser = 0.97f;
        public const float TankStoppingFriction_Rolling = 0.995f;
        public const float AimingSpeed = 1.0f;
        public const float ArrowWidth = 2.0f;
        public const float tankChangeWeaponIconTime = 1.42f;
        public const float tankDamageSmokeSpeed = 1.6f;

        // Animation
        public const int turretScale = 44;
        public const float damageMovementAmount = 0.05f;


        // Jumping constants
        public const float tankJumpMaxAngle = 85.0f;
        public const float tankHopMaxAngle = 145.0f;
        public const float tankJumpMaxPower = 12;
        public const float tankHopMaxPower = 4.6f;

        // To stop ground violation
        public const int framesBeforeStuckInGroundFix = 14;

        // Emotes
        public const float emoteTotalDisplayTime = 2;

        public const int RollTailLength = 20;

        /// <summary>
        /// TauntEmoteIndicies, ScaredEmoteIndicies and DeathEmoteIndicies each map all six
        /// EmoteCharacterType values to six indices between 0 and 14. readonly only fixes the
        /// dictionary reference, so entries and array elements can still be changed. Reading a
        /// character that is not present through the indexer throws KeyNotFoundException.
        /// </summary>
        public static readonly Dictionary<EmoteCharacterType, int[]> TauntEmoteIndicies = new Dictionary<EmoteCharacterType, int[]>()
        {
            {EmoteCharacterType.Baaz, new int[]{7, 12, 12, 11, 7, 12}},
            {EmoteCharacterType.Buck_Royale, new int[]{0, 1, 1, 7, 3, 2 }},
            {EmoteCharacterType.Dr_Oinkz, new int[]{7, 14, 12, 7, 13, 12 }},
            {EmoteCharacterType.ducksworth, new int[]{13, 7, 7, 13, 9, 0 }},
            {EmoteCharacterType.Meta_Mouze, new int[]{11, 2, 4, 6, 7, 5}},
            {EmoteCharacterType.protopuzz, new int[]{12, 14, 12, 12, 14, 11}}
        };
        /// <summary>
        /// This table has the same shape as TauntEmoteIndicies: six characters with six indices
        /// each, all between 0 and 14. Repeats inside one array are present, such as 4 twice for
        /// Baaz.
        /// </summary>
        public static readonly Dictionary<EmoteCharacterType, int[]> ScaredEmoteIndicies = new Dictionary<EmoteCharacterType, int[]>()
        {
            {EmoteCharacterType.Baaz, new int[]{3, 8, 4, 14, 4, 13}},
            {EmoteCharacterType.Buck_Royale, new int[]{11, 10, 7, 8, 11, 13}},
            {EmoteCharacterType.Dr_Oinkz, new int[]{14, 4, 8, 9, 13, 14}},
            {EmoteCharacterType.ducksworth, new int[]{2, 10, 14, 11, 6, 3 }},
            {EmoteCharacterType.Meta_Mouze, new int[]{11, 2, 7, 10, 2, 12}},
            {EmoteCharacterType.protopuzz, new int[]{9, 2, 7, 12, 13, 14}}
        };
        /// <summary>
        /// This table has the same shape again, and it also repeats values within an array:
        /// protopuzz lists 1 twice and Buck_Royale lists 7 twice.
        /// </summary>
        public static readonly Dictionary<EmoteCharacterType, int[]> DeathEmoteIndicies = new Dictionary<EmoteCharacterType, int[]>()
        {
            {EmoteCharacterType.Baaz, new int[]{4, 0, 3, 9, 14, 5}},
            {EmoteCharacterType.Buck_Royale, new int[]{9, 7, 12, 6, 10, 7}},
            {EmoteCharacterType.Dr_Oinkz, new int[]{9, 4, 5, 14, 9, 0}},
            {EmoteCharacterType.ducksworth, new int[]{3, 7, 10, 4, 13, 3}},
            {EmoteCharacterType.Meta_Mouze, new int[]{3, 7, 0, 12, 8, 9}},
            {EmoteCharacterType.protopuzz, new int[]{9, 14, 1, 1, 3, 0}}
        };

        /// <summary>
        /// Every character has 25 and 28 in the X and Y components, and only Z differs, from 0 for
        /// protopuzz and 2 for Buck_Royale to 3 for the rest. This dictionary is not readonly, so
        /// the field itself can be reassigned.
        /// </summary>
        public static Dictionary<EmoteCharacterType, Vector3> EmoteSheetSizes = new Dictionary<EmoteCharacterType, Vector3>()
        {
            {EmoteCharacterType.Baaz, new Vector3(25,28,3)},
            {EmoteCharacterType.Buck_Royale, new Vector3(25,28,2)},
            {EmoteCharacterType.Dr_Oinkz, new Vector3(25,28,3)},
            {EmoteCharacterType.ducksworth, new Vector3(25,28,3)},
            {EmoteCharacterType.Meta_Mouze, new Vector3(25,28,3)},
            {EmoteCharacterType.protopuzz, new Vector3(25,28,0)},
        };

        // Overall max speed of the walk anim
        public const float tankMaxWalkAnimSpeed = 0.65f;

        // Anim Profiles

        public static Dictionary<EmoteCharacterType, Dictionary<CurrentAnim, AnimationProfile>> tankAnimProfiles = new Dictionary<EmoteCharacterType, Dictionary<CurrentAnim, AnimationProfile>>()
        {
            { EmoteCharacterType.Baaz, new Dictionary<CurrentAnim, AnimationProfile>(){
                {CurrentAnim.WALK, new AnimationProfile(0,11, 23f)},
                {CurrentAnim.WALKBACK, new AnimationProfile(0,11, -18f)},
                {CurrentAnim.IDLE, new AnimationProfile(12,15, 5f)},
                {CurrentAnim.FLY, new AnimationProfile(8,8, 0)},
                {CurrentAnim.FLY_THRUST, new AnimationProfile(9,9, 0)},
                {CurrentAnim.FALL, new AnimationProfile(4,4, 0)},
                {CurrentAnim.HURL, new AnimationProfile(7,7, 0)},
                {CurrentAnim.KNOCKED, new AnimationProfile(8,8, 0)},
                {CurrentAnim.ROLLING, new AnimationProfile(16,16, 0)},
                {CurrentAnim.PREP_JUMP, new AnimationProfile(17,17, 0)}
            }
            }, { EmoteCharacterType.Dr_Oinkz, new Dictionary<CurrentAnim, AnimationProfile>(){
                {CurrentAnim.WALK, new AnimationProfile(0,11, 24f)},
                {CurrentAnim.WALKBACK, new AnimationProfile(0,11, -17f)},
                {CurrentAnim.IDLE, new AnimationProfile(12,15, 5f)},
                {CurrentAnim.FLY, new AnimationProfile(2,2, 0)},
                {CurrentAnim.FLY_THRUST, new AnimationProfile(3,3, 0)},
                {CurrentAnim.FALL, new AnimationProfile(5,5, 0)},
                {CurrentAnim.HURL, new AnimationProfile(4,4, 0)},
                {CurrentAnim.KNOCKED, new AnimationProfile(2,2, 0)},
                {CurrentAnim.ROLLING, new AnimationProfile(16,16, 0)},
                {CurrentAnim.PREP_JUMP, new AnimationProfile(17,17, 0)}
            }
            },{ EmoteCharacterType.ducksworth, new Dictionary<CurrentAnim, AnimationProfile>(){
                {CurrentAnim.WALK, new AnimationProfile(0,11, 28f)},
                {CurrentAnim.WALKBACK, new AnimationProfile(0,11, -17f)},
                {CurrentAnim.IDLE, new AnimationProfile(12,15, 5f)},
                {CurrentAnim.FLY, new AnimationProfile(16,16, 0)},
                {CurrentAnim.FLY_THRUST, new AnimationProfile(16,27, 40)},
                {CurrentAnim.FALL, new AnimationProfile(5,5, 0)},
                {CurrentAnim.HURL, new AnimationProfile(4,4, 0)},
                {CurrentAnim.KNOCKED, new AnimationProfile(2,2, 0)},
                {CurrentAnim.ROLLING, new AnimationProfile(28,28, 0)},
                {CurrentAnim.PREP_JUMP, new AnimationProfile(29,29, 0)}
            }
            },{ EmoteCharacterType.Buck_Royale, new Dictionary<CurrentAnim, AnimationProfile>(){
                {CurrentAnim.WALK, new AnimationProfile(0,11, 22f)},
                {CurrentAnim.WALKBACK, new AnimationProfile(18,29, -18f)},
                {CurrentAnim.IDLE, new AnimationProfile(12,15, 5f)},
                {CurrentAnim.FLY, new AnimationProfile(16,16, 0)},
                {CurrentAnim.FLY_THRUST, new AnimationProfile(17,17, 0)},
                {CurrentAnim.FALL, new AnimationProfile(16,16, 0)},
                {CurrentAnim.HURL, new AnimationProfile(16,16, 0)},
                {CurrentAnim.KNOCKED, new AnimationProfile(20,20, 0)},
                {CurrentAnim.ROLLING, new AnimationProfile(30,30, 0)},
                {CurrentAnim.PREP_JUMP, new AnimationProfile(31,31, 0)}
            }
            },{ EmoteCharacterType.protopuzz, new Dictionary<CurrentAnim, AnimationProfile>(){
                {CurrentAnim.WALK, new AnimationProfile(0,11, 23f)},
                {CurrentAnim.WALKBACK, new AnimationProfile(0,11, -16f)},
                {CurrentAnim.IDLE, new AnimationProfile(12,15, 5f)},
                {CurrentAnim.FLY, new AnimationProfile(9,9, 0)},
                {CurrentAnim.FLY_THRUST, new AnimationProfile(10,10, 0)},
                {CurrentAnim.FALL, new AnimationProfile(11,11, 0)},
                {CurrentAnim.HURL, new AnimationProfile(3,3, 0)},
                {CurrentAnim.KNOCKED, new AnimationProfile(2,2, 0)},
                {CurrentAnim.ROLLING, new AnimationProfile(16,16, 0)},
                {CurrentAnim.PREP_JUMP, new AnimationProfile(17,17, 0)}
            }
            },{ EmoteCharacterType.Meta_Mouze, new Dictionary<CurrentAnim, AnimationProfile>(){
                {CurrentAnim.WALK, new AnimationProfile(0,11, 22f)},
                {CurrentAnim.WALKBACK, new AnimationProfile(0,11, -17f)},
                {CurrentAnim.IDLE, new AnimationProfile(12,15, 5f)},
                {CurrentAnim.FLY, new AnimationProfile(2,2, 0)},
                {CurrentAnim.FLY_THRUST, new AnimationProfile(9,9, 0)},
                {CurrentAnim.FALL, new AnimationProfile(4,4, 0)},
                {CurrentAnim.HURL, new AnimationProfile(10,10, 0)},
                {CurrentAnim.KNOCKED, new AnimationProfile(8,8, 0)},
                {CurrentAnim.ROLLING, new AnimationProfile(16,16, 0)},
                {CurrentAnim.PREP_JUMP, new AnimationProfile(17,17, 0)}
            }
            }
        };



        /// <summary>
        /// The length of each character's array is one more than the highest frame number in that
        /// character's tankAnimProfiles entry. Baaz tops out at PREP_JUMP 17 and has 18 entries,
        /// ducksworth at 29 with 30 entries, and Buck_Royale at 31 with 32 entries. In every array,
        /// the (0,0) entry sits at the index of that character's ROLLING frame (16, 28 or 30), and
        /// the last entry sits at its PREP_JUMP frame. Adding frames to a profile means growing the
        /// matching array here.
        /// </summary>
        public static Dictionary<EmoteCharacterType, Vector2[]> GunBobOffsets = new Dictionary<EmoteCharacterType, Vector2[]>()
        {
            { EmoteCharacterType.Baaz, new Vector2[18] { new Vector2(16.75f, 13.5f), new Vector2(17,14), new Vector2(16.75f, 13.5f), new Vector2(16.5f, 13f), new Vector2(16f,12.5f), new Vector2(15.5f, 13f), new Vector2(15,13.5f), new Vector2(14.5f, 14), new Vector2(15, 13.5f), new Vector2(15.5f, 13), new Vector2(16, 12.5f), new Vector2(16.5f, 13), new Vector2 (14,13), new Vector2(14.5f, 13.5f), new Vector2(15, 13.5f), new Vector2(14.5f, 13), new Vector2(0,0), new Vector2(14, 15)} },
            { EmoteCharacterType.Dr_Oinkz, new Vector2[18] { new Vector2(13,15.5f), new Vector2(12.5f,16), new Vector2(13,15.5f), new Vector2(13.5f, 15), new Vector2(14,14.5f), new Vector2(14.5f, 15), new Vector2(14.75f, 15.5f), new Vector2(15, 16), new Vector2(14.75f, 15.5f), new Vector2(14.5f, 15), new Vector2(14, 14.5f), new Vector2(13.5f, 15), new Vector2 (15,16), new Vector2(15.5f,16.5f), new Vector2(16,16.5f), new Vector2(15.5f, 16), new Vector2(0,0), new Vector2(15, 18)} },
            { EmoteCharacterType.ducksworth,  new Vector2[30] { new Vector2(15.75f, 14.5f), new Vector2(16, 15), new Vector2(15.75f, 14.5f), new Vector2(15.5f, 14), new Vector2(15, 13.5f), new Vector2(14.5f, 14), new Vector2(14,14.5f), new Vector2(13.5f, 15), new Vector2(14, 14.5f), new Vector2(14.5f, 14), new Vector2(15, 13.5f), new Vector2(16.5f, 14), new Vector2 (14,16), new Vector2(14, 15), new Vector2(13,15), new Vector2(13, 16), new Vector2(15.25f, 15), new Vector2(15.5f, 15), new Vector2(15.25f, 15), new Vector2(15, 15), new Vector2(14.75f, 15), new Vector2(14.5f, 15), new Vector2(14.25f, 15), new Vector2(14, 15), new Vector2(14.25f, 15), new Vector2(14.5f, 15), new Vector2(14.75f, 15), new Vector2(15, 15), new Vector2(0,0), new Vector2(14, 18)} },
            { EmoteCharacterType.protopuzz, new Vector2[18] { new Vector2(16.75f, 15.5f), new Vector2(17, 16), new Vector2(16.75f, 15.5f), new Vector2(16.5f, 15), new Vector2(16, 14.5f), new Vector2(15.5f, 15), new Vector2(15,15.5f), new Vector2(14.5f, 16), new Vector2(15, 15.5f), new Vector2(15.5f, 15), new Vector2(16, 14.5f), new Vector2(16.5f, 15), new Vector2 (14,16), new Vector2(14, 15), new Vector2(13f, 15), new Vector2(13, 16), new Vector2(0,0), new Vector2(14, 18)} },
            { EmoteCharacterType.Meta_Mouze,  new Vector2[18] { new Vector2(16, 16), new Vector2(17,17), new Vector2(16, 16), new Vector2(16, 15), new Vector2(16,15), new Vector2(15, 16), new Vector2(15,16), new Vector2(14, 17), new Vector2(15, 16), new Vector2(15, 15), new Vector2(16, 15), new Vector2(16, 16), new Vector2 (14,16), new Vector2(14, 15), new Vector2(13,15), new Vector2(13, 16), new Vector2(0,0), new Vector2(14, 18)} },
            { EmoteCharacterType.Buck_Royale,  new Vector2[32] { new Vector2(14, 15.5f), new Vector2(13.5f, 16), new Vector2(14, 15.5f), new Vector2(14.5f, 15), new Vector2(15, 14.5f), new Vector2(16.5f, 15), new Vector2(15.75f, 15.5f), new Vector2(16, 16), new Vector2(15.75f, 15.5f), new Vector2(15.5f, 15), new Vector2(15, 14.5f), new Vector2(14.5f, 15), new Vector2 (14,16), new Vector2(14, 15), new Vector2(13, 15), new Vector2(13, 16), new Vector2(15.5f, 15), new Vector2(15, 14.5f), new Vector2(14, 15.5f), new Vector2(13.5f, 16), new Vector2(14, 15.5f), new Vector2(14.5f, 15), new Vector2(15, 14.5f), new Vector2(16.5f, 15), new Vector2(15.75f, 15.5f), new Vector2(16, 16), new Vector2(15.75f, 15.5f), new Vector2(15.5f, 15), new Vector2(15, 14.5f), new Vector2(14.5f, 15), new Vector2(0,0), new Vector2(14, 18)} }
        };


        /// <summary>
        /// Tuple compares by value, so a new Tuple built from the same character and animation
        /// finds its entry. Only KNOCKED pairs are present, so any other pair is missing and the
        /// indexer would throw KeyNotFoundException. Dr_Oinkz is stored with an explicit 0.
        /// </summary>
        public static readonly Dictionary<Tuple<EmoteCharacterType,CurrentAnim>, float> emoteAnimProfileRotationOffset = new Dictionary<Tuple<EmoteCharacterType, CurrentAnim>, float>()
        {
            { new Tuple<EmoteCharacterType,CurrentAnim>(EmoteCharacterType.Baaz,CurrentAnim.KNOCKED), -0.3f},
            { new Tuple<EmoteCharacterType,CurrentAnim>(EmoteCharacterType.Buck_Royale,CurrentAnim.KNOCKED), -0.3f},
            { new Tuple<EmoteCharacterType,CurrentAnim>(EmoteCharacterType.Meta_Mouze,CurrentAnim.KNOCKED), -0.3f},
            { new Tuple<EmoteCharacterType,CurrentAnim>(EmoteCharacterType.protopuzz,CurrentAnim.KNOCKED), -0.4f},
            { new Tuple<EmoteCharacterType,CurrentAnim>(EmoteCharacterType.Dr_Oinkz,CurrentAnim.KNOCKED), 0},
            { new Tuple<EmoteCharacterType,CurrentAnim>(EmoteCharacterType.ducksworth,CurrentAnim.KNOCKED), -0.3f}
        };

        ///////////END_TANK

        // Tank AI //
        public const int AimDivisions = 40; // This must be an even number
        /// <summary>
        /// The _TimesTwo fields are separate literals equal to twice AiMovementSightWidth and
        /// AiMovementSightHeight (3 × 2 = 6), so changing one value does not update its partner.
        /// </summary>
        public const int AiMovementSightWidth = 3;
        public const int AiMovementSightHeight = 3;
        public const int AiMovementSightWidth_TimesTwo = 6;
        public const int AiMovementSightHeight_TimesTwo = 6;
        public const float ChanceOfBombingRaid = 77;

        // Controller vibration
        public const float VibrationOfSmallDirectHit = 0.7f;
        /// <summary>
        /// Each VibrationOf value pairs with the VibrationLengthOf value of the same name.
        /// Strengths in this group run from 0.18 for the shield up to 1.0 for the nuke.
        /// </summary>
        public const float VibrationLengthOfSmallDirectHit = 0.2f;

        /// <summary>
        /// The direct-hit strengths and lengths rise together: small is 0.7/0.2, smallish 0.8/0.3
        /// and medium 0.9/0.4.
        /// </summary>
        public const float VibrationOfSmallishDirectHit = 0.8f;
        public const float VibrationLengthOfSmallishDirectHit = 0.3f;

        public const float VibrationOfMediumDirectHit = 0.9f;
        public const float VibrationLengthOfMediumDirectHit = 0.4f;

        public const float VibrationOfGotBounced = 0.825f;
        public const float VibrationLengthOfGotBounced = 0.3f;
        
        public const float VibrationOfPlaneFucked = 0.9f;
        public const float VibrationLengthOfPlaneFucked = 0.45f;
        
        /// <summary>
        /// The nuke has the only full strength of 1.0 and the longest length in the group, at 2.
        /// </summary>
        public const float VibrationOfNuke = 1.0f;
        public const float VibrationLengthOfNuke = 2f;

        
        public const float VibrationOfFiring = 0.5f;
        public const float VibrationLengthOfFiring = 0.26f;
        
        public const float VibrationOfJetpackCollision = 0.32f;
        public const float VibrationLengthOfJetpackCollision = 0.2f;

        
        public const float VibrationOfFiringNuke = 0.85f;
        public const float VibrationLengthOfFiringNuke = 0.26f;

        
        public const float VibrationOfShield = 0.18f;
        public const float VibrationLengthOfShield = 0.7f;

        
        public const float VibrationOfHop = 0.42f;
        public const float VibrationLengthOfHop = 0.22f;

        
        public const float VibrationOfJump = 0.65f;
        public const float VibrationLengthOfJump = 0.25f;

        /// <summary>
        /// Start hurling is weak at 0.25 but long at 1.5, unlike the short bursts around it.
        /// </summary>
        public const float VibrationOfStartHurling = 0.25f;
        public const float VibrationLengthOfStartHurling = 1.5f;
        
        public const float VibrationOfEMP = 0.2f;
        public const float VibrationLengthOfEMP = 0.8f;
        
        /// <summary>
        /// The sonic wave start is 0.28/0.6, milder and shorter than the all-tanks pair of
        /// 0.65/0.92 below.
        /// </summary>
        public const float VibrationOfSonicWaveStart = 0.28f;
        public const float VibrationLengthOfSonicWaveStart = 0.6f;
        
        public const float VibrationOfSonicWaveAllTanks = 0.65f;
        public const float VibrationLengthOfSonicWaveAllTanks = 0.92f;

        
        public const float VibrationOfPickupCrate = 0.4f;
        public const float VibrationLengthOfPickupCrate = 0.235f;

        // Landscape

        public static int StdNormCalcWidth = 16; // How many extra pixels either side of a topPointpair are considered when calculating the std hence calculating the final normal

        /// Landscape gem overlay controls
        public static int finaliseCratersEvery = 1;
        
        ///<summary>Settings for music/landscape matching </summary>
        public static readonly int[] musicLandscapeCounts = { 3, 3, 4, 3, 4 };

        // Height control
        public const double ChanceofPreset = 0.25;
        /// <summary>
        /// The upper limit of 900 equals RENDER_AREA_Y, and the lower limit is 230. Keep the lower
        /// limit below the upper one.
        /// </summary>
        public const int upperLimitOnHeight = 900;
        public const int lowerLimitOnHeight = 230;

        // Features number control
        public const int LevelCount = 5;
        /// <summary>
        /// LevelCount of 5 matches the five rows of featureChances and the five entries of
        /// musicLandscapeCounts. FeatureCount of 6 matches the six columns of featureChances.
        /// </summary>
        public const int FeatureCount = 6;
        public const int LandscapeSmoothing = 10;

        /// <summary>
        /// FeatureSteepnessAllowed is static rather than const, so unlike its neighbours it can be
        /// changed at run time.
        /// </summary>
        public static int FeatureSteepnessAllowed = 8;
        /// <summary>
        /// NumberOfCustomLevels is 74, the same as the number of entries in PremadeIsCavern.
        /// </summary>
        public const int NumberOfCustomLevels = 74;

        /// <summary>
        /// GroundRocksY of 888 is 12 below RENDER_AREA_Y of 900, and it is the 888 that the
        /// despeckle summaries below refer to.
        /// </summary>
        public const int GroundRocksY = 888;

        // Landscape normal cache
        public const int LandscapeNormalCacheDivisions = 2;
        /// <summary>
        /// The normal cache uses 2 divisions, while the height cache uses 1 along X and 2 along Y.
        /// </summary>
        public const int LandscapeHeightCacheDivisionsX = 1;
        public const int LandscapeHeightCacheDivisionsY = 2;

        ///<summary>Controls how often we recalc the 888 rocks </summary>
        public const int DespeckleDivSize = 2000;
        ///<summary>Controls how often 888 is allowed to update when tanks hit </summary>
        public const int DespeckleDivUpdates = 40;
        /// <summary>
        /// This is a 5 by 6 grid with rows in the order of the landscape comments and columns in
        /// the order of the header comment. The rows do not sum to a common total (Hilly 203,
        /// Barren 200, Snowy 103, Wild west 94, Rock 83), and the Hilly row's Snowy entry alone is
        /// 120.
        /// </summary>
        public static readonly int[,] featureChances =
        {
            //Hills,  Hovels,  Mounts, Snowy, Hmmcks,Roads 
            {18,15,15,120,20,15}, // Hilly
            {10,30,25,35,50,50}, // Barren
            {14,12,24,26,8,19}, // Snowy
            {10,12,24,26,8,14}, // Wild west
            {10,20,12,25,10,6}}; // Rock


        /// <summary>
        /// The second despeckle size of 0.004 is twice the first, 0.002.
        /// </summary>
        public const float despecklePixelSize = .002f;      // As a percentage of the landscape
        public const float despecklePixelSize2 = .004f;      // As a percentage of the landscape

        /// <summary>
        /// There are 74 entries, 14 of them true, and the first true is at index 3. An index from
        /// 74 upward is outside the array.
        /// </summary>
        public static bool[] PremadeIsCavern = { false, false, false, true, 
              false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false,
              false, false, false, false, false, false, false, true, false, true, false, true, false, false, false, false, false, true, false, true, true, false, false,
              true, false, false, false, true, false, false, false, true, true, false, false, false, false, false, false, false, false, false, true, false, false, false, false, false, false, false, 
              true, false, false, true};


        ////// PROJECTILES
        public const float MoneyForHit = 10.0f;
        /// <summary>
        /// Rewards rise from 10 for a hit to 20 for a kill to 30 for a crate. MoneyForWinRound
        /// below is an int of 25 rather than a float.
        /// </summary>
        public const float MoneyForKill = 20.0f;
        public const float MoneyForCrate = 30.0f;
        
        ////// CRATES

        public const float SURV_AMOUNT = 10.0f;
        public const int SURV_TIMEBETWEEN = 20;

        ////// Gameplay
        public const int MoneyForWinRound = 25;
        /// <summary>
        /// Crate health is 80 and crate energy is 100, and the energy amount equals
        /// EnergyChargeMax.
        /// </summary>
        public const float CRATE_HEALTH_AMOUNT = 80.0f;
        public const float CRATE_ENERGY_AMOUNT = 100.0f;
        /// <summary>
        /// The CHANCE_OF_ values are doubles between 0 and 1 (0.75 and 0.58), whereas
        /// ChanceOfBombingRaid is a float of 77.
        /// </summary>
        public const double CHANCE_OF_DISADVANTAGED_CRATE_TARGET = 0.75;
        public const double CHANCE_OF_SKY_DROP = 0.58;
        public const float TimeToOptInToReplay = 4.05f;
        /// <summary>
        /// The sting starts at 7.2 and ends at 4.1, and both are below LevelRoundStartTime of 7.5.
        /// </summary>
        public const float LevelRoundStartTime = 7.5f;
        public const float LevelStingEndTime = 4.1f;
        public const float LevelStingStartTime = 7.2f;
        public const float LevelStingSpeed = 12.5f;
        public const float LevelStartNukeFlashTimer = 5.2f;
        public const float LevelRoundStartSpeedModifier = 1.5f;
        public const float StartFlashTimer = 2.6f;
        public const float NukeFlashTimer = 5f;
        public const float TransitionTimer = 1.3f; // For fading out
        public const float PlaneWarningTime = 4.1f;
        public const float RoundEndWinnerTextWeight = .5f;

        ///<Summary>
        /// Debug b00lz (These are used for test)
        /// </summary
        public const bool NetworkDebug = false;
        /// <summary>
        /// Every switch from here down is a const bool. Any branch that tests one is fixed when the
        /// code is built, and each value is copied into every place that reads it, so flipping a
        /// switch needs a rebuild.
        /// </summary>
        public const bool lobbyDebug = false;

        public const bool disablePlane = false;
        public const bool disableCrates = false;
        public const bool replayDebugging = false;

        public const bool EnableDebugControls = false;

        public const bool ShowCollisionMapDebug = false;


        public const bool DisableBloom = false;
        public const bool DisableVibration = false;
        

        public const bool DisableGpadDisconnectPause = false;


        public const bool DisableLandscapeDespeckle = false;
        public const bool DisableLandscapeAntialiasing = false;
        public const bool EnableScreenshots = false;
        




        // Quickstart
        public const bool SkipIntro = false;
        public const bool Quickstart = false;
        //If quickstart is true - these params will be set

        public const bool QSTART_AIS = false;
        //number of tanks when starting
        public const int QSTART_NUMTANKS = 4;

        public const bool QSTART_FIRSTLEVCAVERN = false;
        public const LandscapeType QSTART_LANDSCAPETYPE = LandscapeType.WildWest;
        public const int QSTART_MUSICNUM = 3;
        /// <summary>
        /// -1 lies outside the 0 to 73 index range of PremadeIsCavern.
        /// </summary>
        public const int QSTART_PRESET_LEVEL_NUM = -1;
        public const PlaneType QSTART_PLANETYPE = PlaneType.FREQUENT_FLYER;
        public const Collectables QSTART_CRATETYPE = Collectables.NORMAL;
        public const GameState StartingState = GameState.startScreen; 
        public const Gamemode startingGameMode = Gamemode.Skirmish;
        public const bool doSignIn = false;
// Cheats
        public const int AutoMagicallyAddAINum = 0;
        /// <summary>
        /// All of the cheat switches are false, and AutoMagicallyAddAINum above them is 0.
        /// </summary>
        public const bool SuperFastFiring = false;
        public const bool LotsOfMoney = false;
        public const bool LotsOfEnergy = false;
        public const bool LotsOfAmmo = false;
        public const bool SomeAmmo = false;
        public const bool InfiniteHealth = false;

        public const bool NoMenuMusic = false;
        public const bool NoGameMusic = false;
        
        
        




        /// <summary>
        /// Debug controls
        /// </summary>
        public const bool ShowBoundingBoxes = false;
        public const bool minePushDebugging = false;
        public const bool ShowCheckersAndState = false;
        public const bool ShowTankAdvWeights = false;


        public const bool ShowNetworkSmoothing = false;
        public const bool DoNetworkAutoKick = false;
        public const bool ShowAIStuff = false;


        public const bool hideHud = false;
        public const bool hideTankArrows = false;
        public const bool hidePlaneWarning = false;
        public const bool oldTankMode = false;

        public const bool DebugProjectilesActive = false;
        public const bool DebugOffScreenLandheights = false;
        public const bool DebugPlaneHeight = false;

        public const bool DisableParticles = false;
        public const bool DebugTankMoney = false;
        public const bool DebugAllowKeyboardControl = false;
        


        ///<Summary>
        /// This controls aspect ratio
        /// </summary
        public const int RENDER_AREA_X = 1600;
        /// <summary>
        /// 1600 by 900 reduces to 16:9, and changing either value changes that ratio. The 900 here
        /// also matches upperLimitOnHeight.
        /// </summary>
        public const int RENDER_AREA_Y = 900;
    }
}
