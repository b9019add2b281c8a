/*
 * Keeps a static list of text labels that drift, grow and fade, and updates and draws all of them
 * through static calls. Each constructor registers the new label, and on a network host it also
 * sends the label to the other players. Expired or killed labels go to a separate garbage list,
 * which updateAll empties only after its loop, so the live list is never changed while it is being
 * enumerated.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace RoboCritters
{

    class FloatingText : Sprite
    {
        // Fields

        private static List<FloatingText> textObjs = new List<FloatingText>();
        /// <summary>
        /// Labels waiting for removal. Adding a label twice is harmless, because removing an item
        /// that is no longer in the list does nothing.
        /// </summary>
        private static List<FloatingText> garbage = new List<FloatingText>();

        private float time = 0;

        private string text = "";
        private Color color = Color.White;

        private static SpriteFont font;

        // Constructor

        public FloatingText(string text, Vector2 pos, Vector2 vel, int lifetime, Color color)
        {
            this.velocity = vel;
            this.position = pos;
            this.color = color;
            this.lifetime = lifetime;
            this.text = text;
            textObjs.Add(this);
            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
            {
                NetworkMgr.host_gameScreen_command_floatingText(text, position, color);
            }
        }

        public FloatingText(string text, Vector2 pos, Color color)
        {

            this.velocity = new Vector2(0, -2);
            this.position = pos;
            this.color = color;
            this.lifetime = 1.15f;
            this.text = text;
            textObjs.Add(this);
            if (NetworkMgr.IsNetworkGame && NetworkMgr.NetMap.NodeType == NodeType.HOST)
            {
                NetworkMgr.host_gameScreen_command_floatingText(text, position, color);
            }
        }

        // Methods

        public void update(GameTime gameTime)
        {
            base.update(gameTime);

            // time counts seconds since the label was created and is compared with lifetime to
            // decide when the label expires.
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (time > lifetime)
            {
                garbage.Add(this);
            }
        }

        public void draw(SpriteBatch batch)
        {
            // scale runs from 0 to 1 across the lifetime, so the text grows from nothing to 0.6 of
            // the font size.
            scale = (time / lifetime);

            Color newColor;
            // The label stays fully opaque until the last quarter of its lifetime and then fades
            // linearly. At scale 0.875, 4 × 0.125 = 0.5, which gives alpha 127.
            if (4 * (1 - scale) < 1)
            {
                newColor = new Color(color.R, color.G, color.B, (byte)(4 * (1 - scale) * 255));
            }
            else
            {
                newColor = new Color(color.R, color.G, color.B, (byte)255);
            }

            // The origin is half the measured text size, so the string is centred on position and
            // grows outward from its middle.
            batch.DrawString(Game1.cartoonFONT, text, position, newColor, 0f, Game1.cartoonFONT.MeasureString(text) / 2, scale * 0.6f, SpriteEffects.None, 0f);
        }

        public void kill()
        {
            garbage.Add(this);
        }

        // Static Methods

        public static void updateAll(GameTime gameTime)
        {
            foreach (FloatingText f in textObjs)
            {
                f.update(gameTime);
            }
            foreach (FloatingText t in garbage)
            {
                textObjs.Remove(t);
            }
            garbage.Clear();
        }

        public static void drawAll(SpriteBatch batch)
        {
            foreach (FloatingText f in textObjs)
            {
                f.draw(batch);
            }
        }

        public static void clearAll()
        {
            textObjs.Clear();
            garbage.Clear();
        }

        public static void init(SpriteFont pfont)
        {
            font = pfont;
        }

    }
}
