/*
 * Builds and resets the GPU copies of the collision map. setAlphaMapFromColMap allocates the three
 * render targets once, paints alphaMap from collisionMap and isFeature, and resets the despeckle
 * state. It also flags the two update targets for clearing, which clearAlphaMapIfRequired carries
 * out on the next draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace RoboCritters
{
	public partial class Landscape
	{
		/// <summary>
		/// Must follow level generation, because it reads the new collisionMap and isFeature. The
		/// despeckle grid is 1×1 because each division spans 2000 pixels, more than the whole
		/// level.
		/// </summary>
		public void setAlphaMapFromColMap()
		{
			if (alphaMap == null)
			{
				// PreserveContents keeps each target's pixels while another target is bound, which
				// the frame-to-frame accumulation relies on.
				alphaMap = new RenderTarget2D(Game1.theGame.GraphicsDevice, LEVEL_WIDTH, LEVEL_HEIGHT,
					false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
			}
			if (updateAlphaMap == null)
			{
				updateAlphaMap = new RenderTarget2D(Game1.theGame.GraphicsDevice, LEVEL_WIDTH, LEVEL_HEIGHT,
					false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
			}
			if (updateAlphaMap_Rendered == null)
			{
				updateAlphaMap_Rendered = new RenderTarget2D(Game1.theGame.GraphicsDevice, LEVEL_WIDTH, LEVEL_HEIGHT,
					false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
			}
			setAlphaMapFromColMap_WithoutAllocation(false);
			setupDebugCollisionMap();
			despeckleDivsUpdateCounters = new int[1, 1];
			despeckleDivsUpdate = new bool[1, 1];
			newTransPixels = new bool[LEVEL_WIDTH, LEVEL_HEIGHT];
			pixelsToTransNext = new bool[LEVEL_WIDTH, LEVEL_HEIGHT];

			alphaMapNeedsCleared = true;
		}

		/// <summary>
		/// Snapshots collisionMap as the rendered state and writes it out as colours: opaque red
		/// for empty, green for solid feature pixels and black for other solid pixels. The same
		/// data goes to alphaMap and updateAlphaMap.
		/// </summary>
		public void setAlphaMapFromColMap_WithoutAllocation(bool doOutline)
		{
			lock (collisionMap)
			{
				collisionMap_Rendered = (bool[])collisionMap.Clone();
				Color[] colorData = new Color[alphaMap.Width * alphaMap.Height];
				for (int i = 0; i < colorData.Length; i++)
				{
					colorData[i] = collisionMap[i] ? new Color(0, isFeature[i] ? 255 : 0, 0, 255) : new Color(255, 0, 0, 255);
				}

				alphaMap.SetData(colorData);
				updateAlphaMap.SetData(colorData);
			}
		}

		/// <summary>
		/// Expects the batch to have begun. It ends the batch, clears both update targets, then
		/// resumes drawing to Game1.defaultRenderTarget with non-premultiplied blending.
		/// </summary>
		public void clearAlphaMapIfRequired(SpriteBatch batch, GraphicsDevice device)
		{
			if (alphaMapNeedsCleared)
			{
				batch.End();
				device.SetRenderTarget(updateAlphaMap);
				batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null);
				device.Clear(Color.Transparent);
				batch.End();
				device.SetRenderTarget(updateAlphaMap_Rendered);
				batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null);
				device.Clear(Color.Transparent);
				batch.End();
				device.SetRenderTarget(Game1.defaultRenderTarget);
				batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
				alphaMapNeedsCleared = false;
			}
		}
	}
}
