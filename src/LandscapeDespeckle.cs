/*
 * Erodes thin or loose bits of terrain left by craters. Pixels newly emptied by makeCrater wait in
 * newTransPixels. processNewTransPixels tests every pixel within 5 of each; where too little of a
 * pixel's 11×11 neighbourhood is solid, it clears the pixel in the copy collisionMap2 and queues
 * it in pixelsToTransNext. flipDespeckleDivUpdateArray then makes the copy current and the queue
 * the next seeds, so erosion spreads one ring per pass. DoDespeckle runs this pair on a
 * low-priority task once 16 alpha-map strips have been drawn.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Threading.Tasks;
using System.Threading;
using Color = Microsoft.Xna.Framework.Color;

namespace RoboCritters
{
	public partial class Landscape
	{
		Texture2D updateGroundTexture;

		/// <summary>
		/// Counts alphaMapUpdate strips; finaliseCraters increments it and the despeckle task
		/// resets it.
		/// </summary>
		int decayUpdateCount = 0;

		public bool[,] newTransPixels;
		public bool[,] pixelsToTransNext;

		/// <summary>
		/// Divisions changed in the current pass, and the working copy of collisionMap that the
		/// pass writes; flipDespeckleDivUpdateArray makes both current.
		/// </summary>
		public bool[,] despeckleDivsUpdate2;
		bool[] collisionMap2;

		/// <summary>
		/// Prevents a second despeckle task from starting while one is running.
		/// </summary>
		bool despeckleStarted = false;
		public int[,] despeckleDivsUpdateCounters;
		public bool[,] despeckleDivsUpdate;

		/// <summary>
		/// Starts a pass only after at least 16 strips, i.e. one full alpha-map sweep. The task
		/// resets the flag and the counter when it ends.
		/// </summary>
		public void DoDespeckle()
		{
			if (!despeckleStarted && decayUpdateCount >= 16)
			{
				despeckleStarted = true;
				Task.Factory.StartNew(delegate()
					{
						processNewTransPixels();
						flipDespeckleDivUpdateArray();
						decayUpdateCount = 0;
						despeckleStarted = false;
					}
				, CancellationToken.None, TaskCreationOptions.None, PriorityScheduler.Lowest);
			}
		}

		/// <summary>
		/// True if any division still has pending changes.
		/// </summary>
		public bool isDespeckleDivsToBeUpdated()
		{
			for (int xDiv = 0; xDiv < despeckleDivsUpdate.GetLength(0); xDiv++)
			{
				for (int yDiv = 0; yDiv < despeckleDivsUpdate.GetLength(1); yDiv++)
				{
					if (despeckleDivsUpdate[xDiv, yDiv])
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Processes the overall newly detected transparent pixels and renders them. Is async and may not be complete next cycle
		/// </summary>
		/// <returns></returns>
		public bool processNewTransPixels()
		{
			bool needFlip = false;
			// Everything runs under the collisionMap lock and reads collisionMap while writing
			// collisionMap2, so every decision in a pass sees the state from its start. done keeps
			// a pixel from being tested twice in one pass.
			lock (collisionMap)
			{
				bool[,] done = new bool[LEVEL_WIDTH, LEVEL_HEIGHT];
				despeckleDivsUpdate2 = new bool[despeckleDivsUpdate.GetLength(0), despeckleDivsUpdate.GetLength(1)];
				collisionMap2 = (bool[])collisionMap.Clone();

				for (int xDiv = 0; xDiv < despeckleDivsUpdate.GetLength(0); xDiv++)
				{
					for (int yDiv = 0; yDiv < despeckleDivsUpdate.GetLength(1); yDiv++)
					{
						if (despeckleDivsUpdate[xDiv, yDiv])
						{
							needFlip = true;
							int startX = xDiv * 2000;
							int startY = yDiv * 2000;
							int endX = Math.Min((xDiv + 1) * 2000, LEVEL_WIDTH);
							int endY = Math.Min((yDiv + 1) * 2000, LEVEL_HEIGHT);

							for (int x = startX; x < endX; x++)
							{
								for (int y = startY; y < endY; y++)
								{
									if (newTransPixels[x, y])
									{
										newTransPixels[x, y] = false;

										// Each seed rechecks the 120 pixels within 5 of it in both
										// axes; the seed itself is skipped.
										int distance = 5;

										for (int xRemoveOffset = -distance; xRemoveOffset <= distance; xRemoveOffset++)
										{
											for (int yRemoveOffset = -distance; yRemoveOffset <= distance; yRemoveOffset++)
											{
												if (xRemoveOffset != 0 || yRemoveOffset != 0)
												{
													decrementNeighbouringTransNeighbourCounts(
														x + (xRemoveOffset),
														y + (yRemoveOffset),
														pixelsToTransNext, done);
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return needFlip;
		}
		/// <summary>
		/// Draws every empty pixel of the working copy into the batch in red, one 2000×2000 float
		/// block per changed division: 1 where collisionMap2 is empty, 0 where it is solid. Buffer
		/// rows are 2000 floats apart, so the 1600 level pixels fill the left part of each row.
		/// </summary>
		public unsafe void renderNewTransPixels(SpriteBatch batch)
		{
			float[] data2 = new float[4000000];
			float full = 1;
			float empty = 0;
			for (int xDiv = 0; xDiv < despeckleDivsUpdate2.GetLength(0); xDiv++)
			{
				for (int yDiv = 0; yDiv < despeckleDivsUpdate2.GetLength(1); yDiv++)
				{
					if (despeckleDivsUpdate2[xDiv, yDiv] || despeckleDivsUpdate[xDiv, yDiv])
					{
						int startX = xDiv * 2000;
						int startY = yDiv * 2000;
						int endX = Math.Min((xDiv + 1) * 2000, LEVEL_WIDTH);
						int endY = Math.Min((yDiv + 1) * 2000, LEVEL_HEIGHT);
						fixed (float* data = data2)
						{
							fixed (bool* colData = collisionMap2)
							{
								for (int y = startY; y < endY; y++)
								{
									bool* incrCol = colData + y * LEVEL_WIDTH + startX;
									float* incr = data + (y - startY) * 2000;
									for (int x = startX; x < endX; x++)
									{
										*incr = *incrCol ? empty : full;
										incrCol++;
										incr++;
									}
								}
							}
						}
						// XNA rejects SetData on a texture that is bound to the device, so slot 0
						// is cleared first.
						Game1.theGame.GraphicsDevice.Textures[0] = null;
						updateGroundTexture.SetData(data2);
						batch.Draw(updateGroundTexture, new Vector2(startX, startY), Color.Red);
					}
				}
			}
		}

		/// <summary>
		/// Must follow processNewTransPixels, which builds the arrays made current here. Swapping
		/// the two queues hands the next pass the pixels just removed as seeds, and reuses the
		/// emptied seed array as the next queue.
		/// </summary>
		public void flipDespeckleDivUpdateArray()
		{
			despeckleDivsUpdate = despeckleDivsUpdate2;
			collisionMap = collisionMap2;
			var _pixelsToTransNext = newTransPixels;
			newTransPixels = pixelsToTransNext;
			pixelsToTransNext = _pixelsToTransNext;
		}

		/// <summary>
		/// Checks each pixel at most once per pass and ignores positions outside the level.
		/// </summary>
		public void decrementNeighbouringTransNeighbourCounts(float posX, float posY, bool[,] pixelsToTransNext, bool[,] done)
		{
			if (posX >= 0 && posY >= 0 && posX < LEVEL_WIDTH && posY < LEVEL_HEIGHT)
			{
				int x = (int)posX;
				int y = (int)posY;
				if (!done[x, y])
				{
					done[x, y] = true;
					recalcTransNeighboursAtPointAndRemove(x, y, pixelsToTransNext);
				}
			}
		}

		/// <summary>
		/// When a solid pixel's neighbourhood is mostly empty, clears it in collisionMap2, queues
		/// it and marks its division changed. With 30% chance it also sprays a dirt particle along
		/// the land normal, if the normal's Y exceeds 0.2. Pixels already queued are skipped.
		/// </summary>
		public void recalcTransNeighboursAtPointAndRemove(int x, int y, bool[,] pixelsToTransNext)
		{
			if (x >= 0 && y >= 0 && x < LEVEL_WIDTH && y < LEVEL_HEIGHT && !pixelsToTransNext[x, y])
			{
				int index = ColorPos(x, y, LEVEL_WIDTH);
				if (collisionMap[index] && isTransNeighbourCountAtPointLessThan5(x, y))
				{
					collisionMap2[index] = false;
					pixelsToTransNext[x, y] = true;

					//spray

					if (Game1.draw_random.NextDouble() < 0.3)
					{
						Vector2 pos = new Vector2(x, y);
						Vector2 normal = Game1.getLandNormal(pos);
						if (normal.Y > 0.2f)
						{
							Game1.theGame.addDirtParticle(pos, normal * 0.5f);
						}
					}
					despeckleDivsUpdate2[x / 2000, y / 2000] = true;
				}
			}
		}
		/// <summary>
		/// Counts solid samples in the 11×11 square around the pixel (121 samples, edges clamped).
		/// It returns true as soon as fewer than 56 remain, i.e. at 66 or more empty samples. An
		/// empty pixel always gives true.
		/// </summary>
		public bool isTransNeighbourCountAtPointLessThan5(int x, int y)
		{
			int index = ColorPos(x, y, LEVEL_WIDTH);
			if (collisionMap[index])
			{
				const int sample_rate = 1;
				const int sample_range = 5;
				const float threshold = 0.47f;
				const int maxDist = sample_range * sample_rate;
				const int numSamples = (sample_range * 2 + 1) * (sample_range * 2 + 1);
				int threshPoint = (int)((sample_range * 2 + 1) * (sample_range * 2 + 1) * threshold);
				int numNeighbours = numSamples;
				for (int xSample = -maxDist; xSample <= maxDist; xSample += sample_rate)
				{
					for (int ySample = -maxDist; ySample <= maxDist; ySample += sample_rate)
					{
						if (!collisionMap[ColorPos_Clamped(x + xSample, y + ySample, LEVEL_WIDTH)])
						{
							numNeighbours--;
						}
						if (numNeighbours < threshPoint)
						{
							return true;
						}
					}
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Starts at 12 and subtracts one for each probe that touches empty land. Probes sit 0.004
		/// of the map size above, below, left and right of the pixel, about 6.4 pixels across and
		/// 3.6 down for 1600×900. They are shifted sideways by 0.002 of the size either way. An
		/// empty pixel returns 0.
		/// </summary>
		public int calcTransNeighbourCountAtPoint(int x, int y)
		{
			int index = ColorPos(x, y, LEVEL_WIDTH);
			if (collisionMap[index])
			{
				int numNeighbours = 12;
                for (float xOffset = -0.002f; xOffset <= 0.002f; xOffset += 0.002f)
                {
                    float testX = x + alphaMap.Width * xOffset;
                    float testY = y - alphaMap.Height * 0.004f;
                    if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
                    {
                        numNeighbours--;
                    }

                    testY = y + alphaMap.Height * 0.004f;
                    if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
                    {
                        numNeighbours--;
                    }

                    testX = x - alphaMap.Width * 0.004f;
                    testY = y + alphaMap.Height * xOffset;
                    if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
                    {
                        numNeighbours--;
                    }

                    testX = x + alphaMap.Width * 0.004f;
                    if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
                    {
                        numNeighbours--;
                    }
                }
				return numNeighbours;
			}
			return 0;
		}

		/// <summary>
		/// For each division whose counter is above zero, spends one count and clears every solid
		/// pixel scoring under 5 on the same probe tally as calcTransNeighbourCountAtPoint. It
		/// writes collisionMap in place, so later pixels in the scan see earlier removals.
		/// </summary>
		public void despeckleColMap()
		{
			for (int xDiv = 0; xDiv < despeckleDivsUpdateCounters.GetLength(0); xDiv++)
			{
				for (int yDiv = 0; yDiv < despeckleDivsUpdateCounters.GetLength(1); yDiv++)
				{
					if (despeckleDivsUpdateCounters[xDiv, yDiv] > 0)
					{
						despeckleDivsUpdateCounters[xDiv, yDiv]--;
						int endX = Math.Min((xDiv + 1) * 2000, LEVEL_WIDTH);
						int endY = Math.Min((yDiv + 1) * 2000, LEVEL_HEIGHT);

						for (int x = xDiv * 2000; x < endX; x++)
						{
							for (int y = yDiv * 2000; y < endY; y++)
							{
								int index = ColorPos(x, y, LEVEL_WIDTH);
								if (collisionMap[index])
								{

									int numNeighbours = 12;
									for (float xOffset = -0.002f; xOffset <= 0.002f; xOffset += 0.002f)
									{
										float testX = x + alphaMap.Width * xOffset;
										float testY = y - alphaMap.Height * 0.004f;
										if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
										{
											numNeighbours--;
										}

										testY = y + alphaMap.Height * 0.004f;
										if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
										{
											numNeighbours--;
										}

										testX = x - alphaMap.Width * 0.004f;
										testY = y + alphaMap.Height * xOffset;
										if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
										{
											numNeighbours--;
										}

										testX = x + alphaMap.Width * 0.004f;
										if (isNoCollisionInAnyNeighbouringPixel(testX, testY))
										{
											numNeighbours--;
										}
									}

									if (numNeighbours < 5)
									{
										collisionMap[index] = false;
									}
								}
							}
						}
					}
				}
			}
		}

		public bool isNoCollisionInAnyNeighbouringPixel(Vector2 pos)
		{
			return isNoCollisionInAnyNeighbouringPixel(pos.X, pos.Y);
		}
		/// <summary>
		/// Tests the pixel at the truncated position, plus the next pixel in any direction where
		/// the coordinate has a fraction; (10.5, 20) checks (10, 20) and (11, 20). All lookups are
		/// clamped to the level.
		/// </summary>
		public bool isNoCollisionInAnyNeighbouringPixel(float posX, float posY)
		{
			int x = (int)posX;
			int y = (int)posY;
			if (!collisionMap[ColorPos_Clamped(x, y, LEVEL_WIDTH)])
			{
				return true;
			}
			if (posX != x && !collisionMap[ColorPos_Clamped(x + 1, y, LEVEL_WIDTH)])
			{
				return true;
			}
			if (posY != y && !collisionMap[ColorPos_Clamped(x, y + 1, LEVEL_WIDTH)])
			{
				return true;
			}
			if (posX != x && posY != y && !collisionMap[ColorPos_Clamped(x + 1, y + 1, LEVEL_WIDTH)])
			{
				return true;
			}
			return false;
		}

		public void setupDebugCollisionMap()
		{
		}
		public void renderDebugCollisionMap(SpriteBatch batch, GraphicsDevice device)
		{

		}
	}
}
