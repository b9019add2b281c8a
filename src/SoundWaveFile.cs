/*
 * Names one wave asset relative to the Audio content folder, with a weight that Play_fromSliding
 * scales by 1000 and truncates for weighted selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace RoboCritters
{
	public class SoundWaveFile
	{
		#region Fields
		private string path;
		private double chance;
		#endregion

		#region Properties
		public string Path { get { return path; } }
		public double Chance { get { return chance; } }
		#endregion

		public SoundWaveFile(string pPath, double pChance)
		{
			path = pPath;
			chance = pChance;
		}
	}
}
