/*
 * Loads, plays and keeps track of sound effects for sprites. Play_now looks a SoundEffectType up
 * in SoundMgr.loadedSoundData and passes it to Play_fromSliding, which picks a weighted wave file,
 * caches the loaded SoundEffect by path, randomizes pitch, and either fires a one-shot panned
 * sound or creates a PositionalSoundEffectInstance kept in playingSounds under the sound's name.
 * Update must run regularly: it repositions tracked sounds and moves finished non-looped entries
 * out through deleteList. The query, pause, resume and stop methods scan playingSounds under its
 * lock, most matching entries by emitter sprite reference and some also by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RoboCritters
{
	class WavExecutionManager
	{
		#region Static Fields
		//Z coordinate for all emitters
		public const float STANDARD_EMMITTER_DEPTH = -0.6f;
		#endregion

		/// <summary>
		/// Set to the last instance created; one-shot sounds that return early leave it unchanged.
		/// </summary>
		public PositionalSoundEffectInstance lastTrackedSound;
		/// <summary>
		/// Static and replaced by each constructor call; every PositionalSoundEffectInstance
		/// applies 3D against it, so a manager must exist before instances are created.
		/// </summary>
		public static AudioListener listener;

		/// <summary>
		/// Keyed by full content path, so each wave asset is loaded only once.
		/// </summary>
		private Dictionary<string, SoundEffect> loadedSounds;
		/// <summary>
		/// Keyed by SoundData name rather than wave path; a list allows repeated names, and lookups
		/// that return stop at the first match.
		/// </summary>
		private List<KeyValuePair<string, PositionalSoundEffectInstance>> playingSounds;
		/// <summary>
		/// Staging area for removals, since playingSounds cannot be changed while it is being
		/// enumerated.
		/// </summary>
		private ThreadSafeList<KeyValuePair<string, PositionalSoundEffectInstance>> deleteList;


		public WavExecutionManager()
		{
			loadedSounds = new Dictionary<string, SoundEffect>();
			listener = new AudioListener();
			playingSounds = new List<KeyValuePair<string, PositionalSoundEffectInstance>>();
			deleteList = new ThreadSafeList<KeyValuePair<string, PositionalSoundEffectInstance>>();
		}


		/// <summary>
		/// Plays a .wav sounds based on the position relative to the screen.
		/// </summary>
		/// <param name="sData">Sound data object from XML file</param>
		/// <param name="screenPos2d">The x-position of the sound relative to the player's screen.</param>
		/// <param name="emitterSprite">The sprite which created the sound; if null, sprite position will not be tracked.</param>
		/// <param name="trackSprite">Will track projectile object as it moves, rather than instantiating static stereo sound.</param>
		/// <param name="doLooping">True to loop the sound.</param>
		public void Play_fromSliding(SoundData sData, int screenPos2d, Sprite emitterSprite = null, bool trackSprite = false, bool doLooping = false)
		{
			List<KeyValuePair<int, int>> waveOptions = new List<KeyValuePair<int, int>>();

			for (int i = 0; i < sData.WaveStrings.Count; i++)
			{
				// Weights become integers in thousandths: chances 0.7 and 0.3 give 700 and 300,
				// and a chance below 0.001 truncates to 0.
				int chance = (int)(sData.WaveStrings[i].Chance * 1000);
				waveOptions.Add(new KeyValuePair<int, int>(i, chance));
			}

			// The returned key is used directly as an index into WaveStrings.
			int index = Game1.theGame.weightedRandom(waveOptions, null);
			string soundPath = "Audio/" + sData.WaveStrings[index].Path;
			string soundName = sData.Name;
			SoundEffect soundEffect;

			if (!loadedSounds.ContainsKey(soundPath))
			{
				soundEffect = Game1.theGame.Content.Load<SoundEffect>(soundPath);
				loadedSounds.Add(soundPath, soundEffect);
			}
			else
			{
				soundEffect = loadedSounds[soundPath];
			}

			// Any name containing "crowd" always goes through an instance, even without a sprite.
			bool isCrowdSound = sData.Name.Contains("crowd");

			// For fine noise mixing, scale the pitch with a random factor within the min and max parameters
			float pitchVariance = (float)(sData.PitchMinShift + Game1.random.NextDouble() * (sData.PitchMaxShift - sData.PitchMinShift));
			float adjustedPitch = MathHelper.Clamp((float)sData.Pitch + pitchVariance, -1, 1);
			float adjustedVolume = ((float)sData.Volume * GameVariables.AudioEffectsVolume);

			// Untracked, non-crowd sounds are fire-and-forget: they never enter playingSounds, so
			// no query, pause or stop method sees them.
			if ((emitterSprite == null || !trackSprite) && !isCrowdSound)
			{
				// The same mapping used as a stereo pan: x 400 gives (400 - 800) / 800 = -0.5, and
				// x outside 0 to 1600 is clamped first.
				float convertedXvalue = MathHelper.Clamp(screenPos2d, 0, 1600);
				convertedXvalue = (convertedXvalue - 800f) / 800f;

				soundEffect.Play(adjustedVolume, adjustedPitch, convertedXvalue);
				return;
			}

			SoundEffectInstance soundEffectInst = soundEffect.CreateInstance();
			soundEffectInst.IsLooped = doLooping;

			// soundData will be null for temporary one-off sounds (like background crowd noise)
			if (SoundMgr.loadedSoundData.ContainsKey(soundName))
			{
				soundEffectInst.Volume = adjustedVolume;
				soundEffectInst.Pitch = adjustedPitch;
			}

			// In fixed mode the constructor drops the sprite, so per-sprite queries such as
			// isPlaying or stopAllSpriteSounds never find this entry.
			PositionalSoundEffectInstance instance = new PositionalSoundEffectInstance(soundEffect, soundEffectInst, screenPos2d, trackSprite, emitterSprite, doLooping);

			instance.Play();

			lock (playingSounds)
			{
				playingSounds.Add(new KeyValuePair<string, PositionalSoundEffectInstance>(soundName, instance));
			}

			lastTrackedSound = instance;
		}

		public void Play_now(SoundEffectType sound, float Xcoord, Sprite sprite, bool doTrack = true, bool doLooping = false)
		{
			// Runs before playing; isTracked also counts paused entries, so a second looping
			// request for the same sprite and sound throws even while the first is paused.
			if (doLooping && isTracked(sprite, sound)) { throw new Exception("Error: Can't have more than one looping sound per sprite"); }

			string soundName = sound.ToString();
			SoundData soundData = SoundMgr.loadedSoundData[soundName];


			// Xcoord is truncated to an int here.
			Play_fromSliding(soundData, (int)Xcoord, sprite, doTrack, doLooping);
		}


		public void Update()
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					// Paused sounds keep their last emitter position until resumed.
					if (kv.Value.Instance.State != SoundState.Paused)
					{
						kv.Value.Update();
					}

					// Looped entries are never collected here; they leave only through
					// stopAllSpriteSounds or Dispose, which stage them directly.
					if (kv.Value.Instance.State == SoundState.Stopped && !kv.Value.Instance.IsLooped)
					{
						deleteList.Add(kv);
					}
				}
			}

			// Stop(true) ends playback immediately before the entry is removed.
			foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in deleteList)
			{
				kv.Value.Instance.Stop(true);

				lock (playingSounds)
				{
					playingSounds.Remove(kv);
				}
			}

			// Cleared so staged entries are not removed again on the next call.
			deleteList.Clear();
		}


		#region Getters and Setters

		/// <summary>
		/// Voice lines are recognised only by fragments in the sound name, and only entries in the
		/// Playing state count.
		/// </summary>
		public bool isTalking(TankSprite spr)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == spr && kv.Value.Instance.State == SoundState.Playing)
					{
						string name = kv.Key;

						if (name.Contains("-taunt-") || name.Contains("-scared-") || name.Contains("-die-"))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		public bool isPlaying(Sprite spr, SoundEffectType soundType)
		{
			if (spr != null)
			{
				lock (playingSounds)
				{
					foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
					{
						// Unlike isTracked, this requires the Playing state, so paused or stopped
						// entries return false.
						if (kv.Value.EmmitterSprite == spr && kv.Key == soundType.ToString() && kv.Value.Instance.State == SoundState.Playing)
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		//Paused counts as tracked
		public bool isTracked(Sprite spr, SoundEffectType soundType)
		{
			if (spr != null)
			{
				lock (playingSounds)
				{
					foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
					{
						if (kv.Value.EmmitterSprite == spr && kv.Key == soundType.ToString())
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		//For checking pause state
		public bool isPaused(Sprite spr, SoundEffectType soundType)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == spr && kv.Key == soundType.ToString())
					{
						// Only the first matching entry is checked; false also covers the case
						// where nothing matches.
						return kv.Value.Instance.State == SoundState.Paused;
					}
				}
			}

			return false;
		}


		#region Sound Background

		/// <summary>
		/// Every matching entry is paused; the result is always false.
		/// </summary>
		public bool Pause(Sprite spr, SoundEffectType soundType)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == spr && kv.Key == soundType.ToString())
					{
						kv.Value.Instance.Pause();
					}
				}
			}

			return false;
		}

		public bool Resume(Sprite spr, SoundEffectType soundType)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == spr && kv.Key == soundType.ToString())
					{
						kv.Value.Instance.Resume();
					}
				}
			}

			return false;
		}

		public bool Pause(Sprite spr)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == spr)
					{
						kv.Value.Instance.Pause();
					}
				}
			}

			return false;
		}

		public bool Resume(Sprite spr)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == spr)
					{
						// Throws on the first looped entry for the sprite, after any earlier
						// matching entries have already been resumed.
						if (kv.Value.IsLooped) { throw new Exception("Error: Wrong function for resuming non-looped sound"); }

						kv.Value.Instance.Resume();
					}
				}
			}

			return false;
		}

		public void PauseAll()
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					kv.Value.Instance.Pause();
				}
			}
		}

		public void ResumeAll()
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					kv.Value.Instance.Resume();
				}
			}
		}

		#endregion



		/// <summary>
		/// Matching entries are stopped and staged under the lock, then the trailing Update removes
		/// them; trackedSoundsOnly limits this to sprite-following sounds.
		/// </summary>
		public void stopAllSpriteSounds(Sprite gameObject, bool trackedSoundsOnly = false)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == gameObject)
					{
						if (!trackedSoundsOnly || kv.Value.IsPosTracked)
						{
							kv.Value.Instance.Stop(true);
							deleteList.Add(kv);
						}
					}
				}
			}

			Update();
		}

		public SoundEffectType getPlayingSoundName(Sprite gameObject)
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					if (kv.Value.EmmitterSprite == gameObject)
					{
						// Parses the SoundEffect asset's Name rather than the list key, and
						// returns the sprite's first entry; Enum.Parse throws if that name is no
						// SoundEffectType member.
						return (SoundEffectType)Enum.Parse(typeof(SoundEffectType), kv.Value.SoundEffect.Name);
					}
				}
			}

			// Returned when the sprite has no entry at all.
			return (SoundEffectType)(-1);
		}


		public bool trackedSoundSetVol(Sprite spr, SoundEffectType soundType, float weight)
		{
			string soundName = soundType.ToString();
			SoundData data = SoundMgr.loadedSoundData[soundName];
			// Example: data volume 0.8, effects volume 0.5 and weight 0.5 give 0.2; only the first
			// matching entry is changed.
			float volume = (float)data.Volume * GameVariables.AudioEffectsVolume * weight;

			if (spr != null)
			{
				lock (playingSounds)
				{
					foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
					{
						if (kv.Value.EmmitterSprite == spr && kv.Key == soundType.ToString())
						{
							kv.Value.Instance.Volume = volume;
							return true;
						}
					}
				}
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Stages every entry, then lets Update stop and remove them all; loadedSounds is left
		/// untouched.
		/// </summary>
		public void Dispose()
		{
			lock (playingSounds)
			{
				foreach (KeyValuePair<string, PositionalSoundEffectInstance> kv in playingSounds)
				{
					deleteList.Add(kv);
				}
			}

			Update();
		}
	}
}
