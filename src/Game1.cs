using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using System.Collections;
using RoboCritters.Menu;
using System.Xml;
using RoboCritters.Particles;
using RoboCritters.BugReporting;
using Steamworks;
using log4net;

namespace RoboCritters
{
	/// <summary>
	/// This is the main game; it houses the entire game!
	/// </summary>
	public partial class Game1 : Game
	{
		public const String CONTENT_ROOT = "Content";
		public const int RENDER_AREA_X = 1600;
		public const int RENDER_AREA_Y = 900;
		private const int overlayTextboxWidth = 450;
		private const int overlayTextboxHeight = 250;

		/// <summary>
		/// Setting this also reconfigures the running game through theGame, so it must not be set
		/// before the Game1 constructor has run.
		/// </summary>
		public static PlaneType ThePlaneType
		{
			get { return planeType; }
			set
			{
				planeType = value;
				theGame.setupPlaneType(value);
			}
		}

		/// <summary>
		/// Like ThePlaneType, setting this calls theGame.setupCollectablesRate, so theGame must
		/// already exist.
		/// </summary>
		public static Collectables CollectablesRate
		{
			get { return collectables; }
			set
			{
				collectables = value;
				theGame.setupCollectablesRate(value);
			}
		}

		private string overlayHead = "";

		private List<String> overlayMesssage = new List<string>();

		private bool showOverlayMessage = false;
		private Dictionary<Gamemode, Texture2D> gamemodeScreens;

		public static bool[] colorsBeingUsed;
		public static Game1 theGame;
		public static GameTime gameTime;
		BloomComponent bloom;
		private int bloomSettingsIndex = 0;
		public static Random random;
		/// <summary>
		/// Six blur buffers, one more than the four players. Any code indexing into this array must
		/// stay within 0 to 5.
		/// </summary>
		private MotionBlur[] moBlur = new MotionBlur[6];
		private bool updated = false;
		public static RenderTarget2D defaultRenderTarget;

		public Color videoGrayOverlayColor = new Color(105, 105, 105, 140);
		public Color areYouSureGrayOverlayColor = new Color(27, 27, 27, 190);

		// Weightings for lottery dictionary
		public static Dictionary<TankSprite, float> lotteryWeapWeightTots;

		// Effect Timer intervals. (in seconds)
		public const float INTEREST_PROJECTILE_TANK_INDIRECT = 0.35f;

		/// <summary>
		/// Effect timer intervals in seconds, as noted above. Bigger events such as a dead tank at
		/// 0.7 hold for longer than minor ones such as a crate being destroyed at 0.35.
		/// </summary>
		public const float INTEREST_PROJECTILE_TANK = 0.65f;
		public const float INTEREST_PLANE_TANK = 0.65f;
		public const float INTEREST_SHIELD_HURLING_TANK = 0.65f;
		public const float INTEREST_PLANE_DEATH = 0.5f;
		public const float INTEREST_PLANE_FALL = 0.45f;
		public const float INTEREST_NEAR_MISS_MOD = 0.6f;
		public const float INTEREST_SHIELD = 0.55f;
		public const float INTEREST_SHIELD_NUKE = 0.6f;
		public const float INTEREST_CRATE_DESTROY = 0.35f;
		public const float INTEREST_NUKE_EXPLODE = 0.6f;
		public const float INTEREST_PROJECTILE_PROJECTILE = 0.65f;
		public const float INTEREST_DEAD_TANK = 0.7f;
		public const float INTEREST_HURLING_TANK_START = 0.65f;
		public const float INTEREST_EMP = 0.45f;
		public const float INTEREST_SHOCKWAVE = 0.65f;
		// Replay Mode
		public static int replayRandomSeed = 0;
		public static GameTime replayFirstGameTime;

		int replayStingCurPosBeforeGame;
		int replayStingCurPosAfterGame;

		private Vector2 roundEffectPos = Vector2.Zero;

		public static GameState gameState;
		private StartScreenChoice startScreenChoice = 0;
		private bool stingPlayed;

		private Dictionary<LandscapeType, String> replayPreviousTrack = new Dictionary<LandscapeType, String>();
		private Dictionary<LandscapeType, String> replayPreviousTrackAfterGame = new Dictionary<LandscapeType, String>();
		private bool replayPlayerControlled = true;
		private bool replayOptedIn;
		private List<TankSprite> replaySkipVotes = new List<TankSprite>();
		private Dictionary<TankSprite, int> replayOptInVotes = new Dictionary<TankSprite, int>();
		/// <summary>
		/// Timer arguments appear to be duration in seconds, a flag and a callback. This one gives
		/// a 1 second countdown for the replay skip.
		/// </summary>
		private Timer skipReplayCountdownTimer = new Timer(1, false, null);

		public GraphicsDeviceManager graphics;
		public ContentManager content;
		public ContentManager content_thread;

		// Thread variables
		public static Thread ContentLoadThread;
		public static Thread InitThread;
		private bool loadContentThreadComplete = false;

		public SpriteBatch spriteBatch;
		private Rectangle screenSize;

		private bool draw = false;

		// Shaders
		public static Effect AlphaShader;

		// Fonts
		public static SpriteFont cartoonFONT;

		#region Textures

		private bool logoDone = false;

		// Video
		Video bigNukeVideo, smallNukeVideo, logo;

		Effect NukeVideoEffect;

		Texture2D videoTexture;

		public VideoPlayer VidPlayer = new VideoPlayer();
		public Vector2 NukePos = Vector2.Zero;

		Texture2D countdownPIC;
		Texture2D shopscreenPIC;

		Texture2D redx, rockPIC, noSign;

		public static Texture2D sheep, pig, cat, mouse, duck, rabbit;

		public static Texture2D icon_red, icon_orange, icon_green;

		Texture2D mainMenuBgPIC, mainMenuBgPIC2, mainMenuSunPIC, mainMenuSunHazePIC, mainMenuSunHaze2PIC;
		Texture2D hostRect;
		public static Texture2D tankCheckSpotsPIC;

		public static Texture2D boundCircle, boundSquare;

		Texture2D sonicWavePIC, sonicWavePIC2;

		//Main Menu Backgrounds
		Texture2D roundSquare, roundDiagBox, bolt, noise;

		public static Texture2D turret2;

		Texture2D startScreenTitlePIC;
		public static Texture2D jumpAimBack;
		Texture2D controllersPIC;
		Texture2D computerIcon, playerIcon, lockIcons;
		public static Texture2D turretPIC, arrowPIC2, arrowAddPIC2, arrowOutlinePIC, missileLinePic;

		Texture2D hudBarPIC, hudBarEndPIC, hudBackPIC, hudBack2PIC, hudBallsPIC, hudBalls2PIC, hudShadePIC, hudAddPIC, ammoDivPic, ammoDivAddPic;
		public static Texture2D fuelBackPIC, fuelFrontPIC, fuelEndPIC;

		public Texture2D iconMervPIC, iconNukePIC, iconMinePIC, iconMineTopPIC, iconMineBasePIC, iconBombPIC, iconLargeBombPIC, iconMissilePIC, iconQuesMarkPIC, iconShopPIC, iconShufflePIC;
		Texture2D bolt1PIC, bolt2PIC, buttonAPIC, buttonXPIC, buttonBPIC, buttonYPIC, buttonLeftTriggerPIC, buttonRightTriggerPIC, buttonLeftBumperPIC, buttonRightBumperPIC, buttonDpad;

		Texture2D lobbyArrows, frame;
		Texture2D buttonStartPIC, buttonStartPIC2;
		Texture2D buttonBackPIC;
		Texture2D thumbStickLPIC, thumbStickRPIC;

		Texture2D planePIC;
		public static Texture2D planePropPIC;

		Texture2D smokePIC;
		Texture2D smallParticlePIC;
		Texture2D cloudPIC;
		Texture2D mistPIC;
		Texture2D snowPIC;

		public static Texture2D crate_health, crate_weapon, crate_energy, crate_money;

		public static Texture2D portalAnim;

		public static Texture2D bombPIC, missilePIC, nukePIC, minePIC, mineTopPIC, mineTopGlowPIC, mervPIC;
		public static Texture2D tank_mainTex, tank_rolling, tank_shield, tank_shieldAdd, tank_rabbitEars;
		public static Texture2D flamePIC;

		Texture2D fireRingsPIC, nukeFlashPIC;

		Texture2D deathIconPIC, menuChooserPIC, levelGenBackgroundPIC, levelGenBackgroundAddPIC;
		public Texture2D jetPackPIC;
		Texture2D borderPIC;

		public Texture2D menuArrow;
		public static Texture2D specialHighlightPIC, specialHighlight2PIC;
		Texture2D tickBox, tick;
		public static Texture2D emoteSpeechBubble, emoteGrrTex, emoteScaredTex, emoteLaughTex;
		Texture2D exclamation;

		Texture2D pointyBitPIC;

		public static Texture2D warpInnerPIC, warpInnerShadePIC, warpOuterPic, warpOuterShadePic, warpHalo1Pic, warpHalo2Pic;
		public static Texture2D noPicErr;

		Texture2D iconWhiteFrame;

		public static Texture2D tankBallsOnPIC, tankBallsOffPIC;

		#endregion Textures

		// Colision
		public static CollisionChecker collisionChecker;

		//level
		public Landscape landscape;
		private Vector2[] tankStartingPositions;

		// lists
		/// <summary>
		/// Represents an array containing all the tanks that are playing in the game. May contain any number of tanks between 2 and 4.
		/// </summary>
		public static TankSprite[] tanks;

		/// <summary>
		/// Represents a list containing all the bombs that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> bombs;

		/// <summary>
		/// Represents a list containing all the largeBombs that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> largeBombs;

		/// <summary>
		/// Represents a list containing all the missiles that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> missiles;

		/// <summary>
		/// Represents a list containing all the nukes that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> nukes;

		/// <summary>
		/// Represents a list containing all the mervs that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> mervs;

		/// <summary>
		/// Represents a list containing all the mines that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> mines;

		/// <summary>
		/// Ingame representation of the bomber to drop payloads.
		/// </summary>
		public static Plane plane;

		/// <summary>
		/// Represents a list containing all the crates that are ingame. May contain any number of objects.
		/// </summary>
		public List<Sprite> crates;

		/// <summary>
		/// A list containing all the objects to be deleted when the atomic method exits.
		/// </summary>
		public static List<Sprite> deleteList;

		/// <summary>
		/// A list containing all the objects to be added when the atomic method exits.
		/// </summary>
		public static List<Sprite> addList;

		/// <summary>
		/// Represents a list containing all the smokeParticles that are ingame. May contain any number of objects.
		/// </summary>
		public static List<SmokeParticle> smokeParticles;

		/// <summary>
		/// Represents a list containing all the smallParticles that are ingame. May contain any number of objects.
		/// </summary>
		public static List<SmallParticle> smallParticles;

		/// <summary>
		/// Represents a list containing all the EMP's that are ingame. May contain any number of objects.
		/// </summary>
		public static List<EMP> EMPs;

		public static List<SonicWave> SonicWaves;

		private List<ParticleSystem> particleSystems = new List<ParticleSystem>();

		/// <summary>
		/// List of all the tiny explosion style explosions that are displayed ingame. May contain any number of objects.
		/// </summary>
		private List<AnimatedSprite> tinyExplosions;

		/// <summary>
		/// List of all the small explosion style explosions that are displayed ingame. May contain any number of objects.
		/// </summary>
		private List<AnimatedSprite> smallExplosions;

		/// <summary>
		/// List of all the smallish explosion style explosions that are displayed ingame. May contain any number of objects.
		/// </summary>
		private List<AnimatedSprite> smallishExplosions;

		/// <summary>
		/// List of all the medium explosion style explosions that are displayed ingame. May contain any number of objects.
		/// </summary>
		private List<AnimatedSprite> mediumExplosions;

		/// <summary>
		/// List of all the large explosion style explosions that are displayed ingame. May contain any number of objects.
		/// </summary>
		private List<AnimatedSprite> largeExplosions;

		/// <summary>
		/// List of all the fire rings that are displayed ingame. May contain any number of objects.
		/// </summary>
		private static List<FireRingSprite> fireRings;

		// variables
		private int freeSmallParticlePointer = 0;

		//custom types
		public Cloud[] clouds;
		private Mist[] mist;
		private Snow[] snow;

		#region MENUS

		Timer titleAppearanceTimer;
		Timer companyLogoTimer;
		Timer titleOptionsTimer;
		public Timer shopScreenTimer, shopScreenTimer2, levScrnNonWinLoadTimer;
		private Timer shopScreenFinishedTimer;
		private Timer nukeFlashTimer;
		Timer survivalMoneyTimer;
		Timer timeBetweenCrates;

		/// <summary>
		/// Number of seconds to delay before starting network setup screens
		/// </summary>
		public Timer networkSetupScreensTmr;

		public static NameEntryObject[] nameEntryObjects;
		private bool startGameNukeFlash = false;
		private bool nukeFlashActive;
		public LevelType currentLevelType;

		public int currentlySelectedOption = 0;

		// Customise 'page' variables
		public int numberOfPlayers;

		public int numberOfRoundsPlayed = 0;
		private int winner;
		public int roundWinner;
		private int prevRoundWinner = -1;

		/// <summary>
		/// The amount of time since time elapsed between previous round ending and this round creation
		/// </summary>
		private float prevRoundBeginTimer = 0;

		/// <summary>
		/// This round start delay of 7.5 seconds is created once and shared by every round.
		/// </summary>
		public Timer roundBeginTimer = new Timer(7.5f, false, null);

		/// <summary>
		/// Slot 0 holds a placeholder gamer name and the other three start out open. This gives
		/// four entries to match the at most four tanks.
		/// </summary>
		private string[] loggedOnPlayers = { "SampleGamer0001", "Slot Open", "Slot Open", "Slot Open" };
		public Dictionary<string, Texture2D> signedGamerPics = new Dictionary<string, Texture2D>();
		private bool requestRandomise = false;

		public bool gameBegun = false;
		private bool gameUpdateDone = false;
		private int NUM_PER_PAGE = 7;

		public float startGameSyncTimer = 0;
		private bool isHost = true;
		public string playerThatLeftNetworkGame;
		/// <summary>
		/// A SineWave appears to take scale, amplitude and frequency, matching the grouped fields
		/// below. With a scale of 1 and an amplitude of 0.5, the value swings between about 0.5 and
		/// 1.5.
		/// </summary>
		public SineWave planeWarningSW = new SineWave(1f, 0.5f, 0.1f);
		public SineWave playerFlashersSW = new SineWave(1f, 0.5f, 0.141f);
		private float optionScale = 1f;
		private float amplitude = 0.1f;
		private float frequency = 0.125f;
		private float wangScale = 1f;
		private float wangAmplitude = 0.4f;
		private float wangFrequency = 0.03f;

		private float roundScale = 1;
		private float roundAmplitude = 0.05f;
		private float roundFrequency = 0.1f;

		private float warnScale = 0.35f;
		private float warnAmplitude = 0.35f;
		private float warnFrequency = 0.035f;

		public int lobbySelection;
		private int page;

		public static Thread lobbyThread;

		private float refresh_rotation = 0;
		private float refresh_transparency = 0;
		private int lobbyPosition = 0;
		private GamePadState[] aysGpadStates = new GamePadState[4];
		private GamePadState[] aysPrevGpadStates = new GamePadState[4];

		private float sineCount;

		private float wangSineCount;

		private float roundSineCount;

		private float warnSineCount;

		private PlayerIndex optScreenPIndex;

		private Texture2D transitionOld;
		public GameState transitionPrevState;
		private Timer transitionTimer = new Timer(1.3f, false, null);
		private bool pauseShowControls = false;
		private PlayerIndex mainMenuQuitter;
		private bool endingFlash = false;
		private float bombingRunChanceChangeSpeed = 0;
		private int bombingRunChancePrevious;
		private int shopScreenQuitter = -1;
		private int lobbyQuitter = -1;
		/// <summary>
		/// Starts at 23, which makes the first 23 of the 25 LevelNames entries count as completed.
		/// </summary>
		private int levelsCompleted = 23;

		/// <summary>
		/// The order of these names defines the level order that levelSelected and levelsCompleted
		/// index into. Inserting a name shifts every level that follows it.
		/// </summary>
		private string[] LevelNames = {"Terrain Traversal",
									"Target Range",
									"Right Tools For The Job",
									"Up and Over",
									"Fun With Missiles",
									"Death From Above",
									"The Big Bang",
									"Look Ma, I Can Fly!",
									"E1L1",
									"E1L12",
									"E1L13",
									"E1L14",
									"E1Boss",
									"E2L1",
									"E2L2",
									"E2L3",
									"E2L4",
									"E2Boss",
									"E3L1",
									"E3L2",
									"E3L3",
									"E3L4",
									"E3boss",
									"E4L1",
									"Last Boss" };

		private bool startScreenTitleFlash = true;
		private int totalLevels = 0;
		private int levelSelected;

		private Sprite startScreenTitle;
		private bool startScreenTitleIsActive;

		private float roundsChangeSpeed = 0;
		/// <summary>
		/// The previous value is seeded from the current option so that the first comparison does
		/// not register as a change.
		/// </summary>
		private int roundsPrevious = (int)GameVariables.NumberOfRoundsPerGame;
		int prevDeadTanksCount;
		int prevHurlingTanksCount;
		float waitOnPlayersAlpha = 0;
		public bool clientGamestartCommandRecieved;
		public float LevGenLoadAlpha = 0;
		float lobbyJoinAlpha;

		Vector2 overscanOffset = Vector2.Zero;

		public PlaneType shufPlaneType = PlaneType.NORMAL;

		private const float START_HOST_TIME = 3f;
		/// <summary>
		/// Derived from 400 / 652.5 ≈ 0.613, whose reciprocal is ≈ 1.631. The value actually stored
		/// is 1.8310547, so it does not simply equal the reciprocal given in the constructor
		/// comment.
		/// </summary>
		public static float ApproxScreenScale; // Approximate screen scale to go from 16:9 to 4:3 (?)

		public int clientGamestartCommandSeed = -1;
		private float joinHostGameTimer = START_HOST_TIME;
		private bool firstUpdateOfNameScreen = true;
		public Dictionary<int, LobbySprite> lobbySprites = new Dictionary<int, LobbySprite>();

		internal MenuOptionSet configMenu, gameOptionMenu, gameOptionMenuNetwork;

		#region Manual vars

		private RenderTarget2D[] manualPageTex;
		private Vector2[] manualPageSize;
		public bool manualDocStartLoad;
		private int currentManualPage;
		/// <summary>
		/// Starts at -1 so that it never equals a real page on the first render. This forces the
		/// first manual page to be drawn.
		/// </summary>
		private float displayedManualPage = -1;
		private bool optScreen_isMovingToNextScreen;
		private float updateLoops;
		private Dictionary<string, Texture2D> manualImages;
		public XmlDocument manualDoc;

		#endregion Manual vars

		float menuTime;
		Dictionary<XmlNode, Vector2> XmlNodePosCache = new Dictionary<XmlNode, Vector2>();
		Dictionary<XmlNode, Vector2> XmlNodeBoundsCache = new Dictionary<XmlNode, Vector2>();
		int ax = 0;
		bool startedPlayingNukeVideo;
		bool didRepositionNuke;
		float noiseAlpha;
		bool firstManualRender = true;
		float hazeCount;
		private float hazeAmplitude = 30;
		private float hazeFrequency = 0.075f;
		private int hazeDivision = 32;
		private int hazeBlockHeight;
		private int hazeBlockHeight2;


		#endregion MENUS

		Dictionary<LandscapeType, String> previousTrack = new Dictionary<LandscapeType, String>();

		private bool firstUpdate = true;
		private Color backgroundColor = Color.White;
		private Color rockBedColor = Color.White;
		private float lastPlayerLeftCountdownTimer = 2;

		private LandscapeType prevLandscapeType = LandscapeType.Cheesetastic;
		private int lastGeneratedSeed = -1;

		private int shopScreenSyncToken = -1;

		public Queue<LevelGenRequest> levelGenRequests;
		private Thread levelGenThread;
		private bool levGenIsAborting = false;
		private bool levGenSeedReceived = false;
		private bool levelIsInitialising = false;

		private float presetLevelChangeSpeed = 0;
		private int presetLevelPrevious = (int)GameVariables.PresetLevelNo;
		private float flatnessChangeSpeed;
		private float hillynessChangeSpeed;
		private int MINE_BUBBLE_SCREEN_BUFF = 8;

		bool changeFullScreenReleased;
		private bool allControllersDisconnected;
		private int screenShotCount;
		private bool screenshotTaken;
		private bool doneFirstBigNuke;

		public Game1()
		{
			// The static instance is set before anything else. The static ThePlaneType and
			// CollectablesRate setters call through theGame, so setting either of them before a
			// Game1 exists would throw NullReferenceException.
			theGame = this;

			graphics = new GraphicsDeviceManager(this);

			// Explicitly set profile to HiDef, to force equal system requirements across different hardware configurations.
			graphics.PreparingDeviceSettings += (object sender, PreparingDeviceSettingsEventArgs e) =>
			{
				// This handler runs every time device settings are prepared, not only the first
				// time. The HiDef profile is therefore reapplied on every device reset or mode
				// change.
				e.GraphicsDeviceInformation.GraphicsProfile = GraphicsProfile.HiDef;
			};

			// Initialise custom bloom post-processing component
			bloom = new BloomComponent(this);

			// Grabbing Steamworks init early (before DirectX) because it raises the game window
			// (when not in fullscreen mode) so that we can't search for it later in
			// method setupHasSomeoneUnplugged
			SteamNetworkEnvMgr.PreDirectX_SteamInit();

			// Components are updated and drawn in the order they are added, so bloom is registered
			// ahead of the gamer services component.
			Components.Add(bloom);
			Components.Add(new GamerServicesComponent(this));
			content = new ContentManager(Services);
			content.RootDirectory = CONTENT_ROOT;
			// A second ContentManager with the same root lets background threads load assets
			// without sharing the main manager's cache. Assets loaded through one manager are
			// unloaded and disposed separately from the other.
			content_thread = new ContentManager(Services);
			content_thread.RootDirectory = CONTENT_ROOT;

			// Assumes ratio of 16 : 9
			graphics.PreferredBackBufferWidth = RENDER_AREA_X;
			// 1600 x 900 is the fixed 16:9 render area that layout code refers to through
			// RENDER_AREA_X and RENDER_AREA_Y. The real window size can differ from this.
			graphics.PreferredBackBufferHeight = RENDER_AREA_Y;

			// Formula to work out this magic number:
			//		ApproxScreenScale * (400 / 652.5f) = 1 (assuming 652.5 csv var commonGUIelembounds is true)
			ApproxScreenScale = 1.8310547f;

			Logger.Info("Game initialised");

			// Both handlers are static and registered on the AppDomain. They stay attached for the
			// whole life of the process, independent of this Game1 instance.
			AppDomain.CurrentDomain.ProcessExit += OnProcessExitHandler;
			AppDomain.CurrentDomain.UnhandledException += UnexpectedErrorHandler;
		}

		/// <summary>
		/// Last-resort handler for any exception not caught elsewhere: it tries to send an error
		/// report, tells the player, then ends the process. Sending the report and fetching the
		/// extra apology text share one try block, so if sending fails the extra sentence is left
		/// out and the player still gets the basic message.
		/// </summary>
		private static void UnexpectedErrorHandler(object sender, UnhandledExceptionEventArgs args)
		{
			// The cast assumes the thrown object derives from Exception. A non-Exception object
			// would make this cast throw inside the handler itself.
			Exception e = (Exception)args.ExceptionObject;
			string response = "";

			try
			{
				BugUtils.sendErrorZip(e);
				response = " " + Translator.theTranslator.get(LangPhrase.ERROR_SORRY_XTRA);
			}
			catch (Exception) { }

			// This is a blocking Windows Forms dialog, so the process waits here until the player
			// dismisses it. Only after that does it exit.
			System.Windows.Forms.MessageBox.Show(
				Translator.theTranslator.get(LangPhrase.ERROR_SORRY) + response, Translator.theTranslator.get(LangPhrase.ERROR_CRASHHEADER));
			// Exits with code 0 even after a crash. ProcessExit handlers, such as
			// OnProcessExitHandler below, still run on this path.
			Environment.Exit(0);
		}

		/// <summary>
		/// Runs when the process is shutting down, including after Environment.Exit in the crash
		/// handler. Networking is disposed first, before the threads are aborted.
		/// </summary>
		private static void OnProcessExitHandler(object sender, EventArgs e)
		{
			// Tidy up networking
			NetworkMgr.DisposeNetworking();

			// Stop threads
			if (lobbyThread != null)
				requestStopLobbySearch = true;

			// The IsAlive check means a load thread that has already finished is left alone; a
			// running one becomes a background thread, which does not hold the process open.
			if (ContentLoadThread != null && ContentLoadThread.IsAlive)
				ContentLoadThread.IsBackground = true;
		}
	}
}
