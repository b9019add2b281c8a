/*
 * Holds one sound's settings: base volume and pitch, a pitch shift range, and the candidate wave
 * files with their selection weights. The name also serves as the key for a SoundEffectType value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RoboCritters
{
	public class SoundData
	{

		#region Fields
		private SoundEffectType soundType;
		private string name;
		private double volume;
		private double pitch;
		/// <summary>
		/// PitchMinShift and PitchMaxShift bound the random offset that Play_fromSliding adds to
		/// Pitch.
		/// </summary>
		private double pitchMinShift;
		private double pitchMaxShift;
		private List<SoundWaveFile> waveStrings;
		#endregion

		#region Properties
		public SoundEffectType SoundType { get { return soundType; } }
		public string Name { get { return name; } }
		public double Volume { get { return volume; } }
		public double Pitch { get { return pitch; } }
		public double PitchMinShift { get { return pitchMinShift; } }
		public double PitchMaxShift { get { return pitchMaxShift; } }
		internal List<SoundWaveFile> WaveStrings { get { return waveStrings; } }
		#endregion

		public SoundData(string pName, double pVolume, double pPitch, double pPitchMinShift, double pPitchMaxShift, List<SoundWaveFile> pWaveStrings)
		{
			name = pName;
			volume = pVolume;
			pitch = pPitch;
			pitchMinShift = pPitchMinShift;
			pitchMaxShift = pPitchMaxShift;
			waveStrings = pWaveStrings;

			// This Enum.TryParse overload is case-sensitive and also accepts numeric strings; a
			// name that fails to parse leaves soundType as the cast value -1.
			if (!Enum.TryParse(pName, out soundType))
			{
				soundType = (SoundEffectType)(-1);
			}
		}
	}
}
