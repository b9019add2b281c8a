/*
 * Builds and edits the destructible terrain: a 1600×900 colour buffer that becomes
 * finishedLandscapeTex, a row-major bool collisionMap where true means solid, and helper maps for
 * features and cached normals. Generation seeds the shared levelGenRandom and then takes one of
 * two paths: it grows a heightmap with LandscapeHeightMap and paints grass, ground and features
 * column by column, or it reads a MonoLevelData layout. Both paths finish with clearCache and
 * setAlphaMapFromColMap. During play makeCrater clears collision pixels at once, flags those in
 * its outer band for despeckling and queues a Crater, which finaliseCraters later draws into the
 * alpha map. The static constructor builds crater brush textures per CraterSize, so the graphics
 * device must exist before the class is first touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace RoboCritters
{
	public partial class Landscape
	{
		/// <summary>
		/// Fully transparent black; monochrome layouts write it wherever they have no ground.
		/// </summary>
		private Color transparent = new Color(0, 0, 0, 0);

		/// <summary>
		/// Shared generator, reseeded at the start of each level build. Feature placement, start
		/// positions and the heightmap's control points all draw from it, so the order of calls
		/// decides which numbers each step gets.
		/// </summary>
		public static Random levelGenRandom;

		public LandscapeType lastGenLscapeType;
		/// <summary>
		/// Last constructed instance; static helpers such as getHighestPointFromLandscapeData reach
		/// the live landscape through it.
		/// </summary>
		public static Landscape theLandscape;
		public static TypeOfLevel lastGenLeveltype = TypeOfLevel.Custom;

		/// <summary>
		/// Layout of the most recent monochrome level; addCheeseHoles reads its hole sets from
		/// here.
		/// </summary>
		private static MonoLevelData current_monoLevData;

		internal static MonoLevelData Current_monoLevData
		{
			get
			{
				return Landscape.current_monoLevData;
			}
			set
			{
				Landscape.current_monoLevData = value;
			}
		}

		/// <summary>
		/// Fixed level size in pixels. collisionMap, isFeature and the colour buffers are all
		/// LEVEL_WIDTH × LEVEL_HEIGHT, indexed row-major via ColorPos.
		/// </summary>
		public const int LEVEL_WIDTH = 1600;
		public const int LEVEL_HEIGHT = 900;

		GraphicsDeviceManager graphics;
		ContentManager content;

		/// <summary>
		/// Crater brush textures per CraterSize, filled once by the static constructor;
		/// finaliseCraters draws CraterTex additively into alphaMap.
		/// </summary>
		public static Dictionary<CraterSize, Texture2D> CraterTex = new Dictionary<CraterSize, Texture2D>();
		public static Dictionary<CraterSize, Texture2D> CraterTex_DeProtect = new Dictionary<CraterSize, Texture2D>();

		/// <summary>
		/// Set by makeCrater and cleared after finaliseCraters has drawn the queued craters.
		/// </summary>
		bool madeCrater;
		/// <summary>
		/// Set by setAlphaMapFromColMap, so the next clearAlphaMapIfRequired wipes both update
		/// render targets.
		/// </summary>
		bool alphaMapNeedsCleared = false;
		/// <summary>
		/// Per-theme assets indexed by (int)LandscapeType. Each feature array holds six entries,
		/// matching the six weights per theme in GameConstants.featureChances.
		/// </summary>
		public Texture2D[] loadedBackgrounds;
		public TextureData[] loadedGrassTextures;
		public TextureData[] loadedGroundTextures;
		public Color[][][] loadedFeatureTextures;
		public Point[][] loadedFeatureDimensions;

		public Texture2D finishedLandscapeTex;
		/// <summary>
		/// alphaMap holds the terrain state as colours: red for empty, black for solid ground and
		/// green for solid feature. The two update targets are swapped by flipAlphaMapUpdate and
		/// carry newly emptied pixels drawn in red.
		/// </summary>
		public RenderTarget2D alphaMap;
		public RenderTarget2D updateAlphaMap;
		public RenderTarget2D updateAlphaMap_Rendered;
		int finaliseCraterCount;
		/// <summary>
		/// Surface y found for each column on the last search, used as the starting point of the
		/// next one, so getLandHeight only walks as far as the surface moved.
		/// </summary>
		static int[] maxFromTopLastHeights;

		/// <summary>
		/// Land normals cached at half resolution, one cell per 2×2 pixels; clearCache resets
		/// entries to null around terrain that changed.
		/// </summary>
		public Vector2?[,] normalCache;
		/// <summary>
		/// Row-major, true where the pixel is solid. It is locked during edits and replaced
		/// wholesale by generation and by flipDespeckleDivUpdateArray.
		/// </summary>
		public bool[] collisionMap;
		/// <summary>
		/// Snapshot of collisionMap as already drawn into the alpha map. Pixels solid here but
		/// empty in collisionMap are the ones alphaMapUpdate still has to paint.
		/// </summary>
		public bool[] collisionMap_Rendered;
		/// <summary>
		/// Marks solid pixels that came from a feature texture, so setAlphaMapFromColMap can colour
		/// them green.
		/// </summary>
		public bool[] isFeature;
		/// <summary>
		/// Craters made since the last finaliseCraters call, waiting to be drawn into alphaMap.
		/// </summary>
		public List<Crater> cratersToFinalise = new List<Crater>();
		public List<Crater> cratersToFinalise2 = new List<Crater>();

		/// <summary>
		/// Unit half-circle lookup: circle[i] = sqrt(1 − (i/1000)²), so circle[0] = 1 and
		/// circle[600] = 0.8. makeCrater scales it to get chord half-heights without a square root
		/// per column.
		/// </summary>
		readonly float[] circle = new float[1001];

		//level generation shizz
		public Landscape(ContentManager pContent)
		{
			Landscape.theLandscape = this;

			// One surface height per column, reset to 0 so the first search starts at the top of
			// the screen.
			Landscape.maxFromTopLastHeights = new int[LEVEL_WIDTH];
			for (int x = 0; x < Landscape.maxFromTopLastHeights.Length; x++)
			{
				Landscape.maxFromTopLastHeights[x] = 0;
			}

			for (int i = 0; i <= 1000; i++)
			{
				this.circle[i] = (float)Math.Sqrt(1000000 - i * i) / 1000f;
			}

			// Counts the CraterSize values through the reflection helper GetValues to size the
			// per-theme asset arrays; each slot then gets room for six features and their sizes.
			int typesOfCraters = Landscape.GetValues(typeof(CraterSize)).Length;
			loadedBackgrounds = new Texture2D[typesOfCraters];
			loadedGrassTextures = new TextureData[typesOfCraters];
			loadedGroundTextures = new TextureData[typesOfCraters];
			loadedFeatureTextures = new Color[typesOfCraters][][];
			loadedFeatureDimensions = new Point[typesOfCraters][];
			for (int lscape = 0; lscape < loadedFeatureTextures.Length; lscape++)
			{
				loadedFeatureTextures[lscape] = new Color[6][];
				loadedFeatureDimensions[lscape] = new Point[6];
			}

			content = pContent;
			// normalCache is still null here, so this call only allocates it at 800×450.
			clearCache(new Rectangle(0, 0, Landscape.LEVEL_WIDTH, Landscape.LEVEL_HEIGHT));
		}


		/// <summary>
		/// Builds one pair of crater brushes per CraterSize value. It runs before the first use of
		/// Landscape and reads Game1.theGame.GraphicsDevice, which must already exist.
		/// </summary>
		static Landscape()
		{
			foreach (CraterSize size in Landscape.GetValues(typeof(CraterSize)))
			{
				Landscape.CraterTex[size] = Landscape.createCircleTexture((int)size);
				Landscape.CraterTex_DeProtect[size] = Landscape.createCircleTexture_DeProtect((int)size);
			}
		}

		/// <summary>
		/// Copies a feature texture's pixels into a CPU array that addFeatureTex samples by index.
		/// </summary>
		public void procAndStoreFeatureTex(int featNum, Texture2D tex, LandscapeType type)
		{
			Color[] texData;
			texData = new Color[tex.Height * tex.Width];
			tex.GetData(texData);
			loadedFeatureTextures[(int)type][featNum] = texData;
		}
		/// <summary>
		/// Copies a tiling texture's pixels together with its size. EARTH goes to the ground set;
		/// any other LandscapeTexType goes to the grass set.
		/// </summary>
		public void procAndStoreGroundTex(LandscapeTexType texType, Texture2D tex, LandscapeType type)
		{
			Color[] texData;
			texData = new Color[tex.Height * tex.Width];
			tex.GetData(texData);
			if (texType == LandscapeTexType.EARTH)
			{
				loadedGroundTextures[(int)type] = new TextureData(texData, tex.Width, tex.Height);
			}
			else
			{
				loadedGrassTextures[(int)type] = new TextureData(texData, tex.Width, tex.Height);
			}
		}

		/// <summary>
		/// Builds a square brush 2 × (radius + 5) wide, e.g. 50×50 for radius 20. Pixels within
		/// radius are pure red. Across the 5-pixel ring outside it, the red term fades to zero
		/// within 1.5 pixels of the inner edge. The blue term is full across the ring and falls to
		/// zero over the last 1.5 pixels at the outer edge. Everything beyond is transparent, and
		/// every other pixel has alpha 255.
		/// </summary>
		public static Texture2D createCircleTexture(int radius)
		{
			int oldRadius = radius;
			radius += 5;

			int outerRadius = radius * 2;

			Texture2D tex = new Texture2D(Game1.theGame.GraphicsDevice, outerRadius, outerRadius);
			Color[] data = new Color[outerRadius*outerRadius];

			float brushradius = oldRadius * oldRadius;
			float radiusSquared = radius * radius;

			for (int y = 0; y < outerRadius; y++)
			{
				for (int x = 0; x < outerRadius; x++)
				{
					int index = y * outerRadius + x;
					// The vector's x and y come out swapped, which makes no difference because the
					// brush is round.
					Vector2 pos = new Vector2(y - radius, x - radius);
					float sqLength = pos.LengthSquared();

					if (sqLength <= brushradius)
					{
						data[index] = new Color(1f, 0, 0);
					}
					else if (sqLength <= radiusSquared)
					{
						float length = (float)Math.Sqrt(sqLength);

						float distFromOuter = radius - length;
						float alphaRatio1 = Math.Min(distFromOuter / 1.5f, 1f);
                        alphaRatio1 *= alphaRatio1;

                        distFromOuter = length - oldRadius;
						float alphaRatio2 = 1f - Math.Min(distFromOuter / 1.5f, 1f);
                        alphaRatio2 *= alphaRatio2;

                        data[index] = new Color(alphaRatio2, 0, alphaRatio1);
					}
					else
					{
						data[index] = Color.Transparent;
					}
				}
			}
			tex.SetData(data);
			return tex;
		}
		/// <summary>
		/// Builds a solid green disc of radius + 12, reaching 12 pixels past the matching crater's
		/// cleared area; radius 20 gives a 64×64 texture.
		/// </summary>
		public static Texture2D createCircleTexture_DeProtect(int radius)
		{
			radius += 12;
			int diameter = radius * 2;
			Texture2D tex = new Texture2D(Game1.theGame.GraphicsDevice, diameter, diameter);
			Color[] data = new Color[diameter * diameter];

			float radiusSquared = radius * radius;
			Color greenColor = new Color(0, 255, 0, 255);
			for (int y = 0; y < diameter; y++)
			{
				for (int x = 0; x < diameter; x++)
				{
					int index = y * diameter + x;
					Vector2 pos = new Vector2(y - radius, x - radius);
					float sqLength = pos.LengthSquared();

					if (sqLength <= radiusSquared)
					{
						data[index] = greenColor;
					}
					else
					{
						data[index] = Color.Transparent;
					}
				}
			}
			tex.SetData(data);
			return tex;
		}

		/// <summary>
		/// Background for the theme of the last generated level.
		/// </summary>
		public Texture2D getBgTex()
		{
			return loadedBackgrounds[(int)lastGenLscapeType];
		}

		/// <summary>
		/// Returns the smallest surface y over all columns, i.e. the highest land point, since y
		/// grows downward. Each column's search starts from its cached height, and the value found
		/// is stored back for the next call.
		/// </summary>
		public static int getHighestPointFromLandscapeData()
		{
			int highestPoint = int.MaxValue;
			for (int x = 0; x < LEVEL_WIDTH; x++)
			{
				int locationFromTop = Landscape.maxFromTopLastHeights[x];

				int hFfL = Landscape.theLandscape.getLandHeight(new Vector2(x, locationFromTop));

				if (hFfL < highestPoint)
				{
					highestPoint = hFfL;
				}

				Landscape.maxFromTopLastHeights[x] = hFfL;
			}
			return highestPoint;
		}

		/// <summary>
		/// Returns the y of the topmost solid row in the column, as judged by
		/// Game1.isInsideLandscape. From inside land it climbs until it leaves and then steps back
		/// one; from outside it descends until it enters land.
		/// </summary>
		public int getLandHeight(Vector2 pPosition)
		{
			Vector2 workingPos = pPosition;
			if (Game1.isInsideLandscape(workingPos))
			{
				while (Game1.isInsideLandscape(workingPos))
				{
					workingPos.Y--;
				}
				return (int)workingPos.Y + 1;
			}
			else
			{
				while (!Game1.isInsideLandscape(workingPos))
				{
					workingPos.Y++;
				}
				return (int)workingPos.Y;
			}
		}


		private bool withinBounds(int index)
		{
			if (index > 0 && index < collisionMap.Length)
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// True when any of the checkCount pixels directly below pos is land; the pixel at pos
		/// itself is not tested.
		/// </summary>
		public static bool landBelow(Vector2 pos, int checkCount)
		{
			for (int i = 1; i < checkCount + 1; i++)
			{
				if (Game1.isInsideLandscape(new Vector2(pos.X, pos.Y + i)))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Carves a round crater from collisionMap at once and queues it for finaliseCraters, which
		/// draws the visible change later; the returned texture is finishedLandscapeTex unchanged.
		/// The CraterSize value acts as the radius: columns span origin.X ± that value.
		/// </summary>
		public Texture2D makeCrater(Vector2 origin, CraterSize craterSize, Sprite causedBy)
		{
			madeCrater = true;

			// Rounded so that the pixel scan and the queued Crater share the same integer centre.
			origin.X = (float)Math.Round(origin.X);
			origin.Y = (float)Math.Round(origin.Y);

			int xMin, xMax;
			int index;

			int diameter = (int)craterSize;
			Vector2 topLeft = new Vector2((int)origin.X - diameter, (int)origin.Y - diameter);

			// inFactor maps a column's distance from the centre onto the 0..1000 circle table. For
			// size 50 it is 20, so a column 30 pixels away reads circle[600] = 0.8 and clears 40
			// rows above and below origin.Y.
			float inFactor = 1000f / diameter;

			// protectionYPos is the half-height of a smaller circle lying 22 pixels inside the
			// crater. Cleared pixels inside it are not queued for despeckling, so only the outer
			// band seeds erosion. Columns at or beyond outRadius get 0, which queues all of their
			// pixels.
			int protectionRing = 22;
			float outRadius = diameter - protectionRing;
			float outFactor = inFactor * outRadius / diameter;

			xMin = (int)topLeft.X;
			xMax = (int)topLeft.X + diameter * 2;

			// Locked because addCraterHole and the despeckle pass also lock collisionMap, possibly
			// from tasks.
			lock (collisionMap)
			{
				for (int i = xMin; i < xMax; i++)
				{
					int xPos = (int)Math.Abs(origin.X - i);
					int yPosFromCentre = (int)Math.Round(circle[(int)(xPos * inFactor)] * diameter);
					int protectionYPos = xPos < outRadius ? (int)Math.Round(circle[(int)((xPos + protectionRing) * outFactor)] * outRadius) : 0; //Anything bigger than outRadius is guaranteed to not fall into collision map


					int yStart = (int)origin.Y - yPosFromCentre;
					int yFinish = yPosFromCentre + (int)origin.Y;

					for (int y = yStart; y < yFinish; y++)
					{
						if (i < LEVEL_WIDTH && y < LEVEL_HEIGHT && i >= 0 && y >= 0)
						{
							index = Landscape.ColorPos(i, y, Landscape.LEVEL_WIDTH);

							if (collisionMap[index])
							{
								collisionMap[index] = false;
								// Interior pixels are marked as already rendered, so
								// alphaMapUpdate skips them. Pixels on the outermost rows and
								// columns of the scan stay pending, and alphaMapUpdate paints them
								// red.
								if (i > xMin + 1 &&
									i < xMax - 1 &&
									y > yStart + 1 &&
									y < yFinish - 1)
								{
									collisionMap_Rendered[index] = false;
								}
								// Only pixels outside the protected inner band are queued in
								// newTransPixels as seeds for processNewTransPixels.
								if (protectionYPos <= 0 || Math.Abs(y - origin.Y) > protectionYPos)
								{
									newTransPixels[i, y] = true;
								}
							}
						}
					}
				}
			}
			cratersToFinalise.Add(new Crater(origin, craterSize));
			return finishedLandscapeTex;
		}
		/// <summary>
		/// Spreads players over equal slots of width LEVEL_WIDTH/players; four players get centres
		/// 200, 600, 1000 and 1400. Each position is then jittered by up to slot ×
		/// TankDistanceApart either way. Finally the positions are swapped randomly, so slot order
		/// doesn't follow player order.
		/// </summary>
		public Vector2[] getTankStartingPositions(int players)
		{
			Vector2[] startingPositions = new Vector2[players];

			for (int i = 0; i < players; i++)
			{
				startingPositions[i].X = (Landscape.LEVEL_WIDTH / players) * i + (Landscape.LEVEL_WIDTH / players) / 2;
			}

			for (int i = 0; i < players; i++)
			{
				startingPositions[i].Y = getLandHeight(new Vector2(startingPositions[i].X, 450));
				Vector2 pos = Vector2.Zero;
				bool foundLand = false;

				float range = LEVEL_WIDTH / players * GameVariables.TankDistanceApart;

				int attempts = 0;
				// Retries up to 100 times until some pixel in the 40×8 box 4 to 11 pixels above
				// the surface is empty, meaning there is open air over the spot. If no attempt
				// qualifies, the last one is kept anyway.
				do
				{
					attempts++;
					float diff = (float)levelGenRandom.NextDouble() * range;
					if (levelGenRandom.Next(2) == 0)
					{
						diff *= -1;
					}
					pos.X = startingPositions[i].X + diff;
					pos.Y = getLandHeight(new Vector2(pos.X, 450));

					for (int j = -20; j < 20; j++)
					{
						for (int k = 4; k < 12; k++)
						{
							if (pos.Y - k >= 0 && Game1.isOnScreen(pos + new Vector2(j, -k)))
							{
								if (!collisionMap[Landscape.ColorPos((int)(pos.X + j), (int)(pos.Y - k), LEVEL_WIDTH)])
								{
									foundLand = true;
								}
							}
						}
					}
				}
				while (!foundLand && attempts < 100);
				startingPositions[i] = pos;
			}

			// Swaps each slot with a random one; the draws come from levelGenRandom, so the order
			// follows from the seed.
			for (int i = 0; i < players; i++)
			{
				int newPos = levelGenRandom.Next(0, players);

				Vector2 val = startingPositions[newPos];
				startingPositions[newPos] = startingPositions[i];
				startingPositions[i] = val;
			}
			return startingPositions;
		}

		/// <summary>
		/// Builds a procedural level. The seed fixes levelGenRandom, which in turn seeds the
		/// heightmap's own generator. finishedLandscapeTex must already exist, because the new
		/// texture copies its size.
		/// </summary>
		public void generateCustomLevel(LandscapeType pLandscapeType, int pNumberOfFeatures, int seed, GraphicsDevice graphics)
		{
			Landscape.levelGenRandom = new Random(seed);
			int lscapeVal = (int)pLandscapeType;

			//clear the height from top knowledge about the previous level
			for (int x = 0; x < Landscape.maxFromTopLastHeights.Length; x++)
			{
				Landscape.maxFromTopLastHeights[x] = 0;
			}

			lastGenLeveltype = TypeOfLevel.Custom;
			collisionMap = new bool[LEVEL_WIDTH * LEVEL_HEIGHT];
			isFeature = new bool[LEVEL_WIDTH * LEVEL_HEIGHT];

			Landscape.LandscapeHeightMap heightMap = new LandscapeHeightMap(Landscape.levelGenRandom.Next(), pLandscapeType, new Point(LEVEL_WIDTH, LEVEL_HEIGHT));
			heightMap.initHeightMap(pNumberOfFeatures, loadedFeatureDimensions);

			int[] featCoords = heightMap.featureCoords; //where the features should go (ignoring x,y values)
			int[] finishedCoords = heightMap.finishedCoords;//y values (heights) are specified for each x value

			TextureData groundTexData = loadedGroundTextures[lscapeVal];
			TextureData grassTexData = loadedGrassTextures[lscapeVal];
			Color[] inputGroundTexData = new Color[LEVEL_WIDTH * LEVEL_HEIGHT];
			Color[] grassTextureData = new Color[LEVEL_WIDTH * LEVEL_HEIGHT];

			int index = 0;
			// Tiles the ground and grass textures over the whole level by wrapping x and y with
			// the texture size; a 256-wide texture repeats at x = 256, 512 and so on.
			for (int y = 0; y < LEVEL_HEIGHT; y++)
			{
				for (int x = 0; x < LEVEL_WIDTH; x++)
				{
					grassTextureData[index] = grassTexData.Data[x % grassTexData.Width + (y % grassTexData.Height) * grassTexData.Width];
					inputGroundTexData[index] = groundTexData.Data[x % groundTexData.Width + (y % groundTexData.Height) * groundTexData.Width];

					++index;
				}
			}
			Color[] textureData = processCustomLscape(pLandscapeType, inputGroundTexData, grassTextureData, finishedCoords, collisionMap);

			// Each feature position draws a weighted random feature for the theme, which is then
			// stamped onto the colour buffer and collisionMap.
			foreach (int xpos in featCoords)
			{
				//these features are not guaranteed not to overlap, although they should be mostly ok.
				List<KeyValuePair<int, int>> probWeightedOptions = new List<KeyValuePair<int, int>>();
				for (int i = 0; i < 6; i++)
				{
					int chanceWeight = GameConstants.featureChances[(int)pLandscapeType, i];
					probWeightedOptions.Add(new KeyValuePair<int, int>(i, chanceWeight));
				}

				int featureIndex = Game1.theGame.weightedRandom(probWeightedOptions, Landscape.levelGenRandom);

				Color[] featureTexData = loadedFeatureTextures[(int)pLandscapeType][featureIndex];
				Point featDimen = loadedFeatureDimensions[(int)pLandscapeType][featureIndex];

				// Clamped only for reading the surface height; addFeatureTex still receives the
				// raw xpos.
				int xCoord = MathHelper.Clamp(xpos, 0, LEVEL_WIDTH - 1);
				int yCoord = finishedCoords[xCoord] - featDimen.Y + 18; //"Y" Coordinate is the top of the featureTex, and 18 seems to be a nice value to use.
				textureData = addFeatureTex(pLandscapeType, featureIndex,  textureData, featureTexData, collisionMap, xpos, yCoord, featDimen);
			}

			// The new texture replaces finishedLandscapeTex. The whole normal cache is then reset,
			// and the alpha map is rebuilt from the fresh collisionMap and isFeature.
			Texture2D tex = new Texture2D(graphics, finishedLandscapeTex.Width, finishedLandscapeTex.Height);
			tex.SetData(textureData);
			finishedLandscapeTex = tex;
			clearCache(new Rectangle(0,0,LEVEL_WIDTH, LEVEL_HEIGHT));
			setAlphaMapFromColMap();
			lastGenLscapeType = pLandscapeType;
		}
		/// <summary>
		/// Builds a level from a stored monochrome layout. It tiles the theme textures, lets
		/// processMonoLscape colour the buffer and fill collisionMap from the layout, then uploads
		/// the result and rebuilds the caches as generateCustomLevel does.
		/// </summary>
		public void generateMonochromeLevel(int numberOfFeatures, int seed, int numberOfPlayers, int monochromeLevelNumber, GraphicsDevice graphics, LandscapeType pLandscapeType)
		{
			Landscape.levelGenRandom = new Random(seed);

            //clear the height from top knowledge about the previous level
            for (int x = 0; x < Landscape.maxFromTopLastHeights.Length; x++)
            {
                Landscape.maxFromTopLastHeights[x] = 0;
            }

			lastGenLeveltype = TypeOfLevel.Monochrome;

			int lscape = (int)pLandscapeType;

			Color[] textureData = new Color[finishedLandscapeTex.Height * finishedLandscapeTex.Width];

			TextureData groundTexData = loadedGroundTextures[lscape];
			TextureData grassTexData = loadedGrassTextures[lscape];
			Color[] inputGroundTexData = new Color[LEVEL_WIDTH * LEVEL_HEIGHT];
			Color[] grassTextureData = new Color[LEVEL_WIDTH * LEVEL_HEIGHT];
			int index1 = 0;
			for (int y = 0; y < LEVEL_HEIGHT; y++)
			{
				for (int x = 0; x < LEVEL_WIDTH; x++)
				{
					grassTextureData[index1] = grassTexData.Data[x % grassTexData.Width + (y % grassTexData.Height) * grassTexData.Width];
					inputGroundTexData[index1] = groundTexData.Data[x % groundTexData.Width + (y % groundTexData.Height) * groundTexData.Width];

					++index1;
				}
			}

			collisionMap = new bool[LEVEL_WIDTH * LEVEL_HEIGHT];
			isFeature = new bool[LEVEL_WIDTH * LEVEL_HEIGHT];
			// processMonoLscape overwrites this copy of the tiled ground pixel by pixel and
			// returns it, so inputGroundTexData itself stays untouched.
			Color[] inputGroundTexData2 = new Color[inputGroundTexData.Length];
            Array.Copy(inputGroundTexData, inputGroundTexData2, inputGroundTexData.Length);

			Color[] monoData = inputGroundTexData2;

			monoData = processMonoLscape(numberOfFeatures, monochromeLevelNumber, pLandscapeType, textureData, monoData, grassTextureData, collisionMap);

			// Drops the scratch buffer and forces a collection before another full-size texture is
			// allocated.
			textureData = null;
			System.GC.Collect();

			Texture2D tex = new Texture2D(graphics, finishedLandscapeTex.Width, finishedLandscapeTex.Height);
			tex.SetData(monoData);
			finishedLandscapeTex = tex;
			clearCache(new Rectangle(0, 0, LEVEL_WIDTH, LEVEL_HEIGHT));
			setAlphaMapFromColMap();
			lastGenLscapeType = pLandscapeType;
		}


		/// <summary>
		/// Paints each column from its surface height down. First come 30 rows of grass (ground
		/// type 2), then 20 rows of ground darkened toward the top, then plain ground (type 1), all
		/// solid. Rows above the surface stay transparent (type 0) and non-solid. The type grid
		/// drives antialiaseLandscape, which here only works near the surface.
		/// </summary>
		Color[] processCustomLscape(LandscapeType pLandscapeType, Color[] inputGroundTexData, Color[] grassTextureData, int[] finishedCoords, bool[] colData)
		{
			int[,] groundTypes = new int[LEVEL_WIDTH, LEVEL_HEIGHT];
			int pos;
			int count = 0;

			Color[] groundTextureData = new Color[inputGroundTexData.Length];

			for (int x = 0; x < LEVEL_WIDTH; x++)
			{
				count = finishedCoords[x];

				int stack = 0;
				int level = count;
				// Clipped to LEVEL_HEIGHT, so a low surface can't run past the bottom row.
				int floor = Math.Min(count + 30, LEVEL_HEIGHT);

				//within here is grass
				pos = Landscape.ColorPos(x, level, LEVEL_WIDTH);
				for (int y = level; y < floor; y++)
				{
					groundTextureData[pos] = grassTextureData[pos];
					colData[pos] = true;
					groundTypes[x, y] = 2;
					pos += LEVEL_WIDTH;
				}

				level = floor;
				floor = Math.Min(count + 50, LEVEL_HEIGHT);
				//within here is brown ground
				for (int y = level; y < floor; y++)
				{
					// Brightness rises quadratically from 0.25 on the first ground row to about
					// 0.93 on the twentieth (stack 19: 0.25 + 0.75·361/400), so the ground just
					// under the grass starts dark.
					float ratio = 0.25f + 0.75f * ((float)stack * stack / 400);

					Color c = inputGroundTexData[pos];

					c.R = (byte)(c.R * ratio);
					c.G = (byte)(c.G * ratio);
					c.B = (byte)(c.B * ratio);

					groundTextureData[pos] = c;
					colData[pos] = true;
					groundTypes[x, y] = 1;
					pos += LEVEL_WIDTH;
					stack++;
				}

				level = floor;
				//within here is the rest of the ground
				for (int y = level; y < LEVEL_HEIGHT; y++)
				{
					colData[pos] = true;
					groundTypes[x, y] = 1;
					groundTextureData[pos] = inputGroundTexData[pos];
					pos += LEVEL_WIDTH;
				}
			}

			if (pLandscapeType == LandscapeType.Cheesetastic)
			{
				groundTextureData = addCheeseHoles(groundTextureData, finishedCoords);
			}

			// Passing finishedCoords limits antialiasing to bands around the surface and around
			// the grass/ground boundary.
			groundTextureData = antialiaseLandscape(groundTypes, groundTextureData, 0, LEVEL_WIDTH, finishedCoords);

			return groundTextureData;
		}



		/// <summary>
		/// Stamps a feature texture with its top-left at (xCoord − width/2, yCoord), randomly
		/// mirrored. A feature pixel is used only where it is not near-transparent and the level
		/// pixel is not fully opaque. Features therefore show against empty space but never cover
		/// opaque ground.
		/// </summary>
		Color[] addFeatureTex(LandscapeType pLandscapeType, int featureIndex,  Color[] textureData, Color[] featureTexData, bool[] colData, int xCoord, int yCoord, Point featDimen)
		{
			//make them like a linear interpolation between background and feature tex.
			//also know about alpha value in feature tex and use this.
			int dir = 0;
			int choice = levelGenRandom.Next(2);
			if (choice == 0)
			{
				dir = 1;
			}
			else if (choice == 1)
			{
				dir = -1;
			}

			//mirroring specific features
			if ((pLandscapeType == LandscapeType.Gothic && featureIndex == 4)
				|| (pLandscapeType == LandscapeType.Cheesetastic && featureIndex == 2))
			{
				// These two features are always drawn unmirrored.
				dir = 1;
			}


			int startX = xCoord;
			startX -= featDimen.X / 2;
			int startY = yCoord;

			// dir = 1 walks the feature's columns left to right. dir = −1 starts at the last
			// column, so the stamp comes out mirrored while startX still advances rightward.
			int x = dir == 1 ? 0 : featDimen.X - 1;
			while (x >= 0 && x < featDimen.X)
			{
				for (int j = 0; j < featDimen.Y; j++)
				{
					yCoord = startY + j;
					//within bounds    not transparent          Y with level.
					if (withinBounds(Landscape.ColorPos(startX, yCoord, LEVEL_WIDTH)) && !isTrans(x, j, featDimen.X, featureTexData) && yCoord < Landscape.LEVEL_HEIGHT && yCoord >= 0 && startX >= 0 && startX < Landscape.LEVEL_WIDTH)
					{
						int index = Landscape.ColorPos(startX, yCoord, LEVEL_WIDTH);
						Color groundTexAtIndex =  textureData[index];
						if (groundTexAtIndex.A < 255)
						{
							// The ground's own alpha is its weight in the blend: ground alpha 0
							// gives pure feature colour, and 128 gives about half and half.
							// Feature pixels with alpha 40 or more become solid and are marked in
							// isFeature.
							float alphaRatio = groundTexAtIndex.A / 255f;
							Color featureTexAtIndex = featureTexData[Landscape.ColorPos(x, j, featDimen.X)];
							textureData[index] = new Color((featureTexAtIndex.ToVector4() * (1 - alphaRatio)) + (groundTexAtIndex.ToVector4() * alphaRatio));
							bool needsAddToCollidableLand = featureTexAtIndex.A >= 40;
							colData[index] |= needsAddToCollidableLand;
							isFeature[index] = needsAddToCollidableLand;
						}
					}
				}
				startX += 1;
				x += dir;
			}

			return textureData;
		}


		/// <summary>
		/// Maps a level pixel index to a layout index after shifting by the centring offset.
		/// Clamping makes pixels outside the layout repeat its nearest edge. With a 1400-wide
		/// layout xOffset is 100, so level x = 50 reads layout x = 0 and x = 150 reads x = 50.
		/// </summary>
		private int clampMonoIndex(MonoLevelData data, int i, int xOffset, int yOffset)
		{
			int x = i % LEVEL_WIDTH;
			int y = i / LEVEL_WIDTH;
			var xClamped = MathHelper.Clamp(x - xOffset, 0, data.levelDim.X-1);
			var yClamped = MathHelper.Clamp(y - yOffset, 0, data.levelDim.Y-1);
			return xClamped + yClamped*data.levelDim.X;
		}

		/// <summary>
		/// Fills the buffer named textureData (the tiled ground copy) from the current monochrome
		/// layout, centred horizontally and aligned to the bottom of the level. Layout type 0 gives
		/// transparency, 1 ground and 2 grass, and collisionMap is set to match; any other value
		/// throws. Feature spots, cheese holes and start positions are shifted by the same offset
		/// before features and holes are added.
		/// </summary>
		Color[] processMonoLscape(int numberOfFeatures, int levNum, LandscapeType pLandscapeType, Color[] monoData, Color[] textureData, Color[] grassTex, bool[] colData)
		{
            current_monoLevData = new MonoLevelData(levNum);
            // Centre horizontally && put at the bottom.
            var xOffset = (this.finishedLandscapeTex.Width - current_monoLevData.levelDim.X) / 2;
            var yOffset = this.finishedLandscapeTex.Height - current_monoLevData.levelDim.Y;
            var hasOffset = xOffset != 0 || yOffset != 0;

			int overallCount = LEVEL_WIDTH * LEVEL_HEIGHT;
			float ratio;

			Color lightGround = Color.White;
			Color clippedToTrans = transparent;

            for (int i = 0; i < overallCount; i++)
            {
                var index = hasOffset ? clampMonoIndex(current_monoLevData, i, xOffset, yOffset) : i;
				switch (current_monoLevData.groundTypes[index])
				{
					case 0: //transparent
						lightGround = clippedToTrans;
						colData[i] = false;
						break;
					case 1: //brown ground
						lightGround = textureData[i];
						colData[i] = true;
						break;
					case 2: //green grass
						lightGround = grassTex[i];
						colData[i] = true;
						break;
					default: //impossible
						throw new Exception();
				}

				// In Mono overlay format the overlay darkens the pixel (255 turns it black, 0
				// leaves it as is), and the layout supplies the alpha.
				if (current_monoLevData.overlayFormat == MonoLevelData.OverlayFormat.Mono)
				{
					ratio = 1f - current_monoLevData.overlayA[index] / 255f;
					lightGround = new Color(lightGround.ToVector3() * ratio);
					lightGround.A = current_monoLevData.GroundAlpha[index];
				}

				textureData[i] = lightGround;
			}

			//doesn't serve any purpose afaik?
			Texture2D tex = new Texture2D(Game1.theGame.GraphicsDevice, LEVEL_WIDTH, LEVEL_HEIGHT);
			tex.SetData(textureData);

			// Candidate spots come in layout coordinates, so they are shifted below along with the
			// holes and start positions.
			List<MonoFeatCoord> viableFeatureLocs = selectFeatLocs(current_monoLevData, numberOfFeatures, pLandscapeType);
			// If the monolevel has been offset from (0,0) we need to mask out the border around the ground via one of the available methods.
			if (hasOffset)
			{
                // Offset all the features.
                foreach (var cheese in current_monoLevData.cheeseHoles.SelectMany(x => x))
                {
                    // Cheese hole entries are objects changed in place, so the shift persists in
                    // current_monoLevData for addCheeseHoles.
                    cheese.Pos = new Point(cheese.Pos.X + xOffset, cheese.Pos.Y + yOffset);
                }

                foreach (var featureLocation in viableFeatureLocs)
                {
                    featureLocation.Coords = new Point(featureLocation.Coords.X + xOffset, featureLocation.Coords.Y + yOffset);
                }
                // Offset the start positions as well.
                current_monoLevData.startPositions = current_monoLevData.startPositions.Select(coord => new Point(coord.X + xOffset, coord.Y + yOffset)).ToList();
			}
			viableFeatureLocs = chooseMonoFeats(viableFeatureLocs);
			textureData = addMonoFeatures(pLandscapeType, textureData, colData, viableFeatureLocs);

			if (pLandscapeType == LandscapeType.Cheesetastic)
			{
				textureData = addCheeseHoles(textureData, null);
			}

			return textureData;
		}


		/// <summary>
		/// Alternative path that derives grass, ground and transparency from a white-keyed image.
		/// White is empty. The first 30 solid pixels under each empty run become grass, and the
		/// next 22 are darkened, most strongly at the top. The remaining pixels keep the ground
		/// colour.
		/// </summary>
		Color[] processMonoLscapeOld(int numberOfFeatures, int levNum, LandscapeType pLandscapeType, Color[] monoData, Color[] textureData, Color[] grassTex, bool[] colData)
		{
			MonoLevelData monoLevDat = new MonoLevelData(levNum);

			int[,] groundTypes = new int[LEVEL_WIDTH, LEVEL_HEIGHT];

			int maxGrassCountFromTop = 30;
			int groundStart = 22;

			for (int x = 0; x < LEVEL_WIDTH; x++)
			{
				bool groundFound = monoData[Landscape.ColorPos(x, 0, LEVEL_WIDTH)] != Color.White;
				int groundCountFromTop = maxGrassCountFromTop;
				int depthCount = 0;

				int stack = monoData[Landscape.ColorPos(x, 0, LEVEL_WIDTH)] == Color.White ? 0 : 1;
				int index = stack;

				for (int y = 0; y < Landscape.LEVEL_HEIGHT; y++)
				{
					int position = Landscape.ColorPos(x, y, LEVEL_WIDTH);

					if (monoData[position] == Color.White) //white is transparent
					{
						stack = 0;
						groundCountFromTop = maxGrassCountFromTop;
						depthCount = groundStart;
						groundFound = false;

						textureData[position] = transparent;
						colData[position] = false;
					}
					else
					{
						colData[position] = true;
						if (!groundFound)
						{
							groundFound = true;
							groundCountFromTop = 0;
						}

						if (groundCountFromTop < maxGrassCountFromTop)
						{
							groundCountFromTop++;
							depthCount = groundStart;
							textureData[position] = grassTex[Landscape.ColorPos(x, y, LEVEL_WIDTH)];
							stack = 2;
						}
						else
						{
							if (depthCount > 0)
							{
								depthCount--;

								int r = depthCount * depthCount;
								textureData[Landscape.ColorPos(x, y, LEVEL_WIDTH)] = new Color(((Color.Black.ToVector3() * r) + (textureData[Landscape.ColorPos(x, y, LEVEL_WIDTH)].ToVector3() * (400 - (float)r))) / 400);
							}
							stack = 1;
						}
					}
					groundTypes[x, y] = index = stack;
				}
			}


			textureData = antialiaseLandscape(groundTypes, textureData);


			List<MonoFeatCoord> viableFeatureLocs = selectFeatLocs(monoLevDat, numberOfFeatures, pLandscapeType);
			textureData = addMonoFeatures(pLandscapeType, textureData, colData, viableFeatureLocs);

			if (pLandscapeType == LandscapeType.Cheesetastic)
			{
				textureData = addCheeseHoles(textureData, null);
			}

			return textureData;
		}

		/// <summary>
		/// Punches round holes into the buffer. With finishedCoords (custom levels) it tries 600
		/// random centres. It keeps those that stay 8 pixels clear of earlier holes and whose
		/// circle of radius plus 45 lies wholly below the surface, then carves them at the end when
		/// the level type is Custom. Without finishedCoords (monochrome levels), the first try that
		/// passes the spacing test carves one randomly chosen hole set from the current layout and
		/// ends the loop.
		/// </summary>
		public Color[] addCheeseHoles(Color[] textureData, int[] finishedCoords)
		{
			int extraSpaceBetweenCraters = 8;
			int protectionRadius = 45;
			int triesForTotalHoles = 600;

			List<Vector2> positions = new List<Vector2>();
			List<float> radii = new List<float>();

			int holesSoFar = 0;
			Vector2 pos = Vector2.Zero;
			for (; holesSoFar < triesForTotalHoles; holesSoFar++)
			{
				pos = new Vector2(Game1.randFloat(0, LEVEL_WIDTH), Game1.randFloat(0, LEVEL_HEIGHT));
				int[] radii_array = { 94, 78, 65, 44 };
				// The radius shrinks as tries go on, using index (try/600)^0.3 × 4. About the
				// first 6 tries use 94, up to about try 60 use 78, up to about try 230 use 65, and
				// the rest use 44, so big holes get first pick of the space.
				double fraction = Math.Pow((double)(holesSoFar / (double)triesForTotalHoles), 0.3);

				int holeIndex = (int)(radii_array.Length * fraction);
				float holeRadius = radii_array[holeIndex];

				bool placeFound = true;
				int loopNum = 0;
				foreach (Vector2 posToCheck in positions)
				{
					float distance = Vector2.Distance(pos, posToCheck);
					float otherRadius = (int)radii[loopNum];
					if (distance < holeRadius + otherRadius + extraSpaceBetweenCraters)
					{
						placeFound = false;
						break;
					}
					++loopNum;
				}

				if (placeFound)
				{
					if (finishedCoords != null) // for random levels
					{
						// holeDist is the hole radius plus the 45-pixel protection margin; a 65
						// hole checks the columns within 110 pixels of its centre.
						int holeDist = (int)holeRadius + protectionRadius;

						float secondRe = (float)Math.Pow(holeDist, 2);

						int xMin = (int)pos.X - holeDist;
						int xMax = (int)pos.X + holeDist;
						bool outsideCrater = true;

						for (int x = xMin; x < xMax; x++)
						{
							if (x > 0 && x < LEVEL_WIDTH)
							{
								//see if stepping in from top if vert coord goes True
								float y = pos.Y - finishedCoords[x];
								// In this column the centre lies above the land, so the try is
								// rejected.
								if (y < 0)
								{
									outsideCrater = false;
									break;
								}

								float xToUse = (float)Math.Pow(x - (int)pos.X, 2);
								int yMult = (int)(secondRe - (xToUse));

								// Rejects the try when this column's surface point lies inside the
								// protection circle (y² < holeDist² − dx²).
								if ((float)Math.Pow(y, 2) < yMult)
								{
									outsideCrater = false;
									break;
								}
							}
						}

						if (outsideCrater)
						{
							positions.Add(pos);
							radii.Add(holeRadius);
						}
					}
					else //for monochrome levels
					{
						// Chooses one of the layout's hole sets at random, carves all of it
						// synchronously, then leaves the try loop.
						int levIndex = Landscape.levelGenRandom.Next(Landscape.current_monoLevData.cheeseHoles.Count);
						var levelSpecificCheeses = Landscape.current_monoLevData.cheeseHoles[levIndex];
						for (int i = 0; i < levelSpecificCheeses.Count; i++)
						{
							var tempCheeseHole = levelSpecificCheeses[i];
							textureData = addCraterHole(textureData, new Vector2(tempCheeseHole.Pos.X, tempCheeseHole.Pos.Y), (int)tempCheeseHole.HoleRadius, false);
						}
						break;
					}
				}
			}

			if (GameVariables.typeOfLevel == TypeOfLevel.Custom)
			{
				for (int i = 0; i < positions.Count; i++)
				{
					textureData = addCraterHole(textureData, positions[i], (int)radii[i], false);
				}
			}

			return textureData;
		}

		


		/// <summary>
		/// Clears a disc of the given radius to transparent and non-solid, and darkens a 5-pixel
		/// ring outside it. The ring is opaque over most of its width but clear at the hole edge.
		/// Its colour goes from the original at the outer edge to black within 1.5 pixels. With
		/// async true the work runs on a task, and the array may be returned before it is finished;
		/// the collisionMap lock serialises it against other edits.
		/// </summary>
		public Color[] addCraterHole(Color[] colorData, Vector2 origin, int radius, bool async = true)
		{
			Action method = () => 
			{ 
			int oldRadius = radius;
			radius += 5;

			int outerRadius = radius * 2;

			float brushradius = oldRadius * oldRadius;
			float radiusSquared = radius * radius;
				int centerX_i = (int)Math.Round(origin.X);
				int centerY_i = (int)Math.Round(origin.Y);
				int X = centerX_i - radius;
				int Y = centerY_i - radius;
				#region pre-calculate bounds
				int minX = Math.Max(0, X);
				int maxX = Math.Min(Landscape.LEVEL_WIDTH, X + outerRadius);
				int minY = Math.Max(0, Y);
				int maxY = Math.Min(Landscape.LEVEL_HEIGHT, Y + outerRadius);
				#endregion
				lock (this.collisionMap)
				{
					for (int i = minX; i < maxX; i++)
					{
						int xPos = i - X - radius;

						for (int j = minY; j < maxY; j++)
						{
							int yPos = j - Y - radius;
							int index = Landscape.ColorPos(i, j, Landscape.LEVEL_WIDTH);
							Vector2 pos = new Vector2(xPos, yPos);
							float sqLength = pos.LengthSquared();

							if (sqLength <= brushradius)
							{
								this.collisionMap[index] = false;
								colorData[index] = Color.Transparent;
							}
							else if (sqLength <= radiusSquared)
							{
								float length = (float)Math.Sqrt(sqLength);

								float distFromOuter = radius - length;
								float alpha = Math.Min(distFromOuter / 1.5f, 1f);
								alpha *= alpha;
								distFromOuter = length - oldRadius;
								float alpha2 = 1f - Math.Min(distFromOuter / 1.5f, 1f);
								alpha2 *= alpha2;

								Color pixelColor = colorData[index];
								Vector3 color = pixelColor.ToVector3();
								float pixelColorRatio = pixelColor.A / 255f;

								// calculate the colour including the alpha of the new crater ring
								// and the background (while normalizing the rgb values, so it's not divided by a ~0 value if the ring alpha is 1)
								float resultingAlpha = alpha + pixelColorRatio * (1 - alpha);
								// For example, an opaque pixel under ring weight 0.5 gives
								// resultingAlpha 1 and keeps half its colour.
								Vector3 noAlphaResult = pixelColorRatio * (1 - alpha) * color / resultingAlpha;

								colorData[index] = new Color(new Vector4(noAlphaResult, 1 - alpha2));
							}
						}
					}
				}
			};
			if (async)
			{
				Task.Factory.StartNew(method);
			}
			else
			{
				method();
			}

			return colorData;
		}

		/// <summary>
		/// Antialiases the whole height of every column.
		/// </summary>
		public Color[] antialiaseLandscape(int[,] groundTypes, Color[] textureData)
		{
			return antialiaseLandscape(groundTypes, textureData, 0, LEVEL_WIDTH, null);
		}

		/// <summary>
		/// Darkens pixels near boundaries using the groundTypes grid. For each non-empty pixel it
		/// sums weights of 17 − |dx·dy| over a 9×9 window, from 17 at the centre to 1 at the
		/// corners. Neighbours of another solid type add to found, and empty neighbours add to
		/// found2. Decisions read only groundTypes, so writing colours in place doesn't affect
		/// later pixels. With finishedCoords only rows within 8 of the surface and 22–37 below it
		/// are processed; without it, every row is.
		/// </summary>
		public Color[] antialiaseLandscape(int[,] groundTypes, Color[] textureData, int StartX, int Width, int[] finishedCoords)
		{
			{
				int x = 0;
				// Creating a method so it's more readable.
				Action<int, int> antiAlise = delegate(int StartY, int EndY)
				{
					int colPos = Landscape.ColorPos(x, StartY, Landscape.LEVEL_WIDTH);
					for (int y = StartY; y < EndY; y++)
					{
						//this pixel is an interesting ground type
						int groundType = groundTypes[x, y];
						if (groundType != 0)
						{
							int found = 0;
							int found2 = 0;
							int endX = Math.Min(x + 4, 1599);
							int endY = Math.Min(y + 4, 897);
							int startX = Math.Max(x - 4, 0);
							int startY = Math.Max(y - 4, 0);
							for (int x2 = startX, x3 = -4; x2 <= endX; x2++, x3++)
								for (int y2 = startY, y3 = -4; y2 <= endY; y2++, y3++)
								{
									int nearType = groundTypes[x2, y2];
									if (nearType == 0)
									{
										found2 += 17 - Math.Abs(x3 * y3);
									}
									else if (nearType != groundType)
									{
										found += 17 - Math.Abs(x3 * y3);
									}
								}

							float ratio;
							// Against another solid type, a sum of 280 or more turns the pixel
							// black. A sum of 191–279 blends toward black by ((found − 190)/90)²;
							// 235 gives 0.25.
							if (found >= 280)
							{
								textureData[colPos] = Color.Black;
							}
							else if (found > 190)
							{
								ratio = (found - 190) / 90f;
								ratio *= ratio;
								textureData[colPos] = new Color(Color.Black.ToVector3() * ratio + textureData[colPos].ToVector3() * (1f - ratio));
							}

							if (found2 > 0)
							{
								// Against empty space, a sum of 400 or more makes the pixel
								// transparent black with alpha (clamped 1 − (found2 − 400)/150)²;
								// 475 gives 0.25. A sum of 90–399 gives opaque black, and anything
								// lower blends toward black by (found2/90)², drawing a dark
								// outline along the surface.
								if (found2 >= 400)
								{
									ratio = MathHelper.Clamp(1f - (found2 - 400) / 150f, 0f, 1f);
									ratio *= ratio;
									textureData[colPos] = new Color(0f, 0f, 0f, ratio);
								}
								else if (found2 >= 90)
								{
									textureData[colPos] = Color.Black;
								}
								else
								{
									ratio = found2 / 90f;
									ratio *= ratio;
									textureData[colPos] = new Color(Color.Black.ToVector3() * ratio + textureData[colPos].ToVector3() * (1f - ratio));
								}
							}
						}
						colPos += LEVEL_WIDTH;
					}
				};
				// x is shared with the delegate, which reads the current column through it.
				int lastX = Math.Min(StartX + Width, LEVEL_WIDTH);
				for (x = StartX; x < lastX; x++)
				{
					if (finishedCoords != null)
					{
						int yDiv = finishedCoords[x];
						antiAlise(Math.Max(0, yDiv - 8), Math.Min(LEVEL_HEIGHT, yDiv + 8));
						antiAlise(Math.Max(0, yDiv + 22), Math.Min(LEVEL_HEIGHT, yDiv + 38));
					}
					else
					{
						antiAlise(0, LEVEL_HEIGHT);
					}
				}


			}

			return textureData;
		}

		/// <summary>
		/// Picks numFeatBunches centres among the layout's feature spots. Each centre gets up to
		/// 300 tries to land at least 100 pixels from earlier centres, and the last try is kept
		/// otherwise. Around each centre it gathers neighbouring spots by walking the list both
		/// ways. It then chooses 5–7 spots (Next excludes the upper bound), giving each a weighted
		/// random feature that fits the free space above it.
		/// </summary>
		private List<MonoFeatCoord> selectFeatLocs(MonoLevelData monoLevDat, int numFeatBunches, LandscapeType pLandscapeType)
		{
			List<MonoFeatCoord> featureLocs = new List<MonoFeatCoord>();
			int minBunchDistance = 100;
			int bunchRange = 100;
			int minFeatsPerBunch = 5;
			int maxFeatsPerBunch = 8;

			List<Tuple<int, Point>> bunchCentres = new List<Tuple<int, Point>>();
			for (int i = 0; i < numFeatBunches; i++)
			{
				Tuple<int, Point> chosen;
				bool tooClose = false;
				int attempts = 0;
				do
				{
					int coordIndex = levelGenRandom.Next(monoLevDat.featureCoords.Count);
					Point coord = monoLevDat.featureCoords[coordIndex];
					chosen = new Tuple<int, Point>(coordIndex, coord);
					tooClose = false;
					foreach (Tuple<int, Point> other in bunchCentres)
					{
						if (Vector2.Distance(new Vector2(other.Item2.X, other.Item2.Y), new Vector2(coord.X, coord.Y)) < minBunchDistance)
						{
							tooClose = true;
							break;
						}
					}
					attempts++;
				}
				while (tooClose && attempts < 300);
				bunchCentres.Add(chosen);
			}

			foreach (Tuple<int, Point> centre in bunchCentres)
			{
				List<Point> nearbyCoords = new List<Point>();
				int centreIndex = centre.Item1;
				Point centrePos = centre.Item2;
				List<Point> coords = monoLevDat.featureCoords;
				bool doneBackwards = false;
				bool doneForwards = false;
				int step = 1;
				// Each direction stops at the first spot more than 100 pixels away in X, so only
				// spots adjacent in list order are reached. Spots within range in X but 100 or
				// more away in Y are skipped without stopping the walk.
				do
				{
					int coordIndex;
					if (!doneForwards)
					{
						coordIndex = centreIndex + step;
						if (coordIndex >= coords.Count || Math.Abs(coords[coordIndex].X - centrePos.X) > bunchRange)
						{
							doneForwards = true;
						}
						else if (Math.Abs(coords[coordIndex].Y - centrePos.Y) < bunchRange)
						{
							nearbyCoords.Add(coords[coordIndex]);
						}
					}
					if (!doneBackwards)
					{
						coordIndex = centreIndex - step;
						if (coordIndex < 0 || Math.Abs(coords[coordIndex].X - centrePos.X) > bunchRange)
						{
							doneBackwards = true;
						}
						else if (Math.Abs(coords[coordIndex].Y - centrePos.Y) < bunchRange)
						{
							nearbyCoords.Add(coords[coordIndex]);
						}
					}
					step++;
				}
				while (!doneBackwards || !doneForwards);

				int lscape = (int)pLandscapeType;
				int featsInBunch = levelGenRandom.Next(minFeatsPerBunch, maxFeatsPerBunch);
				for (int j = 0; j < featsInBunch; j++)
				{
					Point location = nearbyCoords[levelGenRandom.Next(nearbyCoords.Count)];
					List<Tuple<int, int>> bins = monoLevDat.featureBinData[location];
					List<int> fittingFeatures = new List<int>();
					for (int feat = 0; feat < 6; feat++)
					{
						Point featDimen = loadedFeatureDimensions[lscape][feat];
						// The feature's width selects a bin of free-space data, capped at bin 4,
						// and the feature fits only if its height is below that bin's space above.
						// If binWidth were 20, a 50-wide feature would use bin 2.
						int bin = Math.Min(featDimen.X / monoLevDat.binWidth, 4);
						int spaceAbove = bins[bin].Item2;
						if (featDimen.Y < spaceAbove)
						{
							fittingFeatures.Add(feat);
						}
					}

					if (fittingFeatures.Count > 0)
					{
						List<KeyValuePair<int, int>> probWeightedOptions = new List<KeyValuePair<int, int>>();
						for (int k = 0; k < fittingFeatures.Count; k++)
						{
							probWeightedOptions.Add(new KeyValuePair<int, int>(fittingFeatures[k], GameConstants.featureChances[lscape, fittingFeatures[k]]));
						}
						int featureIndex = Game1.theGame.weightedRandom(probWeightedOptions, levelGenRandom);
						// Maps 0 to −1 and keeps 1, giving a mirror direction of ±1 stored with
						// the spot.
						int dir = levelGenRandom.Next(2);
						if (dir == 0)
						{
							dir = -1;
						}
						Point dimen = loadedFeatureDimensions[(int)pLandscapeType][featureIndex];
						MonoFeatCoord featCoord = new MonoFeatCoord(featureIndex, dimen.X, dimen.Y, location, dir);
						featureLocs.Add(featCoord);
					}
				}
			}
			return featureLocs;
		}

		/// <summary>
		/// Draws LvlCnfg_features × 3.2 candidates with replacement (5 gives 16 draws). For each it
		/// adds a bunch of 2–4 nearby candidates. The result lists the bunches followed by the
		/// drawn candidates, so a spot can appear more than once.
		/// </summary>
		private List<MonoFeatCoord> chooseMonoFeats(List<MonoFeatCoord> mfcs)
		{
			float featureMultiplier = 3.2f;
			int minBunchSize = 2;
			int maxBunchSize = 5;

			List<MonoFeatCoord> chosenFeats = new List<MonoFeatCoord>();
			for (int i = 0; i < GameVariables.LvlCnfg_features * featureMultiplier; i++)
			{
				chosenFeats.Add(mfcs[levelGenRandom.Next(0, mfcs.Count)]);
			}

			List<MonoFeatCoord> result = new List<MonoFeatCoord>();
			foreach (MonoFeatCoord chosen in chosenFeats)
			{
				int bunchSize = levelGenRandom.Next(minBunchSize, maxBunchSize);
				List<MonoFeatCoord> bunch = getFeatBunch(chosen, mfcs, bunchSize);
				result.AddRange(bunch);
			}
			result.AddRange(chosenFeats);
			return result;
		}

		/// <summary>
		/// Shuffles the shared list in place, then returns up to numBunchToGet other spots inside a
		/// box 22 pixels either side of the chosen one in X and 7 in Y. The box is widened by the
		/// 1-unit sphere used for the test.
		/// </summary>
		private static List<MonoFeatCoord> getFeatBunch(MonoFeatCoord chosen, List<MonoFeatCoord> mfcs, int numBunchToGet)
		{
			int foundCount = 0;
			List<MonoFeatCoord> bunch = new List<MonoFeatCoord>();
			Shuffle(mfcs, levelGenRandom);
			foreach (MonoFeatCoord other in mfcs)
			{
				if (!object.ReferenceEquals(chosen, other))
				{
					int boxHeight = 15;
					int boxWidth = 45;
					int left = chosen.Coords.X - boxWidth / 2;
					int right = chosen.Coords.X + boxWidth / 2;
					int top = chosen.Coords.Y - boxHeight / 2;
					int bottom = chosen.Coords.Y + boxHeight / 2;
					BoundingBox area = new BoundingBox(new Vector3(left, top, 0f), new Vector3(right, bottom, 0f));
					BoundingSphere otherPoint = new BoundingSphere(new Vector3(other.Coords.X, other.Coords.Y, 0f), 1f);
					if (area.Intersects(otherPoint))
					{
						bunch.Add(other);
						foundCount++;
						if (foundCount == numBunchToGet)
						{
							return bunch;
						}
					}
				}
			}
			return bunch;
		}

		/// <summary>
		/// Stamps each chosen spot's feature with its bottom 18 pixels below the spot, as
		/// generateCustomLevel does. Spots with X at 0 or beyond either edge are skipped.
		/// </summary>
		private Color[] addMonoFeatures(LandscapeType pLandscapeType, Color[] textureData, bool[] colData, List<MonoFeatCoord> viableFeatureLocs)
		{
			foreach (MonoFeatCoord featCoord in viableFeatureLocs)
			{
				Color[] featureTexData = loadedFeatureTextures[(int)pLandscapeType][featCoord.FeatureNum];
				if (featCoord.Coords.X > 0 && featCoord.Coords.X < LEVEL_WIDTH)
				{
					int yCoord = featCoord.Coords.Y - featCoord.Height + 18;
					textureData = addFeatureTex(pLandscapeType, featCoord.FeatureNum, textureData, featureTexData, colData, featCoord.Coords.X, yCoord, new Point(featCoord.Width, featCoord.Height));
				}
			}
			return textureData;
		}

		/// <summary>
		/// Weighted pick over the theme's six feature chances. It rolls a value in [0, total) into
		/// randDir and returns the first index whose running total reaches that value.
		/// </summary>
		private int chooseRandomFeature(LandscapeType pLandscapeType, out int randDir)
		{
			int totalChance = 0;
			int chosen = -1;
			int runningTotal;
			for (int i = 0; i < 6; i++)
			{
				totalChance += GameConstants.featureChances[(int)pLandscapeType, i];
			}
			randDir = levelGenRandom.Next(totalChance);
			chosen = -1;
			runningTotal = 0;
			for (int i = 0; i < 6; i++)
			{
				runningTotal += GameConstants.featureChances[(int)pLandscapeType, i];
				if (runningTotal >= randDir)
				{
					chosen = i;
					break;
				}
			}
			return chosen;
		}

        void test(Point pt, int x, int y)
        {

        }

        /// <summary>
        /// Walks a square spiral outward from (0, 0), turning at the corners, for max(WIDTH,
        /// HEIGHT)² steps. It returns the offsets that fall inside the box ±WIDTH/2 by ±HEIGHT/2,
        /// nearest rings first.
        /// </summary>
        List<Point> getSpiralChkPoints(Point startPoint, int WIDTH, int HEIGHT)
        {
			var points = new List<Point>();

            int dx = 0;
            int dy = -1;
            int x, y;
            x = y = 0;
            var arrayLength = Math.Max(WIDTH, HEIGHT);
            int aLength2 = arrayLength * arrayLength;
            for (int i = 0; i < aLength2; i++)
            {
                if (-WIDTH / 2 <= x && x <= WIDTH / 2 && -HEIGHT / 2 <= y && y <= HEIGHT / 2)
                {
                    points.Add(new Point(x, y));
                }
                if ((x == y) || ((x < 0) && (x == -y)) || ((x > 0) && (x == 1 - y)))
                {
                    int _ = dx;
                    dx = -dy;
                    dy = _;
                }
                x += dx;
                y += dy;
            }
			return points;
        }

		
		/// <summary>
		/// Row-major index; ColorPos(3, 2, 1600) = 3203.
		/// </summary>
		public static int ColorPos(int x, int y, int width)
		{
			return y * width + x;
		}


		/// <summary>
		/// Clamps x to the given width and y to the level height before indexing, so lookups past
		/// the edges repeat the border pixel.
		/// </summary>
		public static int ColorPos_Clamped(int x, int y, int width)
		{
			x = MathHelper.Clamp(x, 0, width - 1);
			y = MathHelper.Clamp(y, 0, LEVEL_HEIGHT - 1);
			return ColorPos(x, y, width);
		}


		/// <summary>
		/// Rows above the level count as empty and the bottom six rows as solid, and x is pulled
		/// into 1..width−2. Anywhere else, a pixel is transparent when its collision value is
		/// false.
		/// </summary>
		public static bool isTrans(int x, int y, int width, bool[] gData)
		{
			if (y < 0)
			{
				return true;
			}
			else if (y >= (LEVEL_HEIGHT - 6))
			{
				return false;
			}
			else if (x < 1)
			{
				return isTrans(1, y, width, gData);
			}
			else if (x > width - 2)
			{
				return isTrans(width - 2, y, width, gData);
			}

			int colPos = ColorPos(x, y, width);

			return !gData[colPos];
		}

		/// <summary>
		/// Same edge rules, but here transparent means alpha below 40, the same cut-off
		/// addFeatureTex uses to make feature pixels solid.
		/// </summary>
		public static bool isTrans(int x, int y, int width, Color[] gData)
		{
            if (y < 0)
			{
				return true;
			}
			else if (y >= (LEVEL_HEIGHT - 6))
			{
				return false;
			}
			else if (x < 1)
			{
				return isTrans(1, y, width, gData);
			}
			else if (x > width - 2)
			{
				return isTrans(width - 2, y, width, gData);
			}

			int colPos = ColorPos(x, y, width);

			return gData[colPos].A < 40;
		}

		/// <summary>
		/// Lists an enum's values by reflecting over its public static fields, which are the enum
		/// members, in field order.
		/// </summary>
		public static System.Array GetValues(Type type)
		{
			System.Reflection.FieldInfo[] fields = type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

			System.Array results = Array.CreateInstance(type, fields.Length);
			for (int i = 0; i < fields.Length; i++)
			{
				results.SetValue(Enum.ToObject(type, fields[i].GetValue(null)), i);
			}

			return results;
		}

		//positions is origin. Size is explosion size
		public void clearCache(Vector2 position, CraterSize size)
		{
			// Clears the square origin ± size, which is the area makeCrater touches.
			int diameter = (int)size;
			Rectangle r = new Rectangle((int)position.X - diameter, (int)position.Y - diameter, diameter * 2, diameter * 2);
			clearCache(r);
		}
		/// <summary>
		/// Resets cached normals over the rectangle halved into cache cells, plus a margin of 1.5 ×
		/// StdNormCalcWidth cells on every side. A size-30 crater at (100, 200) gives rect (70,
		/// 170, 60, 60), i.e. cells x from 35 − margin to 64 + margin. The very first call only
		/// allocates the cache.
		/// </summary>
		public void clearCache(Rectangle rect)
		{
            int excessToClear = GameConstants.StdNormCalcWidth + GameConstants.StdNormCalcWidth / 2;
			if (normalCache == null)
			{
				normalCache = new Vector2?[LEVEL_WIDTH / 2, LEVEL_HEIGHT / 2];
				//clear all
			}
			else
			{
				// These are absolute loop ends: the rectangle's far edge in cache cells plus the
				// excess margin.
				int normalX = rect.X / 2 + rect.Width / 2 + excessToClear;
				int normalY = rect.Y / 2 + rect.Height / 2 + excessToClear;
				for (int x = rect.X / 2 - excessToClear; x < normalX; x++)
				{
					for (int y = rect.Y / 2 - excessToClear; y < normalY; y++)
					{
						if (x >= 0 && x < Landscape.LEVEL_WIDTH / 2 && y >= 0 && y < Landscape.LEVEL_HEIGHT / 2)
						{
							normalCache[x, y] = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// PresetLevelNo counts from 1, hence the −1 when reading PremadeIsCavern.
		/// </summary>
		public static bool isLevelCavern()
		{
			bool caverny = GameConstants.PremadeIsCavern[(int)GameVariables.PresetLevelNo - 1];
			return GameVariables.typeOfLevel == TypeOfLevel.Preset && caverny;
		}
		/// <summary>
		/// Fisher–Yates shuffle in place: each step swaps the last unshuffled element with a random
		/// one at or before it.
		/// </summary>
		public static void Shuffle<T>(List<T> list, Random random)
		{
			for (int i = list.Count; i > 1; --i)
			{
				int j = random.Next(i);
				T tmp = list[j];
				list[j] = list[i - 1];
				list[i - 1] = tmp;
			}
		}

		/// <summary>
		/// A queued crater: centre and size, as read by finaliseCraters.
		/// </summary>
		public struct Crater
		{
			public Vector2 origin;
			public CraterSize craterSize;

			public Crater(Vector2 origin, CraterSize craterSize)
			{
				this.origin = origin;
				this.craterSize = craterSize;
			}
		}

		/// <summary>
		/// Makes a one-dimensional height profile, one y per column, by layering octaves of
		/// cubic-interpolated random control points, then smoothing and flattening the edges.
		/// finishedCoords holds the result, and featureCoords holds the chosen feature x positions.
		/// </summary>
		public class LandscapeHeightMap
		{
			Random random;
			Point levelDim;
			LandscapeType landType;

			public int[] finishedCoords;
			public int[] featureCoords;
			int[] coords;
			int[] nextCoords;

			int points;
			int miniPoints;
			float divisor;

			public LandscapeHeightMap(int seed, LandscapeType pLandType, Point pLevelDim)
			{
				random = new Random(seed);
				levelDim = pLevelDim;
				landType = pLandType;
			}


			/// <summary>
			/// Generates a random heightmap
			/// </summary>
			public void initHeightMap(int numFeatures, Point[][] loadedFeatureDimensions)
			{
				// Starts with 8 segments of size/8 pixels (200 for 1600) and divisor 1. The arrays
				// get one extra slot so the last control point, at x = size, fits.
				int size = levelDim.X;

				points = 8;

				divisor = 1;

				coords = new int[size + 1];
				nextCoords = new int[size + 1];
				finishedCoords = new int[size + 1];
				finishedCoords = new int[size + 1];

				// Normal iteration across image

				miniPoints = size / points;

				setFinishedCoords();

				getFeatureCoords(numFeatures, loadedFeatureDimensions);
			}

			/// <summary>
			/// Picks up to numFeatClumps base x positions, giving each clump up to 100 tries. A
			/// position must have the surface at least 23 pixels above the bottom and a height
			/// difference under 12 to the points 10 pixels either side. It must also sit at least
			/// 0.75 × LEVEL_WIDTH/numFeatClumps from earlier picks (300 for 4 clumps). The method
			/// also sets the shared GameConstants.FeatureSteepnessAllowed to 12.
			/// </summary>
			public void getFeatureCoords(int numFeatClumps, Point[][] loadedFeatureDimensions)
			{
				if (numFeatClumps == 0)
				{
					featureCoords = new int[0];
					return;
				}
				GameConstants.FeatureSteepnessAllowed = 12;
				int featWidthFactor = 10;
				int featRandMoveBy = 40;
				double chanceOfMovingTexAgain = 0.8;

				List<int> temp = new List<int>();
				List<int> xCoordsOnly = new List<int>();

				int rangePerFeatureClump = LEVEL_WIDTH / numFeatClumps;

				for (int i = 0; i < numFeatClumps; i++)
				{
					bool distantEnough = false;
					int attempts = 0;
					do
					{
						int xPos = random.Next(0, levelDim.X);

						int xPos2 = MathHelper.Clamp(xPos, 0, levelDim.X - 1);

						int xoffSetPos0 = MathHelper.Clamp(xPos - featWidthFactor, 0, levelDim.X - 1);
						int xoffSetPos1 = MathHelper.Clamp(xPos + featWidthFactor, 0, levelDim.X - 1);

						int difference1 = Math.Abs(finishedCoords[xPos2] - finishedCoords[xoffSetPos0]);
						int difference2 = Math.Abs(finishedCoords[xPos2] - finishedCoords[xoffSetPos1]);

						if (finishedCoords[xPos2] < LEVEL_HEIGHT - 23 && difference1 < GameConstants.FeatureSteepnessAllowed && difference2 < GameConstants.FeatureSteepnessAllowed)
						{
							distantEnough = true;
						}

						/////section to make sure chosen values are at least a certain distance apart////
						if (distantEnough)
						{
							foreach (int j in xCoordsOnly)
							{
								bool breakOut = false;
								int amount = (int)(rangePerFeatureClump * 0.75f);
								if (Math.Abs(xPos2 - j) < amount)
								{
									distantEnough = false;
									breakOut = true;
								}
								if (breakOut)
								{
									break;
								}
							}
						}

						if (distantEnough)
						{
							xCoordsOnly.Add(xPos);
						}
						attempts++;
					}
					while (!distantEnough && attempts < 100);
				}

				for (int i = 0; i < xCoordsOnly.Count(); i++)
				{
					// Jitter runs from −40 to 39, since Next excludes the upper bound.
					int randX = xCoordsOnly[i] + random.Next(-featRandMoveBy, featRandMoveBy);
					int randX2 = MathHelper.Clamp(randX, 0, levelDim.X - 1);

					int offSetPos0 = MathHelper.Clamp(randX - featWidthFactor, 0, LEVEL_WIDTH - 1);
					int offSetPos1 = MathHelper.Clamp(randX + featWidthFactor, 0, LEVEL_WIDTH - 1);

					int difference1 = Math.Abs(finishedCoords[randX2] - finishedCoords[offSetPos0]);
					int difference2 = Math.Abs(finishedCoords[randX2] - finishedCoords[offSetPos1]);

					int posClamped = MathHelper.Clamp(xCoordsOnly[i], 0, levelDim.X - 1);

					if (finishedCoords[posClamped] < LEVEL_HEIGHT - 23 && difference1 < GameConstants.FeatureSteepnessAllowed && difference2 < GameConstants.FeatureSteepnessAllowed)
					{
						temp.Add(randX);
					}

					// With chance 0.8 the same clump is processed again, giving each clump a run
					// of jittered candidates, 5 tries on average. A candidate is kept only if the
					// slope test passes at its jittered x and the height test passes at the
					// clump's x.
					if (random.NextDouble() < chanceOfMovingTexAgain)
					{
						i--;
					}
				}

				featureCoords = temp.ToArray();
			}

			/// <summary>
			/// starts the process of generating the heightmap
			/// </summary>
			private void setFinishedCoords()
			{
				// Runs the first octave, then TerrainJagginess more octaves, each with twice as
				// many points at reduced amplitude, and sums them. It then shifts the result to
				// the middle of the landscape range, eases and flattens the edges, applies the
				// plateau passes and finishes with a 10-wide box blur.
				getCoords();

				// Create pixel-level changes in height


				coords = interpolateWholeArray(coords);

				// Halve points etc.
				updateVariables();

				for (int i = 0; i < GameVariables.TerrainJagginess; i++)
				{
					getNextCoords();

					nextCoords = interpolateWholeArray(nextCoords);

					updateVariables();

					finishedCoords = addArrays(coords, nextCoords);

					coords = finishedCoords;
				}


				// Map heightmap arrays to textures data
				for (int i = 0; i < finishedCoords.Length; i++)
				{
					// Octave values are centred on 0, so this moves the profile to the midpoint of
					// MinYofLandscape and MaxYofLandscape.
					finishedCoords[i] += (GameVariables.MaxYofLandscape + GameVariables.MinYofLandscape) / 2;
				}
				coords = finishedCoords;

				moveTowardsFlatness(90);
				flattenSides(40);
				applyPlateudness(0, LEVEL_WIDTH, GameVariables.LvlCnfg_Flatness);

				// Averages columns i−5..i+4, substituting the column's own value outside the
				// level. It works in place, so the left neighbours it reads are already smoothed.
				for (int i = 0; i < LEVEL_WIDTH; i++)
				{
					int tempHeight = 0;
					for (int j = -5; j < 5; j++)
					{
						if (i + j < 0 || i + j > 1599)
						{
							tempHeight += finishedCoords[i];
						}
						else
						{
							tempHeight += finishedCoords[i + j];
						}
					}
					finishedCoords[i] = tempHeight / 10;
				}
			}

			/// <summary>
			/// Pulls the outer dist columns on each side halfway toward the heights at columns
			/// dist−1 and 1599−dist.
			/// </summary>
			void moveTowardsFlatness(int dist)
			{
				int ref1 = finishedCoords[dist - 1];
				int ref2 = finishedCoords[1599 - dist];

				for (int i = 0; i < dist; i++)
				{
					finishedCoords[i] = (finishedCoords[i] / 2) + (ref1 / 2);
				}

				for (int i = 1599; i > 1599 - dist; i--)
				{
					finishedCoords[i] = (finishedCoords[i] / 2) + (ref2 / 2);
				}
			}

			/// <summary>
			/// Sets the outer dist columns on each side to the heights at columns dist−1 and
			/// 1599−dist, giving flat ground at the edges.
			/// </summary>
			void flattenSides(int dist)
			{
				int ref1 = finishedCoords[dist - 1];
				int ref2 = finishedCoords[1599 - dist];

				for (int i = 0; i < dist; i++)
				{
					finishedCoords[i] = ref1;
				}

				for (int i = 1599; i > 1599 - dist; i--)
				{
					finishedCoords[i] = ref2;
				}
			}



			/// <summary>
			/// Runs amount passes of a 1/4, 1/2, 1/4 smoothing kernel in place, clamping neighbours
			/// at the edges; more passes give flatter ground.
			/// </summary>
			void applyPlateudness(int xStart, int xCount, int amount)
			{
				for (int j = 0; j < amount; j++)
				{
					for (int i = xStart; i < xCount; i++)
					{
						int left = i - 1;
						int right = i + 1;
						if (left < 0)
						{
							left = 0;
						}
						if (right > 1599)
						{
							right = 1599;
						}

						finishedCoords[i] = (int)(finishedCoords[i] / 2f + finishedCoords[left] / 4f + finishedCoords[right] / 4f);
					}
				}
			}


			/// <summary>
			/// populates an array with random values
			/// </summary>
			private void getCoords()
			{
                // Control values fall in [−range/2, range/2) and sit every width/points pixels.
                int range = GameVariables.MaxYofLandscape - GameVariables.MinYofLandscape;
				for (int i = 0; i < points + 1; i++)
				{
					int coordY = (Landscape.levelGenRandom.Next(range) - (range/2));
					coords[(levelDim.X / points) * i] = coordY;
				}
			}

			/// <summary>
			/// gets a set of 2 0-255 heights from 'Points', then interpolates to 'fill in the gaps' using an interpolation function
			/// </summary>
			/// <param name="pCoords"></param>
			/// <returns></returns>
			private int[] interpolateWholeArray(int[] pCoords)
			{
				// Fills every column in place from the four control points around its segment.
				// This is sound because at a control point x is 0 and the cubic returns that
				// point's own value, so later columns still read the original control values.
				int v0Pos, v1Pos, v2Pos, v3Pos;
				double x;

				int[] source = pCoords;

				for (int lp1 = 0; lp1 < levelDim.X; lp1++)
				{
					v1Pos = (lp1 / miniPoints) * miniPoints;
					v0Pos = Math.Max(v1Pos - miniPoints, 0);
					v2Pos = Math.Min(v1Pos + miniPoints, levelDim.X);
					v3Pos = Math.Min(v1Pos + 2 * miniPoints, levelDim.X);

					x = (double)(lp1 - v1Pos) / (double)miniPoints;

					int y0 = source[v0Pos];
					int y1 = source[v1Pos];
					int y2 = source[v2Pos];
					int y3 = source[v3Pos];

					source[lp1] = interpolate(y0, y1, y2, y3, x);
				}
				return source;
			}

			/// <summary>
			/// Cubic for one segment: it returns pV1 at x = 0 and pV2 at x = 1, so neighbouring
			/// segments join, while pV0 and pV3 shape the curve in between. The result is truncated
			/// to int.
			/// </summary>
			private int interpolate(int pV0, int pV1, int pV2, int pV3, double pX)
			{
				//VARIABLE NAMES BORROWED FROM WIKIPEDIA
				double x = pX;
				int a = pV3 - pV2 - (pV0 - pV1);
				int y = pV0 - pV1 - a;
				int z = pV2 - pV0;
				int w = pV1;

				return (int)(Math.Pow(x, 3) * a + Math.Pow(x, 2) * y + z * x + w);

			}

			/// <summary>
			/// gets a second set of heights for a second 'pass'
			/// </summary>
			private void getNextCoords()
			{
                // Same as getCoords but divided by the current divisor, which shrinks each finer
                // octave's amplitude.
                int range = GameVariables.MaxYofLandscape - GameVariables.MinYofLandscape;
				for (int i = 0; i < points + 1; i++)
				{
					int coordY = (Landscape.levelGenRandom.Next(range) - (range/2));
					nextCoords[(levelDim.X / points) * i] = (int)(coordY / divisor);
				}
			}

			/// <summary>
			/// adds array elements together into a new array (for second pass effectively)
			/// </summary>
			/// <param name="ParrayA"></param>
			/// <param name="ParrayB"></param>
			/// <returns></returns>
			private int[] addArrays(int[] ParrayA, int[] ParrayB)
			{
				// Adds the two profiles column by column into a new array of levelDim.X entries.
				int[] a = ParrayA;
				int[] b = ParrayB;
				int[] c = new int[levelDim.X];

				for (int lp = 0; lp < levelDim.X; lp++)
				{
					int x = a[lp];
					int y = b[lp];

					int z = x + y;
					c[lp] = z;
				}
				return c;
			}

			/// <summary>
			/// helper method to move from one 'pass' to the next
			/// </summary>
			private void updateVariables()
			{
				// Moves to the next octave: twice the points, half the spacing (200, 100, 50, …)
				// and amplitude divided by a further Persistance factor.
				points *= 2;
				miniPoints = miniPoints / 2;
				divisor *= GameVariables.Persistance;
			}
		}
	}
}
