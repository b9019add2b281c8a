/*
 * Pairs an XNA SoundEffectInstance with an AudioEmitter and places it on a left-right axis, either
 * fixed at a given screen x or following a sprite. Positions are mapped into audio space by
 * convertPosToAudioSpace and pushed to the instance through Apply3D against the static listener
 * held by WavExecutionManager, once in Play and again on each Update while a sprite is attached.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace RoboCritters
{
	public class PositionalSoundEffectInstance
	{
		#region Fields
		private SoundEffect soundEffect;
		private SoundEffectInstance instance;
		private AudioEmitter emitter;
		/// <summary>
		/// Set only in tracked mode; Update repositions the emitter only while this is non-null.
		/// </summary>
		private Sprite emmitterSprite;
		/// <summary>
		/// Holds the screen x for fixed sounds and null for tracked ones.
		/// </summary>
		private int? fixedXpos;
		private bool isPosTracked;
		private bool isLooped;

		/// <summary>
		/// Half of the horizontal span mapped to audio space, so screen x 0, 800 and 1600 land at
		/// -1, 0 and 1.
		/// </summary>
		private const float HALF_LEVEL_WIDTH = 800f;
		#endregion

		#region Properties
		public bool IsPosTracked { get { return isPosTracked; } }
		public int? FixedXpos { get { return fixedXpos; } }
		public SoundEffect SoundEffect { get { return soundEffect; } }
		public bool IsLooped { get { return isLooped; } }
		public SoundEffectInstance Instance { get { return instance; } set { instance = value; } }
		public AudioEmitter Emmitter { get { return emitter; } set { emitter = value; } }
		public Sprite EmmitterSprite { get { return emmitterSprite; } set { emmitterSprite = value; } }
		#endregion


		public PositionalSoundEffectInstance(SoundEffect pSoundEffect, SoundEffectInstance pInstance, int soundXpos, bool trackSprite, Sprite emmitterSprite, bool pIsLooped)
		{
			soundEffect = pSoundEffect;
			instance = pInstance;

			emitter = new AudioEmitter();

			isLooped = pIsLooped;

			// The sprite is stored before Update runs because Update reads it; in this branch
			// soundXpos is ignored, and a null sprite leaves the emitter where it was created.
			if (trackSprite)
			{
				isPosTracked = true;
				EmmitterSprite = emmitterSprite;
				Update();

				fixedXpos = null;
			}
			else
			{
				EmmitterSprite = null;
				// Computed once: Update never moves a fixed sound because it acts only when a
				// sprite is set.
				emitter.Position = convertPosToAudioSpace(soundXpos);
				fixedXpos = soundXpos;
			}
		}

		//Use listener to update the the emitter, then assign to this instance
		public void Update()
		{
			if (EmmitterSprite != null)
			{
				emitter.Position = convertPosToAudioSpace(EmmitterSprite.position);
				// Applied every call so the panning follows the sprite as it moves.
				instance.Apply3D(WavExecutionManager.listener, Emmitter);
			}
		}

		public void Play()
		{
			// Applied before Play so the first audible output is already positioned.
			instance.Apply3D(WavExecutionManager.listener, Emmitter);
			instance.Play();
		}


		/// <summary>
		/// Example: a sprite at x 1200 gives (1200 - 800) / 800 = 0.5, right of centre; x 2000
		/// clamps to 1. Y stays 0 and Z uses the shared emitter depth.
		/// </summary>
		private Vector3 convertPosToAudioSpace(Vector2 gamePos)
		{
			//Normalize the screen distance
			float normalizedX = MathHelper.Clamp((gamePos.X - HALF_LEVEL_WIDTH) / HALF_LEVEL_WIDTH, -1.0f, 1.0f);
			return new Vector3(normalizedX, 0, WavExecutionManager.STANDARD_EMMITTER_DEPTH);
		}

		/// <summary>
		/// Same mapping for an integer screen x, used by the constructor for fixed sounds.
		/// </summary>
		private Vector3 convertPosToAudioSpace(int screenXpos)
		{
			//Normalize the screen distance
			float normalizedX = MathHelper.Clamp((screenXpos - HALF_LEVEL_WIDTH) / HALF_LEVEL_WIDTH, -1.0f, 1.0f);
			return new Vector3(normalizedX, 0, WavExecutionManager.STANDARD_EMMITTER_DEPTH);
		}
	}
}
