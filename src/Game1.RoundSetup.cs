/*
 * Sets up each round. It rolls the landscape settings, prepares the game mode and each tank's
 * weapon stock, randomises the option menu and turns its choices into gameplay numbers, and sets
 * plane and crate rates. It also handles pausing and removes sprites that were queued for
 * deletion. All picks go through weightedRandom, so a fixed customSeed replays the same landscape
 * and mode rolls. startPlayingOnChosenLandscape records prevLandscapeType, which the next
 * randomiseLandscape call uses to avoid repeating a landscape. setupGamemode reads
 * numberOfRoundsPlayed to decide when lottery totals start over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;

namespace RoboCritters
{
	public partial class Game1 : Game
	{
		/// <summary>
		/// Picks the side from the larger velocity component. When X dominates, X &gt;= 0 gives
		/// Bottom and X &lt; 0 gives Top. Otherwise Y &gt;= 0 gives Left and Y &lt; 0 gives Right,
		/// so (3,-1) gives Bottom. A tie such as (2,2) takes the vertical branch and gives Left.
		/// </summary>
		private static Side getSideToFindClosest(Vector2 vel)
		{
			bool mostlyHorizontal = false;
			if (Math.Abs(vel.X) > Math.Abs(vel.Y))
			{
				mostlyHorizontal = true;
			}
			if (mostlyHorizontal)
			{
				if (vel.X >= 0f)
				{
					return Side.Bottom;
				}
				return Side.Top;
			}
			else
			{
				if (vel.Y >= 0f)
				{
					return Side.Left;
				}
				return Side.Right;
			}
		}

		/// <summary>
		/// Walks a square spiral out from startPoint and tests every cell with checkIsResult. The
		/// run lengths go 1,1,2,2,3,3… in the order Right (+X), Bottom (+Y), Left (-X), Top (-Y).
		/// From (5,5) it visits (5,5), then (6,5), then (6,6),(5,6), then (4,6),(4,5), and so on.
		/// </summary>
		public static Vector2 findClosestNonLandSpot(Point startPoint)
		{
			int firstFoundWidth = -1;
			Side findSide = Side.Right;
			int runLength = 1;
			int changeDirAt = 0;
			int currX = startPoint.X;
			int currY = startPoint.Y;
			// (-999,-999) means nothing has been found yet. The inner loops and the outer
			// condition all test for it.
			Vector2 result = new Vector2(-999f, -999f);
			do
			{
				int moveEnd = -1;
				// Counts the sides walked at the current run length. After every second side the
				// run grows by one, which makes the spiral widen.
				changeDirAt++;
				switch (findSide)
				{
				case Side.Right:
					moveEnd = currX + runLength;
					while (currX < moveEnd)
					{
						checkIsResult(1, ref firstFoundWidth, runLength, currX, currY, ref result);
						if (result.X != -999f || result.Y != -999f)
						{
							// The break leaves currX/currY on the accepted cell. The outer
							// do-while then stops because result is no longer the sentinel.
							break;
						}
						currX++;
					}
					findSide = Side.Bottom;
					break;
				case Side.Bottom:
					moveEnd = currY + runLength;
					while (currY < moveEnd)
					{
						checkIsResult(1, ref firstFoundWidth, runLength, currX, currY, ref result);
						if (result.X != -999f || result.Y != -999f)
						{
							break;
						}
						currY++;
					}
					findSide = Side.Left;
					break;
				case Side.Left:
					moveEnd = currX - runLength;
					while (currX > moveEnd)
					{
						checkIsResult(1, ref firstFoundWidth, runLength, currX, currY, ref result);
						if (result.X != -999f || result.Y != -999f)
						{
							break;
						}
						currX--;
					}
					findSide = Side.Top;
					break;
				case Side.Top:
					moveEnd = currY - runLength;
					while (currY > moveEnd)
					{
						checkIsResult(1, ref firstFoundWidth, runLength, currX, currY, ref result);
						if (result.X != -999f || result.Y != -999f)
						{
							break;
						}
						currY--;
					}
					findSide = Side.Right;
					break;
				}
				if (changeDirAt == 2)
				{
					runLength++;
					changeDirAt = 0;
				}
			}
			while (result.X == -999f && result.Y == -999f && runLength < 30);
			// Once the run length reaches 30 the search gives up, and the start point itself comes
			// back as the answer.
			if (runLength >= 30)
			{
				return new Vector2((float)startPoint.X, (float)startPoint.Y);
			}
			return result;
		}

		/// <summary>
		/// Only cells outside the landscape count. The first such cell records the run length at
		/// which it was met. A cell is accepted only once the run length is at least PADDING past
		/// that. With PADDING 1, a first free cell at run length 3 is not accepted, but any free
		/// cell met at run length 4 or more is.
		/// </summary>
		private static void checkIsResult(int PADDING, ref int firstFoundWidth, int numOfMoves, int x, int y, ref Vector2 result)
		{
			if (!Game1.isInsideLandscape(new Vector2((float)x, (float)y)))
			{
				if (firstFoundWidth == -1)
				{
					firstFoundWidth = numOfMoves;
				}
				if (numOfMoves - firstFoundWidth >= PADDING)
				{
					result = new Vector2((float)x, (float)y);
				}
			}
		}

		public void randomiseLandscape(bool isLevelGenScreen, int? customSeed = null)
		{
			// A caller-given seed makes every roll below repeatable. Without one, a seed is drawn
			// from the shared Game1.random.
			Random customRand = new Random((customSeed != null) ? customSeed.GetValueOrDefault() : Game1.random.Next());
			// Landscape type weights total 170, so type 0 comes up about 50/170 of the time and
			// types 3 and 4 about 25/170 each.
			List<KeyValuePair<int, int>> levTypeRat = new List<KeyValuePair<int, int>>();
			levTypeRat.Add(new KeyValuePair<int, int>(0, 50));
			levTypeRat.Add(new KeyValuePair<int, int>(2, 40));
			levTypeRat.Add(new KeyValuePair<int, int>(1, 30));
			levTypeRat.Add(new KeyValuePair<int, int>(4, 25));
			levTypeRat.Add(new KeyValuePair<int, int>(3, 25));
			do
			{
				GameVariables.landscapeType = (LandscapeType)this.weightedRandom(levTypeRat, customRand);
			}
			while (!isLevelGenScreen && GameVariables.landscapeType == this.prevLandscapeType);
			GameVariables.typeOfLevel = TypeOfLevel.Custom;
			if (customRand.NextDouble() < 0.25)
			{
				GameVariables.typeOfLevel = TypeOfLevel.Preset;
			}
			// Next(1,4) yields 1 to 3. Then one roll in eight replaces that with Lots.
			GameVariables.featureAmount = (AmountOfFeatures)customRand.Next(1, 4);
			if (customRand.Next(8) == 0)
			{
				GameVariables.featureAmount = AmountOfFeatures.Lots;
			}
			// Raising a uniform value to the fifth power pushes it toward 0. u^5 is below 0.25 for
			// u below about 0.758, so about 76% of rolls give 0, and 3 needs u of about 0.944 or
			// more.
			GameVariables.plateudness = (PlateudnessType)(int)(Math.Pow(customRand.NextDouble(), 5.0) * 4.0);
			// This mirrors the plateau roll by using 1 - u^5, so most rolls land at 3 and few at
			// 0.
			GameVariables.hillyness = (HillynessType)(int)((1.0 - Math.Pow(customRand.NextDouble(), 5.0)) * 4.0);
			if (GameVariables.typeOfLevel == TypeOfLevel.Custom)
			{
				this.convertLscapeSetupVars();
				int diff = 20;
				// The first max is only 20 above min. That always breaks the 170 gap rule below,
				// so the re-roll loop runs at least once.
				GameVariables.MinYofLandscape = customRand.Next(230, RENDER_AREA_Y - diff);
				GameVariables.MaxYofLandscape = GameVariables.MinYofLandscape + diff;
				// Re-rolls both bounds in [230, 899) until three things hold. Max must not be
				// below min, and the gap must be at least 170. Also min must be at least 268 or
				// max at least 468, because the loop repeats while both 568 - min > 300 and 568 -
				// max > 100.
				while (GameVariables.MaxYofLandscape < GameVariables.MinYofLandscape || Math.Abs(GameVariables.MaxYofLandscape - GameVariables.MinYofLandscape) < 170f || (568f - GameVariables.MinYofLandscape > 300f && 568f - GameVariables.MaxYofLandscape > 100f))
				{
					GameVariables.MaxYofLandscape = customRand.Next(230, 899);
					GameVariables.MinYofLandscape = customRand.Next(230, 899);
				}
			}
			else if (GameVariables.typeOfLevel == TypeOfLevel.Preset)
			{
				GameVariables.PresetLevelNo = (int)GameVariables.PresetLevelNo;
				bool survivalFlag = Game1.isCurrentlySurvivalMode();
				int existing = (int)GameVariables.PresetLevelNo;
				// Picks a preset level from 1 to 74 other than the current one. In survival mode
				// it also re-rolls while Landscape.isLevelCavern() reports true.
				do
				{
					GameVariables.PresetLevelNo = customRand.Next(1, 75);
				}
				while (existing == (int)GameVariables.PresetLevelNo || (survivalFlag && Landscape.isLevelCavern()));
				this.presetLevelPrevious = (int)GameVariables.PresetLevelNo;
			}
			this.setupLevelSelectEffects();
			// This is called again after the Custom branch, so it runs once more now that the
			// landscape Y bounds are set.
			this.convertLscapeSetupVars();
			this.requestRandomise = false;
		}

		private void setupGamemode(Gamemode gamemode, int? customSeed = null)
		{
			Random customRand = new Random((customSeed != null) ? customSeed.GetValueOrDefault() : Game1.random.Next());
			// On the first round of a game, every tank's lottery advantage total starts again at
			// 0.
			if (this.numberOfRoundsPlayed == 0)
			{
				Game1.lotteryWeapWeightTots = new Dictionary<TankSprite, float>();
				for (int i = 0; i < Game1.tanks.Length; i++)
				{
					Game1.lotteryWeapWeightTots[Game1.tanks[i]] = 0f;
				}
			}
			// Every stock is zeroed before the mode changes, so no count from the previous round
			// carries over into changeGameModeTo.
			for (int i = 0; i < Game1.tanks.Length; i++)
			{
				for (int j = 0; j < Game1.tanks[i].weaponsInStock.Length; j++)
				{
					Game1.tanks[i].weaponsInStock[j] = 0;
				}
			}
			bool actuallyPlayShuffle = false;
			if (gamemode == Gamemode.Shuffle)
			{
				actuallyPlayShuffle = true;
			}
			if (gamemode == Gamemode.Shuffle)
			{
				// Shuffle weights total 135, so mode 4 (weight 30) is the most likely and modes 1
				// and 12 (weight 5) the least.
				List<KeyValuePair<int, int>> gamemodes = new List<KeyValuePair<int, int>>();
				gamemodes.Add(new KeyValuePair<int, int>(1, 5));
				gamemodes.Add(new KeyValuePair<int, int>(3, 25));
				gamemodes.Add(new KeyValuePair<int, int>(8, 15));
				gamemodes.Add(new KeyValuePair<int, int>(2, 20));
				gamemodes.Add(new KeyValuePair<int, int>(7, 10));
				gamemodes.Add(new KeyValuePair<int, int>(4, 30));
				gamemodes.Add(new KeyValuePair<int, int>(6, 15));
				gamemodes.Add(new KeyValuePair<int, int>(10, 10));
				gamemodes.Add(new KeyValuePair<int, int>(12, 5));
				Gamemode chosenRandGameMode = (Gamemode)this.weightedRandom(gamemodes, customRand);
				// On entering a survival mode from a non-survival one, the current plane type is
				// saved. The branch below puts it back when a later shuffle leaves survival, so
				// the pre-survival plane type returns.
				if (chosenRandGameMode == Gamemode.Basic_Survival || chosenRandGameMode == Gamemode.Survival)
				{
					if (Game1.lastShuffledGameMode != Gamemode.Basic_Survival && Game1.lastShuffledGameMode != Gamemode.Survival)
					{
						this.shufPlaneType = Game1.ThePlaneType;
					}
				}
				if (this.numberOfRoundsPlayed > 0)
				{
					if (Game1.lastShuffledGameMode == Gamemode.Basic_Survival || Game1.lastShuffledGameMode == Gamemode.Survival)
					{
						if (chosenRandGameMode != Gamemode.Basic_Survival && chosenRandGameMode != Gamemode.Survival)
						{
							Game1.ThePlaneType = this.shufPlaneType;
						}
					}
				}
				this.changeGameModeTo(chosenRandGameMode, false);
			}
			else
			{
				this.changeGameModeTo(gamemode, false);
			}
			for (int k = 0; k < Game1.tanks.Length; k++)
			{
				for (int j = 0; j < Game1.tanks[k].weaponsInStock.Length; j++)
				{
					Game1.tanks[k].weaponsInStock[j] = GameConstants.InitialWeapons[j];
				}
			}
			if (Game1.gamemode == Gamemode.Lottery)
			{
				// Tanks are sorted by how much weapon advantage they have gathered so far, lowest
				// first.
				List<KeyValuePair<TankSprite, float>> tankWeaps = Game1.lotteryWeapWeightTots.ToList<KeyValuePair<TankSprite, float>>();
				tankWeaps.Sort((KeyValuePair<TankSprite, float> firstPair, KeyValuePair<TankSprite, float> nextPair) => firstPair.Value.CompareTo(nextPair.Value));
				for (int i = 0; i < Game1.tanks.Length; i++)
				{
					int tankWeapPosition = 0;
					// A tank's position is the number of tanks ranked ahead of it in that sorted
					// order. The tank with the least gathered advantage gets 0.
					for (int j = 0; j < tankWeaps.Count; j++)
					{
						if (tankWeaps[j].Key == Game1.tanks[i])
						{
							break;
						}
						if (Game1.tanks.Contains(tankWeaps[j].Key))
						{
							tankWeapPosition++;
						}
					}
					bool doReduct = this.numberOfRoundsPlayed > 0;
					int[] nextTwoWeaps = this.chooseLotteryWeaps(tankWeapPosition, doReduct, customRand);
					for (int k = 0; k < Game1.tanks[i].weaponsInStock.Length; k++)
					{
						Game1.tanks[i].weaponsInStock[k] = 0;
					}
					// Each of the two drawn weapons is marked -1 in the stock. Its advantage
					// weight is added to the tank's total, and that total moves the tank's
					// position in later rounds.
					for (int k = 0; k < 2; k++)
					{
						int ptype = nextTwoWeaps[k];
						Game1.tanks[i].weaponsInStock[ptype] = -1;
						Game1.lotteryWeapWeightTots[Game1.tanks[i]] += GameConstants.weaponAdvantageWeights[ptype];
					}
				}
			}
			else if (Game1.gamemode == Gamemode.Flying_Lottery)
			{
				for (int l = 0; l < Game1.tanks.Length; l++)
				{
					for (int j = 0; j < Game1.tanks[l].weaponsInStock.Length; j++)
					{
						Game1.tanks[l].weaponsInStock[j] = 0;
					}
					// Flying lottery always gives weapon slot 6. It adds one random slot from 0 to
					// 5, so the two can never clash.
					Game1.tanks[l].weaponsInStock[6] = -1;
					int ranWep = customRand.Next(0, 6);
					Game1.tanks[l].weaponsInStock[ranWep] = -1;
				}
			}
			else if (Game1.gamemode == Gamemode.Mirror_Lottery)
			{
				// Mirror lottery draws two different slots from 0 to 6. Every tank gets the same
				// pair.
				int wep1 = customRand.Next(0, 7);
				int wep2;
				do
				{
					wep2 = customRand.Next(0, 7);
				}
				while (wep2 == wep1);
				for (int m = 0; m < Game1.tanks.Length; m++)
				{
					for (int j = 0; j < Game1.tanks[m].weaponsInStock.Length; j++)
					{
						Game1.tanks[m].weaponsInStock[j] = 0;
					}
					Game1.tanks[m].weaponsInStock[wep1] = -1;
					Game1.tanks[m].weaponsInStock[wep2] = -1;
				}
			}
			// This records the mode actually played. If the player chose Shuffle, the global mode
			// is then set back to Shuffle so the next round shuffles again.
			Game1.lastShuffledGameMode = Game1.gamemode;
			if (actuallyPlayShuffle)
			{
				Game1.gamemode = Gamemode.Shuffle;
			}
		}

		private int[] chooseLotteryWeaps(int position, bool doReduct, Random customRand)
		{
			double[] rateReductions = new double[]
			{
				-4.0,
				5.5,
				7.5,
				10.0,
				12.5,
				15.0
			};
			// Maps position across the six reductions. With 4 players, position 2 gives
			// (int)(2/3*5) = 3, which is a reduction of 10.0. The last position always gets index
			// 5.
			int reductIndex = (int)((float)position / (this.numberOfPlayers - 1f) * (float)(rateReductions.Length - 1));
			double rateReduction;
			if (doReduct)
			{
				rateReduction = rateReductions[reductIndex];
			}
			else
			{
				rateReduction = 0.0;
			}
			// Weights start at 100 and drop by the reduction for each of the 7 weapons. A
			// reduction of 10 gives 100,90,…,40, which favours low slots. The -4 for the
			// leading-last tank gives 100,104,…,124, which favours high slots. In the first round
			// every weight is 100.
			List<KeyValuePair<int, int>> weapons = new List<KeyValuePair<int, int>>();
			double currChance = 100.0;
			for (int i = 0; i < 7; i++)
			{
				weapons.Add(new KeyValuePair<int, int>(i, (int)currChance));
				currChance -= rateReduction;
			}
			int[] result = new int[2];
			result[0] = this.weightedRandom(weapons, customRand);
			int nextWeap;
			// The second draw is re-rolled while the result array already contains that value.
			do
			{
				nextWeap = this.weightedRandom(weapons, customRand);
			}
			while (result.Contains(nextWeap));
			result[1] = nextWeap;
			return result;
		}
		/// <summary>
		/// True only for a non-null thread that is alive and neither Stopped nor Aborted.
		/// </summary>
		public static bool ThreadActive(Thread thread)
		{
			return thread != null && thread.IsAlive && thread.ThreadState != ThreadState.Stopped && thread.ThreadState != ThreadState.Aborted;
		}
		/// <summary>
		/// Draws rand in [0, total) and walks the running total of weights. It stops at the first
		/// entry whose running total is not below rand. With weights 10,40,30,20, a rand of 10
		/// still maps to key 0 and a rand of 11 maps to key 1. The list needs at least one entry
		/// and a positive total.
		/// </summary>
		public int weightedRandom(List<KeyValuePair<int, int>> weightings, Random random = null)
		{
			if (random == null)
			{
				random = Game1.random;
			}
			int totWeight = 0;
			for (int i = 0; i < weightings.Count; i++)
			{
				totWeight += weightings[i].Value;
			}
			int rand = random.Next(0, totWeight);
			int index = weightings[0].Value;
			int foundIndex = 0;
			while (index < rand)
			{
				foundIndex++;
				index += weightings[foundIndex].Value;
			}
			return weightings[foundIndex].Key;
		}

		public void startPlayingOnChosenLandscape(GameTime gameTime)
		{
			SoundMgr.stopCurrentMusic(false);
			this.updateLoops = 0f;
			Game1.replayFrameNo = 0;
			this.playerFlashersSW.reset();
			if (NetworkMgr.IsNetworkGame)
			{
				NetworkMgr.initNewRoundNetVars();
			}
			// A replay reuses the GameTime and the previous-track table saved when it was
			// recorded. The live table is kept in replayPreviousTrackAfterGame. A live round
			// instead takes these snapshots for a later replay.
			if (Game1.replayMode)
			{
				gameTime = Game1.replayFirstGameTime;
				this.replayPreviousTrackAfterGame = new Dictionary<LandscapeType, string>(this.previousTrack);
				this.previousTrack = new Dictionary<LandscapeType, string>(this.replayPreviousTrack);
			}
			else
			{
				this.replayPreviousTrack = new Dictionary<LandscapeType, string>(this.previousTrack);
				Game1.replayFirstGameTime = new GameTime(gameTime.TotalGameTime, gameTime.ElapsedGameTime);
				Game1.replayParityInts.Clear();
			}
			this.prevDeadTanksCount = -1;
			this.gameUpdateDone = true;
			this.stingPlayed = false;
			// The round waits on a 7.5 timer before play begins.
			this.roundBeginTimer = new Timer(7.5, !NetworkMgr.IsNetworkGame, null);
			this.gameBegun = false;
			this.resetEffects();
			this.resetProjectiles();
			// Only the first numberOfPlayers tanks are placed at their starting positions. The
			// loops below touch every entry in Game1.tanks.
			for (int i = 0; i < this.numberOfPlayers; i++)
			{
				Game1.tanks[i].resetTank(this.tankStartingPositions[i], Game1.gamemode);
			}
			foreach (TankSprite tank in Game1.tanks)
			{
				if (tank.ai != null)
				{
					tank.ai.landscape = this.landscape;
				}
			}
			Game1.plane = new Plane(Landscape.getHighestPointFromLandscapeData(), Game1.random, this.planePIC);
			if (Game1.gamemode == Gamemode.Basic_Survival || Game1.gamemode == Gamemode.Survival)
			{
				this.survivalMoneyTimer.reset();
				this.survivalMoneyTimer.start();
			}
			foreach (TankSprite tank in Game1.tanks)
			{
				// Each tank is set to nuke and then stepped forward once in its weapon cycle. Its
				// firing wait is then set for whatever weapon that lands on.
				tank.selectedWeapon = ProjectileType.nuke;
				tank.changeWeaponForwards();
				tank.setWaitTimer(tank.selectedWeapon);
			}
			// Each tank runs 120 updates with the same gameTime before play starts.
			for (int j = 0; j < 120; j++)
			{
				foreach (TankSprite tank in Game1.tanks)
				{
					tank.update(gameTime, false);
				}
			}
			if (GameVariables.landscapeType == LandscapeType.Woodland)
			{
				// Scenery particles depend on the landscape type. Cloud and mist counts scale with
				// ApproxScreenScale, and snow is fixed at 600.
				this.clouds = new Cloud[(int)(25f * ApproxScreenScale)];
				for (int i = 0; i < this.clouds.Length; i++)
				{
					this.clouds[i] = new Cloud(Game1.random, (float)i / (float)this.clouds.Length);
				}
			}
			else if (GameVariables.landscapeType == LandscapeType.Gothic)
			{
				this.mist = new Mist[(int)(90f * ApproxScreenScale)];
				Facing fac = Facing.LEFT;
				if (Game1.random.Next(2) == 0)
				{
					fac = Facing.RIGHT;
				}
				for (int i = 0; i < this.mist.Length; i++)
				{
					// All mist moves the same randomly chosen way. Its depth fraction runs from
					// 0.05 up to just under 1.0 across the array.
					this.mist[i] = new Mist(Game1.random, (i * 0.95f / (float)this.mist.Length) + 0.05f, fac);
				}
			}
			else if (GameVariables.landscapeType == LandscapeType.Winter)
			{
				this.snow = new Snow[600];
				for (int i = 0; i < this.snow.Length; i++)
				{
					this.snow[i] = new Snow(Game1.random);
					this.snow[i].initialise();
				}
			}
			// The AI gets the same entity lists and plane used by the round. This runs after the
			// plane is created so it sees this round's plane.
			Ai.Init(RENDER_AREA_X, RENDER_AREA_Y, Game1.tankCheckSpotsPIC, this.mines, Game1.tanks, this.bombs, this.landscape, this.largeBombs, this.missiles, this.nukes, this.mervs, Game1.plane);
			this.bloom.ActiveSettings = BloomSettings.PresetSettings[(int)GameVariables.landscapeType];
			this.activateTransition(new GameState?(GameState.game));
			if (NetworkMgr.IsNetworkGame)
			{
				this.networkSetupScreensTmr.reset();
				this.networkSetupScreensTmr.stop();
			}
			// randomiseLandscape compares against this to avoid the same landscape twice in a row.
			this.prevLandscapeType = GameVariables.landscapeType;
		}

		private void randomiseOptionScreenChoices()
		{
			List<KeyValuePair<int, int>> weightings = new List<KeyValuePair<int, int>>();
			// Each option is rolled from its own weight table using the shared Game1.random, and
			// the menu is updated to show the result. For money, weights 10/40/30/20 make value 1
			// the most likely.
			weightings.Add(new KeyValuePair<int, int>(0, 10));
			weightings.Add(new KeyValuePair<int, int>(1, 40));
			weightings.Add(new KeyValuePair<int, int>(2, 30));
			weightings.Add(new KeyValuePair<int, int>(3, 20));
			Game1.amountOfMoney = (AmountOfMoney)this.weightedRandom(weightings, null);
			this.gameOptionMenu.setOptionValue(LangPhrase.OPTIONS_LABEL_MONEY, Game1.amountOfMoney.ToString());
			weightings = new List<KeyValuePair<int, int>>();
			weightings.Add(new KeyValuePair<int, int>(0, 10));
			weightings.Add(new KeyValuePair<int, int>(1, 40));
			weightings.Add(new KeyValuePair<int, int>(2, 30));
			weightings.Add(new KeyValuePair<int, int>(3, 20));
			Game1.fireRate = (FireRate)this.weightedRandom(weightings, null);
			this.gameOptionMenu.setOptionValue(LangPhrase.OPTIONS_LABEL_FIRERATE, Game1.fireRate.ToString());
			weightings = new List<KeyValuePair<int, int>>();
			weightings.Add(new KeyValuePair<int, int>(0, 15));
			weightings.Add(new KeyValuePair<int, int>(1, 20));
			weightings.Add(new KeyValuePair<int, int>(2, 25));
			weightings.Add(new KeyValuePair<int, int>(3, 35));
			weightings.Add(new KeyValuePair<int, int>(4, 30));
			weightings.Add(new KeyValuePair<int, int>(5, 20));
			Game1.collectables = (Collectables)this.weightedRandom(weightings, null);
			this.gameOptionMenu.setOptionValue(LangPhrase.OPTIONS_LABEL_COLLECTABLES, Game1.collectables.ToString());
			weightings = new List<KeyValuePair<int, int>>();
			weightings.Add(new KeyValuePair<int, int>(0, 5));
			weightings.Add(new KeyValuePair<int, int>(1, 15));
			weightings.Add(new KeyValuePair<int, int>(2, 35));
			weightings.Add(new KeyValuePair<int, int>(3, 30));
			weightings.Add(new KeyValuePair<int, int>(4, 25));
			Game1.energyRate = (EnergyRate)this.weightedRandom(weightings, null);
			this.gameOptionMenu.setOptionValue(LangPhrase.OPTIONS_LABEL_ENERGY, Game1.energyRate.ToString());
			weightings = new List<KeyValuePair<int, int>>();
			weightings.Add(new KeyValuePair<int, int>(0, 15));
			weightings.Add(new KeyValuePair<int, int>(1, 10));
			weightings.Add(new KeyValuePair<int, int>(2, 35));
			weightings.Add(new KeyValuePair<int, int>(3, 25));
			weightings.Add(new KeyValuePair<int, int>(4, 10));
			Game1.tankHealth = (TankHealth)this.weightedRandom(weightings, null);
			this.gameOptionMenu.setOptionValue(LangPhrase.OPTIONS_LABEL_HEALTH, Game1.tankHealth.ToString());
			// In survival modes the plane type is left alone. Otherwise it is drawn evenly from
			// the enum indices and re-rolled while it comes out as SURVIVAL_MODE.
			if (Game1.gamemode != Gamemode.Survival && Game1.gamemode != Gamemode.Basic_Survival)
			{
				do
				{
					Game1.ThePlaneType = (PlaneType)Game1.random.Next(Enum.GetValues(typeof(PlaneType)).Length);
				}
				while (Game1.ThePlaneType == PlaneType.SURVIVAL_MODE);
				this.gameOptionMenu.setOptionValue(LangPhrase.OPTIONS_LABEL_PLANETYPE, Game1.ThePlaneType.ToString());
			}
		}

		/// <summary>
		/// Turns the menu enums into the multipliers gameplay reads. Any value with no branch here
		/// leaves the previous GameVariables value in place.
		/// </summary>
		private void finaliseOptionScreenVariables()
		{
			if (Game1.amountOfMoney == AmountOfMoney.Low)
			{
				GameVariables.MoneyRate = 1f;
			}
			else if (Game1.amountOfMoney == AmountOfMoney.Normal)
			{
				GameVariables.MoneyRate = 1.5f;
			}
			else if (Game1.amountOfMoney == AmountOfMoney.More)
			{
				GameVariables.MoneyRate = 2f;
			}
			else if (Game1.amountOfMoney == AmountOfMoney.Flush)
			{
				GameVariables.MoneyRate = 2.75f;
			}
			if (Game1.fireRate == FireRate.Slow)
			{
				GameVariables.FireWaitWeight = 1.5f;
			}
			else if (Game1.fireRate == FireRate.Normal)
			{
				GameVariables.FireWaitWeight = 1f;
			}
			else if (Game1.fireRate == FireRate.Fast)
			{
				GameVariables.FireWaitWeight = 0.75f;
			}
			else if (Game1.fireRate == FireRate.Blitz)
			{
				GameVariables.FireWaitWeight = 0.5f;
			}
			if (Game1.energyRate == EnergyRate.Off)
			{
				GameVariables.EnergyRate = 0f;
			}
			else if (Game1.energyRate == EnergyRate.Slow)
			{
				GameVariables.EnergyRate = 0.75f;
			}
			else if (Game1.energyRate == EnergyRate.Normal)
			{
				GameVariables.EnergyRate = 1f;
			}
			else if (Game1.energyRate == EnergyRate.Fast)
			{
				GameVariables.EnergyRate = 1.5f;
			}
			else if (Game1.energyRate == EnergyRate.Tesla)
			{
				GameVariables.EnergyRate = 2f;
			}
			if (Game1.tankHealth == TankHealth.Instadeath)
			{
				GameVariables.tankHealth = 4f;
			}
			else if (Game1.tankHealth == TankHealth.Low)
			{
				GameVariables.tankHealth = 80f;
			}
			else if (Game1.tankHealth == TankHealth.Normal)
			{
				GameVariables.tankHealth = 160f;
			}
			else if (Game1.tankHealth == TankHealth.High)
			{
				GameVariables.tankHealth = 225f;
			}
			else if (Game1.tankHealth == TankHealth.Demigod)
			{
				GameVariables.tankHealth = 380f;
			}
			GameVariables.NumberOfRoundsPerGame = (int)GameVariables.NumberOfRoundsPerGame;
		}

		/// <summary>
		/// Sets how often the plane gets a chance to appear (SecondsPerChance) and the gap between
		/// its drops. CASUAL, NORMAL and FREQUENT_FLYER share the slow 0.64 gap, while the other
		/// three use 0.185.
		/// </summary>
		public void setupPlaneType(PlaneType planeType)
		{
			float superRareSec = 65f;
			float rareSec = 30f;
			float normalSec = 15f;
			float survivalSec = 20f;
			float slowFlySec = 0.64f;
			float slowDropSec = 0.185f;
			float survivalFlySec = 0.178f;
			float normSecondsBetweenDrops = 0.155f;
			switch (planeType)
			{
			case PlaneType.CASUAL:
				GameVariables.SecondsPerChance = superRareSec;
				GameVariables.TimeBetweenDrops = slowFlySec;
				return;
			case PlaneType.NORMAL:
				GameVariables.SecondsPerChance = rareSec;
				GameVariables.TimeBetweenDrops = slowFlySec;
				return;
			case PlaneType.FREQUENT_FLYER:
				GameVariables.SecondsPerChance = normalSec;
				GameVariables.TimeBetweenDrops = slowFlySec;
				return;
			case PlaneType.INFREQUENT_DOOM:
				GameVariables.SecondsPerChance = superRareSec;
				GameVariables.TimeBetweenDrops = slowDropSec;
				return;
			case PlaneType.HEAVY_BOMBER:
				GameVariables.SecondsPerChance = rareSec;
				GameVariables.TimeBetweenDrops = slowDropSec;
				return;
			case PlaneType.CRAZY_IVAN:
				GameVariables.SecondsPerChance = normalSec;
				GameVariables.TimeBetweenDrops = slowDropSec;
				return;
			case PlaneType.SURVIVAL_MODE:
				GameVariables.SecondsPerChance = survivalSec;
				// Survival uses a slightly longer drop gap in network games (0.178) than offline
				// (0.155).
				if (NetworkMgr.IsNetworkGame)
				{
					GameVariables.TimeBetweenDrops = survivalFlySec;
					return;
				}
				GameVariables.TimeBetweenDrops = normSecondsBetweenDrops;
				return;
			case PlaneType.OFF:
				// OFF pushes both values so high that the plane in effect never comes.
				GameVariables.SecondsPerChance = 1E+09f;
				GameVariables.TimeBetweenDrops = 1E+08f;
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Sets the range of time between crates for each setting. OFF uses 999999999 for both
		/// ends. An unlisted value leaves the current range as it was.
		/// </summary>
		private void setupCollectablesRate(Collectables collType)
		{
			switch (collType)
			{
			case Collectables.OFF:
				GameVariables.MinTimeBetweenCrates = 999999999;
				GameVariables.MaxTimeBetweenCrates = 999999999;
				return;
			case Collectables.DROUGHT:
				GameVariables.MinTimeBetweenCrates = 25;
				GameVariables.MaxTimeBetweenCrates = 55;
				return;
			case Collectables.SCARCE:
				GameVariables.MinTimeBetweenCrates = 20;
				GameVariables.MaxTimeBetweenCrates = 45;
				return;
			case Collectables.NORMAL:
				GameVariables.MinTimeBetweenCrates = 15;
				GameVariables.MaxTimeBetweenCrates = 35;
				return;
			case Collectables.HIGH:
				GameVariables.MinTimeBetweenCrates = 10;
				GameVariables.MaxTimeBetweenCrates = 25;
				return;
			case Collectables.CHRISTMAS:
				GameVariables.MinTimeBetweenCrates = 6;
				GameVariables.MaxTimeBetweenCrates = 15;
				return;
			default:
				return;
			}
		}

		private void pauseOnControllerDisconnect()
		{
			foreach (TankSprite ts in Game1.tanks)
			{
				// Only living human tanks are checked. If several pads are disconnected, pauseGame
				// runs for each, and the last tank recorded in pausedBy wins.
				if (!ts.Dead && ts.ai == null && !Input.getGpadState(ts.playerIndex).IsConnected)
				{
					this.pauseGame(ts.tankPos);
				}
			}
		}

		private void pauseGame(int i)
		{
			// The first shop timer blocks pausing only offline. The second one blocks it in all
			// games.
			if (this.shopScreenTimer.isRunning && !NetworkMgr.IsNetworkGame)
			{
				return;
			}
			if (this.shopScreenTimer2.isRunning)
			{
				return;
			}
			// pausedBy holds who paused. unpauseGame sets it back to -1.
			Game1.pausedBy = i;
			SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
			foreach (TankSprite tank in Game1.tanks)
			{
				tank.resetVibrations();
			}
			SoundMgr.toggleGameMusicPause(true);
			SoundMgr.WavExecMgr.PauseAll();
		}

		private void unpauseGame(int i)
		{
			Game1.pausedBy = -1;
			SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800f);
			// In network games, music and sound effects are not resumed here.
			if (!NetworkMgr.IsNetworkGame)
			{
				SoundMgr.toggleGameMusicPause(false);
				SoundMgr.WavExecMgr.ResumeAll();
				// After resuming every sound, the heavy jet-pack sound is paused again for each
				// tank that is not flying.
				foreach (TankSprite ts in Game1.tanks)
				{
					if (ts.tankstate != TankState.flying)
					{
						SoundMgr.WavExecMgr.Pause(ts, SoundEffectType.jetPackHeavy);
					}
				}
			}
		}

		public static bool isOnScreen(Vector2 position)
		{
			// X must lie in [0, RENDER_AREA_X) and Y at most 920. There is no lower limit on Y, so
			// points above the top still count as on screen.
			return position.X >= 0f && position.X < RENDER_AREA_X && position.Y <= 920f;
		}

		public static bool isOnScreenWithExtraWidth(Vector2 position)
		{
			// The same test with a 300-unit margin on both sides, and the right edge is inclusive
			// here.
			int extraWidth = 300;
			return position.X >= -extraWidth && position.X <= Game1.RENDER_AREA_X + extraWidth && position.Y <= 920f;
		}

		public static void removeItemsOnDeleteList()
		{
			// Each sprite is removed from its own list while that list is locked. The continue
			// stops at the first type that matches, so the order of checks decides which list a
			// sprite that matches several types leaves.
			foreach (Sprite s in Game1.deleteList)
			{
				if (s is SmokeParticle)
				{
					List<SmokeParticle> smokeParticles = Game1.smokeParticles;
					lock (smokeParticles)
					{
						Game1.smokeParticles.Remove((SmokeParticle)s);
						continue;
					}
				}
				if (s is SmallParticle)
				{
					List<SmallParticle> smallParticles = Game1.smallParticles;
					lock (smallParticles)
					{
						Game1.smallParticles.Remove((SmallParticle)s);
						continue;
					}
				}
				if (s is ProjectileSprite)
				{
					List<Sprite> ownerList = ((ProjectileSprite)s).ownerList;
					lock (ownerList)
					{
						((ProjectileSprite)s).ownerList.Remove(s as ProjectileSprite);
						continue;
					}
				}
				if (s is AnimatedSprite)
				{
					List<AnimatedSprite> ownerList2 = ((AnimatedSprite)s).ownerList;
					lock (ownerList2)
					{
						((AnimatedSprite)s).ownerList.Remove((AnimatedSprite)s);
						continue;
					}
				}
				if (s is SonicWave)
				{
					List<SonicWave> sonicWaves = Game1.SonicWaves;
					lock (sonicWaves)
					{
						Game1.SonicWaves.Remove((SonicWave)s);
						continue;
					}
				}
				if (s is FireRingSprite)
				{
					List<FireRingSprite> fireRings = Game1.fireRings;
					lock (fireRings)
					{
						Game1.fireRings.Remove((FireRingSprite)s);
						continue;
					}
				}
				if (s is EMP)
				{
					List<EMP> empwaves = Game1.EMPs;
					lock (empwaves)
					{
						Game1.EMPs.Remove((EMP)s);
						continue;
					}
				}
				if (s is Crate)
				{
					List<Sprite> crates = Game1.theGame.crates;
					lock (crates)
					{
						Game1.theGame.crates.Remove((Crate)s);
					}
				}
			}
			// Sprites matching none of the types are only dropped from the queue. The queue is
			// emptied so no sprite is removed twice.
			Game1.deleteList.Clear();
		}
	}
}
