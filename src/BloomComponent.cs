using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// Post-process that runs after Game1.Draw has rendered the frame into Game1.defaultRenderTarget,
    /// which is still bound when components draw: it extracts the bright parts, blurs them horizontally then vertically, and combines them with
    /// the frame onto the back buffer. The buffers are full size, so shaders that only copy their
    /// texture still show the frame unchanged.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult
        }

        private const int BLUR_SAMPLES = 15;

        /// <summary>
        /// The values drawn with. Per-frame effects change these; setting ActiveSettings resets them.
        /// </summary>
        public BloomSettings Settings;
        public IntermediateBuffer ShowBuffer = IntermediateBuffer.FinalResult;

        private BloomSettings activeSettings;
        private SpriteBatch spriteBatch;
        private Effect extractEffect, blurEffect, combineEffect;
        private RenderTarget2D target1, target2;
        private float[] sampleWeights = new float[BLUR_SAMPLES];
        private Vector2[] sampleOffsets = new Vector2[BLUR_SAMPLES];

        public BloomComponent(Game game) : base(game)
        {
        }

        public BloomSettings ActiveSettings
        {
            get { return activeSettings; }
            set
            {
                activeSettings = value;
                Settings = new BloomSettings(value.Name, value.BloomThreshold, value.BlurAmount, value.BloomIntensity, value.BaseIntensity, value.BloomSaturation, value.BaseSaturation);
            }
        }

        public void setSpritey(SpriteBatch spriteBatch)
        {
            this.spriteBatch = spriteBatch;
        }

        protected override void LoadContent()
        {
            extractEffect = Game.Content.Load<Effect>("BloomExtract");
            blurEffect = Game.Content.Load<Effect>("GaussianBlur");
            combineEffect = Game.Content.Load<Effect>("BloomCombine");
        }

        public override void Draw(GameTime gameTime)
        {
            RenderTarget2D scene = (RenderTarget2D)GraphicsDevice.GetRenderTargets()[0].RenderTarget;
            if (target1 == null)
            {
                target1 = new RenderTarget2D(GraphicsDevice, scene.Width, scene.Height);
                target2 = new RenderTarget2D(GraphicsDevice, scene.Width, scene.Height);
            }
            extractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            drawPass(scene, target1, extractEffect);
            Texture2D result = target1;
            if (ShowBuffer > IntermediateBuffer.PreBloom)
            {
                setBlur(1f / scene.Width, 0f);
                drawPass(target1, target2, blurEffect);
                result = target2;
            }
            if (ShowBuffer > IntermediateBuffer.BlurredHorizontally)
            {
                setBlur(0f, 1f / scene.Height);
                drawPass(target2, target1, blurEffect);
                result = target1;
            }
            Effect effect = null;
            if (ShowBuffer == IntermediateBuffer.FinalResult)
            {
                effect = combineEffect;
                effect.Parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
                effect.Parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
                effect.Parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
                effect.Parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
                GraphicsDevice.Textures[1] = scene;
            }
            GraphicsDevice.SetRenderTarget(null);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, null, null, null, effect);
            spriteBatch.Draw(result, GraphicsDevice.Viewport.Bounds, Color.White);
            spriteBatch.End();
            // The frame target is drawn into again next frame, so it must not stay bound as a texture.
            GraphicsDevice.Textures[1] = null;
        }

        private void drawPass(Texture2D source, RenderTarget2D target, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(target);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, null, null, effect);
            spriteBatch.Draw(source, Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        /// <summary>
        /// Gaussian weights for the centre tap and seven taps each side along (dx, dy), one texel
        /// apart for small blurs and spread to reach about 2.3 deviations for large ones.
        /// </summary>
        private void setBlur(float dx, float dy)
        {
            float deviation = Math.Max(Settings.BlurAmount, 0.1f);
            float spacing = Math.Max(1f, deviation / 3f);
            float total = 0f;
            for (int i = 0; i < BLUR_SAMPLES; i++)
            {
                // Taps in the order 0, +1, -1, +2, -2, ...
                float distance = (i + 1) / 2 * (i % 2 == 1 ? 1 : -1) * spacing;
                sampleWeights[i] = (float)Math.Exp(-distance * distance / (2f * deviation * deviation));
                sampleOffsets[i] = new Vector2(dx, dy) * distance;
                total += sampleWeights[i];
            }
            for (int i = 0; i < BLUR_SAMPLES; i++)
            {
                sampleWeights[i] /= total;
            }
            blurEffect.Parameters["SampleWeights"].SetValue(sampleWeights);
            blurEffect.Parameters["SampleOffsets"].SetValue(sampleOffsets);
        }
    }
}
