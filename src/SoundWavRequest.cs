/*
 * Carries the arguments of one sound request: a screen x, an optional sprite, and whether the
 * sound should follow that sprite rather than stay at the fixed x.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RoboCritters
{
	public class SoundWavRequest
	{
		#region Fields
		private int screenXpos;
		private Sprite sprite;
		private bool doTrack;
		#endregion

		#region Properties
		public int ScreenXpos { get { return screenXpos; } }
		public Sprite Sprite { get { return sprite; } }
		public bool DoTrack { get { return doTrack; } }
		#endregion

		public SoundWavRequest(int pScreenXpos, Sprite pSprite, bool pDoTrack)
		{
			screenXpos = pScreenXpos;
			sprite = pSprite;
			doTrack = pDoTrack;
		}
	}
}
