/*
 * A crate's arrival portal is animated on a 6.5-second timer whose speed is set by animationRate.
 * Its completed weight moves through three phases: fading in until 0.4, full from 0.4 to 0.7, and
 * fading out after 0.7. Past 0.7 it sets the crate's isInThisDimention flag, and past the crate
 * appear weight it sets hasStartedMaterialising. When the timer runs out it detaches from the
 * crate and, if the crate is already inactive, puts it on the delete list. shiftPortalColours
 * computes alphas and random rotations each update, and drawShade and draw use these values to
 * paint dark backing layers, then halos and bright layers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// For giving the appearance of a new crate being delivered to the map.
    /// </summary>
    public class Portal
    {
        public Timer timer;
        public Vector2 position;

        private const int PORTAL_HEIGHT = 50;
        private const int PORTAL_WIDTH = 50;
        private const double PORTAL_TIME = 6.5;

        private const float PORTAL_FULL_APPEAR_TIME_WEIGHT = 0.4f;
        private const float PORTAL_FADE_BEGIN_TIME_WEIGHT = 0.7f;
        private Crate crate;

        private float haloRotation1 = 0;
        private float haloRotation2 = 0;
        private float haloAlpha;
        private float haloAlpha2;
        private float haloAlphaBase = 0;

        public float portalAlpha = 0;
        private float warpAdditiveOuterRot = 0;
        private float warpAdditiveInnerRot = 0;
        private float warpShadeInnerRot = 0;
        private float warpShadeOuterRot = 0;

        /// <summary>
        /// Copies the scale formula of the outer warp layers, so an EMP can size a crate's buzz to
        /// the visible portal.
        /// </summary>
        public float ApproxCurrentScale
        {
            get { return (float)Math.Pow(portalAlpha, 0.15) * (0.98f + (float)Math.Sin(0.68 + timer.getCompletedWeight() * 16) * 0.04f); }
        }

        /// <summary>
        /// Chains to the position-only constructor for timer setup, then stores the crate that
        /// update reports to.
        /// </summary>
        public Portal(Vector2 position, Crate crate) : this(position)
        {
            this.crate = crate;
        }

        public float animationRate = 1f;
        public Portal(Vector2 position)
        {
            this.position = position;
            timer = new Timer(PORTAL_TIME, true, null);
        }

        public void update(GameTime gameTime)
        {
            shiftPortalColours();
            timer.update(gameTime, animationRate);
            if (timer.getCompletedWeight() > PORTAL_FADE_BEGIN_TIME_WEIGHT)
                crate.isInThisDimention = true;
            if (timer.getCompletedWeight() > Crate.CRATE_APPEAR_TIME_WEIGHT)
                crate.hasStartedMaterialising = true;
            
            // Clearing crate.portal ends Crate.isPortalling, which stops this update from being
            // called again through the crate.
            if (timer.timeUp())
            {
                if (!crate.IsActive)
				{
                    Game1.deleteList.Add(crate);
                    Game1.removeStuffOnDeleteListFLAG = true;
                }
                crate.portal = null;
            }
        }

        private void shiftPortalColours()
        {
            float weight = timer.getCompletedWeight();

            // Halos turn steadily in opposite directions, by -0.02 and +0.045 radians per update,
            // wrapped to ±π.
            haloRotation1 = MathHelper.WrapAngle(haloRotation1 - 0.02f);
            haloRotation2 = MathHelper.WrapAngle(haloRotation2 + 0.045f);

            if (weight < PORTAL_FULL_APPEAR_TIME_WEIGHT)
            {
                float time1 = weight * (float)timer.totalTime;
                float time2 = PORTAL_FULL_APPEAR_TIME_WEIGHT * (float)timer.totalTime;
                // time1 / time2 reduces to weight / 0.4, so at weight 0.3 this is 0.75;
                // portalAlpha is then (0.25 / 0.5)^0.9 ≈ 0.54 and haloAlphaBase is 0.75^0.7 ≈
                // 0.82. The portal core stays invisible for the first half of this phase.
                float effectiveCompletedWeight = time1 / time2;

                portalAlpha = effectiveCompletedWeight <= 0.5f ? 0f : (float)Math.Pow((effectiveCompletedWeight - 0.5f) / 0.5f, 0.9);

                haloAlphaBase = (float)Math.Pow(effectiveCompletedWeight, 0.7);
            }
            else if (weight > PORTAL_FADE_BEGIN_TIME_WEIGHT)
            {
                // Rescales the weight range 0.7 to 1 onto 0 to 1; at weight 0.85 it is 0.5, so
                // portalAlpha is 1 - 0.625^0.9 ≈ 0.35 while the halo is still full. The core
                // reaches 0 at weight 0.94, and the halo fades only over the last 15%.
                float effectiveCompletedWeight = (weight - PORTAL_FADE_BEGIN_TIME_WEIGHT) / (1 - PORTAL_FADE_BEGIN_TIME_WEIGHT);
                
                portalAlpha = effectiveCompletedWeight >= 0.8f ? 0f : 1 - (float)Math.Pow(effectiveCompletedWeight / 0.8f, 0.9);

                haloAlphaBase = effectiveCompletedWeight <= 0.5f ? 1f : 1 - (float)Math.Pow((effectiveCompletedWeight - 0.5f) / 0.5f, 0.7);
            }
            else
            {
                haloAlphaBase = 1f;
                portalAlpha = 1f;
            }

            // Small random dips of up to 10% and 15% make the halos shimmer, and the bright and
            // shade layers are rotated randomly every update so they flicker.
            haloAlpha2 = ((float)Game1.draw_random.NextDouble() * 0.1f + 0.9f) * (float)Math.Pow(haloAlphaBase, 0.8);
            haloAlpha = ((float)Game1.draw_random.NextDouble() * 0.15f + 0.85f) * haloAlphaBase;
            warpAdditiveInnerRot = (float)(Game1.draw_random.NextDouble() * Math.PI * 2d);
            warpAdditiveOuterRot = (float)(Game1.draw_random.NextDouble() * Math.PI * 2d);
            warpShadeInnerRot = (float)(Game1.draw_random.NextDouble() * Math.PI * 2d);
            warpShadeOuterRot = (float)(Game1.draw_random.NextDouble() * Math.PI * 2d);
        }
        public void drawShade(SpriteBatch spriteBatch)
        {
            float weight = timer.getCompletedWeight();

            // Dark backgrounds.
            spriteBatch.Draw(Game1.warpInnerShadePIC, position, null, new Color(1f, 1f, 1f, portalAlpha), warpShadeInnerRot, new Vector2(Game1.warpInnerShadePIC.Width, Game1.warpInnerShadePIC.Height) / 2f, (float)Math.Pow(portalAlpha, 0.1) * (0.98f + (float)Math.Sin(0.25 + weight * 14) * 0.04f), SpriteEffects.None, 0);
            spriteBatch.Draw(Game1.warpOuterShadePic, position, null, new Color(1f, 1f, 1f, portalAlpha), warpShadeOuterRot, new Vector2(Game1.warpOuterShadePic.Width, Game1.warpOuterShadePic.Height) / 2f, (float)Math.Pow(portalAlpha, 0.15) * (0.98f + (float)Math.Sin(0.68 + weight * 16) * 0.04f), SpriteEffects.None, 0);
        }

        public void draw(SpriteBatch spriteBatch)
        {
            float weight = timer.getCompletedWeight();
            // Halos.
            spriteBatch.Draw(Game1.warpHalo1Pic, position, null, new Color(1f, 1f, 1f, haloAlpha), haloRotation1, new Vector2(Game1.warpHalo1Pic.Width, Game1.warpHalo1Pic.Height) / 2f,
                (float)Math.Pow(haloAlpha, 0.2) * new Vector2(0.97f + (float)Math.Sin(0.2 + weight * 18) * 0.06f, 0.97f + (float)Math.Sin(0.6 + weight * 20) * 0.06f), SpriteEffects.None, 0);
            spriteBatch.Draw(Game1.warpHalo2Pic, position, null, new Color(1f, 1f, 1f, haloAlpha2), haloRotation2, new Vector2(Game1.warpHalo2Pic.Width, Game1.warpHalo2Pic.Height) / 2f,
                (float)Math.Pow(haloAlpha2, 0.2) * new Vector2(0.97f + (float)Math.Sin(0.9 + weight * 22) * 0.06f, 0.97f + (float)Math.Sin(0.1 + weight * 17) * 0.06f), SpriteEffects.None, 0);

            // D-Lights.
            spriteBatch.Draw(Game1.warpInnerPIC, position, null, new Color(1f, 1f, 1f, portalAlpha), warpAdditiveInnerRot, new Vector2(Game1.warpInnerPIC.Width, Game1.warpInnerPIC.Height) / 2f,
                (float)Math.Pow(portalAlpha, 0.1) * (0.98f + (float)Math.Sin(0.25 + weight * 14) * 0.04f), SpriteEffects.None, 0);
            spriteBatch.Draw(Game1.warpOuterPic, position, null, new Color(1f, 1f, 1f, portalAlpha), warpAdditiveOuterRot, new Vector2(Game1.warpOuterPic.Width, Game1.warpOuterPic.Height) / 2f,
                (float)Math.Pow(portalAlpha, 0.15) * (0.98f + (float)Math.Sin(0.68 + weight * 16) * 0.04f), SpriteEffects.None, 0);
        }
    }
}
