/*
 * A game component that overlays debug figures: frames per second, network reads and writes per
 * second, and the network smoothing value. Draw counts frames, and Update publishes that count
 * once per second of game time, together with snapshots of the static message counters. Update
 * also lets a gamepad D-pad tune the smoothing value while the game runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RoboCritters
{

    public class FrameRateCounter : DrawableGameComponent
    {
        ContentManager _content;
        SpriteBatch _spriteBatch;
        SpriteFont _spriteFont;

        /// <summary>
        /// Static, so other code can read the most recent per-second frame count.
        /// </summary>
        public static int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;

        int netReadPerSec = 0;
        int netWritePerSec = 0;

        public FrameRateCounter(Game game)
            : base(game)
        {
            _content = new ContentManager(game.Services);
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            _spriteFont = _content.Load<SpriteFont>("Fonts/Font");
        }

        protected override void UnloadContent()
        {
            _content.Unload();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;

            // Subtracting one second instead of zeroing keeps any overshoot: 1.02 s leaves 0.02 s
            // toward the next window, so the windows stay aligned over time.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;

                // Both message counters are copied as they stand at each one-second mark.
                netReadPerSec = NetIncomingMessage.ReadCounter;
                netWritePerSec = NetOutgoingMessage.WriteCounter;
            }


            // Each pad is checked on its own, so every pad holding right adds 0.0005 per update,
            // which is 0.03 per second at 60 updates. NETWORK_SMOOTHING changes first, and
            // NETWORK_DRAW_SMOOTHING_MINES takes its new value.
            foreach (var padState in Input.GpadStates)
            {
                if (padState.DPad.Right == ButtonState.Pressed)
                {
                    NetworkMgr.NETWORK_DRAW_SMOOTHING_MINES = NetworkMgr.NETWORK_SMOOTHING += 0.0005f;
                }
                else if (padState.DPad.Left == ButtonState.Pressed)
                {
                    NetworkMgr.NETWORK_DRAW_SMOOTHING_MINES = NetworkMgr.NETWORK_SMOOTHING -= 0.0005f;
                }
            }

        }

        public override void Draw(GameTime gameTime)
        {
            // Frames are counted here and not in Update, so the figure counts draws, which can
            // fall behind updates when the game skips draws.
            frameCounter++;

            var fps = string.Format("fps: {0}", frameRate);
            var netRps = string.Format("net rps: {0}", netReadPerSec);
            var netWps = string.Format("net wps: {0}", netWritePerSec);
            // Three decimal places, so 0.25 is shown as 0.250.
            var smoothing = string.Format("{0:0.000}", NetworkMgr.NETWORK_DRAW_SMOOTHING_MINES);

            // Each string is drawn twice, black one pixel right and down and then white on top,
            // giving a drop shadow; rows are 17 pixels apart.
            _spriteBatch.Begin();

            _spriteBatch.DrawOutlinedString(_spriteFont, fps, new Vector2(33, 33), Color.Black, SpriteEffects.None, 0f, null, 3f, false);
            _spriteBatch.DrawOutlinedString(_spriteFont, fps, new Vector2(32, 32), Color.White, SpriteEffects.None, 0f, null, 3f, false);

            _spriteBatch.DrawOutlinedString(_spriteFont, netRps, new Vector2(33, 50), Color.Black, SpriteEffects.None, 0f, null, 3f, false);
            _spriteBatch.DrawOutlinedString(_spriteFont, netRps, new Vector2(32, 49), Color.White, SpriteEffects.None, 0f, null, 3f, false);

            _spriteBatch.DrawOutlinedString(_spriteFont, netWps, new Vector2(33, 67), Color.Black, SpriteEffects.None, 0f, null, 3f, false);
            _spriteBatch.DrawOutlinedString(_spriteFont, netWps, new Vector2(32, 66), Color.White, SpriteEffects.None, 0f, null, 3f, false);

            _spriteBatch.DrawOutlinedString(_spriteFont, smoothing, new Vector2(33, 84), Color.Black, SpriteEffects.None, 0f, null, 3f, false);
            _spriteBatch.DrawOutlinedString(_spriteFont, smoothing, new Vector2(32, 83), Color.White, SpriteEffects.None, 0f, null, 3f, false);

            _spriteBatch.End();
        }
    }
}
