/*
 * Holds state for a debug view of the collision map.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace RoboCritters
{
	public partial class Landscape
	{
		int debugColMapCount;
		RenderTarget2D debugColMapTex;
	}
}
