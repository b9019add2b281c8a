using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters
{
    /// <summary>
    /// Motion blur of a sonic wave's edge: faint rings trailing the expanding wave, each where the
    /// edge was a few updates earlier. Game1 keeps one per tank, activates it with the wave, updates
    /// it once per game update and draws it outside its own sprite batch.
    /// </summary>
    public class MotionBlur
    {
        private const int SIZE = 128;
        private const int TRAIL = 4;
        // SonicWave at 60 updates a second: charges for 30 updates, then its edge grows 23 pixels
        // an update until it passes 2000.
        private const int CHARGE_UPDATES = 30;
        private const float GROWTH = 23f;
        private const float MAX_RADIUS = 2000f;

        private Texture2D ring;
        private Vector2 origin;
        private int updates = -1;

        public MotionBlur(GraphicsDevice graphicsDevice)
        {
            // A ring, clear inside 70% of the radius, brightest at 90% and fading out at the rim.
            Color[] data = new Color[SIZE * SIZE];
            Vector2 centre = new Vector2(SIZE / 2f);
            for (int y = 0; y < SIZE; y++)
            {
                for (int x = 0; x < SIZE; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), centre) / (SIZE / 2f);
                    data[y * SIZE + x] = new Color(1f, 1f, 1f, MathHelper.Clamp(Math.Min((d - 0.7f) / 0.2f, (1f - d) / 0.1f), 0f, 1f));
                }
            }
            ring = new Texture2D(graphicsDevice, SIZE, SIZE);
            ring.SetData(data);
        }

        public void activate(Vector2 position)
        {
            origin = position;
            updates = 0;
        }

        public void kill()
        {
            updates = -1;
        }

        public void Update()
        {
            if (updates >= 0 && ++updates > CHARGE_UPDATES + MAX_RADIUS / GROWTH)
            {
                updates = -1;
            }
        }

        public void Draw(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            float radius = (updates - CHARGE_UPDATES) * GROWTH;
            if (updates < 0 || radius <= 0f)
            {
                return;
            }
            // Fades with the radius as the wave itself does.
            float fade = (1f - radius / MAX_RADIUS) * (1f - radius / MAX_RADIUS) * 0.3f;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            for (int i = 1; i <= TRAIL && radius - i * GROWTH > 0f; i++)
            {
                float alpha = fade * (TRAIL + 1 - i) / (TRAIL + 1);
                spriteBatch.Draw(ring, origin, null, new Color(1f, 1f, 1f, alpha), 0f, new Vector2(SIZE / 2f), (radius - i * GROWTH) / (SIZE / 2f), SpriteEffects.None, 0f);
            }
            spriteBatch.End();
        }
    }
}
