using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters.Menu
{
    /// <summary>
    /// How one option is laid out around its centre point.
    /// </summary>
    abstract class MenuOptionDrawStrategy
    {
        public abstract void draw(SpriteBatch spriteBatch, SpriteFont font, Vector2 pos, string title, string value, Vector2 largestValue, bool selected);
    }

    /// <summary>
    /// Title above, value below, each gap pixels from the centre. The selected value pulses between arrows
    /// placed outside the widest value, so they do not move as the value changes.
    /// </summary>
    class MenuOptionStratAboveBelow : MenuOptionDrawStrategy
    {
        private const float TextScale = 0.5f;
        private int gap;

        public MenuOptionStratAboveBelow(int gap)
        {
            this.gap = gap;
        }

        public override void draw(SpriteBatch spriteBatch, SpriteFont font, Vector2 pos, string title, string value, Vector2 largestValue, bool selected)
        {
            Vector2 half = new Vector2(0, gap);
            float pulse = selected ? 1 + 0.1f * (float)Math.Sin(Game1.gameTime.TotalGameTime.TotalSeconds * 7.5) : 1;
            spriteBatch.DrawOutlinedString(font, title, pos - half, Color.White, 0, font.MeasureString(title) / 2, TextScale, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.DrawOutlinedString(font, value, pos + half, selected ? Color.Yellow : Color.Red, 0, font.MeasureString(value) / 2, TextScale * pulse, SpriteEffects.None, 0, null, 1.5f);
            if (selected)
            {
                Texture2D arrow = Game1.theGame.menuArrow;
                Vector2 arrowOffset = new Vector2(largestValue.X * TextScale / 2 + 30, 0);
                Vector2 origin = new Vector2(arrow.Width, arrow.Height) / 2;
                float scale = 32f / arrow.Height; // 32 pixels high, whatever the texture's size
                spriteBatch.Draw(arrow, pos + half - arrowOffset, null, Color.White, 0, origin, scale, SpriteEffects.FlipHorizontally, 0);
                spriteBatch.Draw(arrow, pos + half + arrowOffset, null, Color.White, 0, origin, scale, SpriteEffects.None, 0);
            }
        }
    }
}
