/*
 * Moves crater changes from the CPU collision map into the GPU alpha map once per frame.
 * finaliseCraters adds the finished update target faintly, draws each queued crater brush, marks
 * its despeckle division and draws one strip through alphaMapUpdate. Each strip paints newly
 * emptied pixels red into updateAlphaMap; when the count returns to 0, flipAlphaMapUpdate swaps
 * the two update targets. Callers must be inside a SpriteBatch Begin, and they get the batch back
 * begun on the default render target.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace RoboCritters
{
	partial class Landscape
	{
		public Texture2D finaliseCraters(GraphicsDevice device, SpriteBatch batch)
		{
			if (madeCrater)
			{
				finaliseCraterCount++;
			}

			batch.End();

			// Render targets lose their pixels when the device is lost; in that case they are
			// rebuilt from collisionMap.
			if (alphaMap.IsContentLost || updateAlphaMap_Rendered.IsContentLost)
			{
				setAlphaMapFromColMap_WithoutAllocation(true);
			}
			device.SetRenderTarget(alphaMap);

			batch.Begin(SpriteSortMode.Texture, BlendState.Additive, null, null, null, null);
			// An additive draw at alpha 3 adds about 3/255 of the finished update target's colour
			// each frame, so newly emptied pixels turn fully red in alphaMap over roughly 85
			// frames.
			batch.Draw(updateAlphaMap_Rendered, Vector2.Zero, new Color(255, 255, 255, 3));

			finaliseCraterCount = 0;

			foreach (Crater c in cratersToFinalise)
			{
				var tex = CraterTex[c.craterSize];
				Vector2 position = new Vector2((int)c.origin.X, (int)c.origin.Y) - new Vector2(tex.Width / 2, tex.Height / 2);
				batch.Draw(tex, position, Color.White);

				// Divisions are 2000 pixels wide. The crater's covering box is converted to
				// division indices and clamped to the grid, so at the current level size this
				// always marks division (0, 0).
				int left = (int)(position.X / 2000);
				int up = (int)(position.Y / 2000);
				int right = Math.Min((int)((position.X + tex.Width) / 2000), despeckleDivsUpdate.GetLength(0)-1);
				int down = Math.Min((int)((position.Y + tex.Height) / 2000), despeckleDivsUpdate.GetLength(1)-1);
				for (int xDiv = Math.Max(left, 0); xDiv <= right; xDiv++)
				{
					for (int yDiv = Math.Max(up, 0); yDiv <= down; yDiv++)
					{
						despeckleDivsUpdate[xDiv, yDiv] = true;
					}
				}
			}
			madeCrater = false;
			cratersToFinalise.Clear();

			batch.End();
			// Draws this frame's strip of the alpha-map update; decayUpdateCount selects the
			// strip.
			alphaMapUpdate(decayUpdateCount, 16, batch, device);
			decayUpdateCount++;
			device.SetRenderTarget(Game1.defaultRenderTarget);

			batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);

			return finishedLandscapeTex;
		}



		/// <summary>
		/// Draws one horizontal strip of the changed landscape; needs calling for every count up to maxCount to cover it all.
		/// </summary>
		/// <param name="count"></param>
		/// <param name="maxCount"></param>
		public void alphaMapUpdate(int count, int maxCount, SpriteBatch batch, GraphicsDevice device)
		{
			if (count > maxCount)
			{
				return;
			}
			if (count == 0)
			{
				flipAlphaMapUpdate(batch, device);
			}

			device.SetRenderTarget(updateAlphaMap);
			batch.Begin(SpriteSortMode.Texture, BlendState.Opaque, null, null, null, null);

			// Strips are 1 + LEVEL_HEIGHT/maxCount rows tall, 57 for 900 and 16. Counts 0–15 cover
			// every row, count 16 draws nothing, and counts above maxCount return at once.
			int rangePerFrame = 1 + LEVEL_HEIGHT / maxCount;
			int endY = Math.Min((count + 1) * rangePerFrame, Landscape.LEVEL_HEIGHT);
			int startY = count * rangePerFrame;
			for (int y = startY; y < endY; y++)
			{
				// Collects runs of pixels that are empty in collisionMap but still solid in
				// collisionMap_Rendered, marks them rendered and draws each run as one red
				// rectangle one pixel high. Newly emptied x 10–14 become a 5-wide rectangle at x =
				// 10.
				bool onMinimal = false;
				int minStart = 0;
				for (int x = 0; x < Landscape.LEVEL_WIDTH; x++)
				{
					int index = ColorPos(x, y, LEVEL_WIDTH);
					//empty
					if (!collisionMap[index] && collisionMap_Rendered[index])
					{
						collisionMap_Rendered[index] = false;
						if (!onMinimal)
						{
							onMinimal = true;
							minStart = x;
						}
					}
					else if (onMinimal)
					{
						onMinimal = false;
						batch.Draw(Game1.tankCheckSpotsPIC, new Rectangle(minStart, y, x - minStart, 1), Color.Red);
					}

					// A run that reaches the right edge is closed here, with width x + 1 −
					// minStart so the last column is included.
					if (x == LEVEL_WIDTH - 1 & onMinimal)
					{
						collisionMap_Rendered[index] = false;
						batch.Draw(Game1.tankCheckSpotsPIC, new Rectangle(minStart, y, x + 1 - minStart, 1), Color.Red);
					}
				}
			}
			batch.End();
		}

		/// <summary>
		/// Swaps the two update targets and copies the just-completed one into the new working
		/// target. The red accumulated so far carries over, while finaliseCraters blends the
		/// completed one into alphaMap.
		/// </summary>
		public void flipAlphaMapUpdate(SpriteBatch batch, GraphicsDevice device)
		{
			RenderTarget2D _alphaUpdate = updateAlphaMap;
			updateAlphaMap = updateAlphaMap_Rendered;
			updateAlphaMap_Rendered = _alphaUpdate;

			device.SetRenderTarget(updateAlphaMap);
			batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, null);
			batch.Draw(updateAlphaMap_Rendered, Vector2.Zero, Color.White); //just copies it all back from the beginning.
			batch.End();
		}
	}
}
