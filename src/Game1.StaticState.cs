/*
 * Holds game-wide static state for the partial Game1 class: match options, the current game mode,
 * replay recording fields and the six tank names and colours. It also holds a lobby sprite helper
 * that turns a tank preview using a gamepad's right stick. SpriteBatchExtension draws text with an
 * eight-direction outline, either straight to the current target or rendered once into a texture
 * cached by text string. Cached textures are reused while the scale and colours stay close to
 * those they were rendered with. updateStringCache has to be called from time to time to drop
 * entries that have gone unused for ten seconds. Rendering a new cache texture ends and restarts
 * the caller's batch, switching render targets in between.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Steamworks;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.XPath;
using Microsoft.Xna.Framework.Input.Touch;

namespace RoboCritters
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Game
    {
#pragma warning disable 0618
        public static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Both this array and tankColors have six entries, so an index that is valid in one is
        /// valid in the other.
        /// </summary>
        public static string[] tankNames = { "Dr Oinkz", "Baahz", "Mr Smugglez", "Nipsqueek", "Duckstarr", "Bucksworth" };
        public static Color[] tankColors = { Color.Red, Color.White, Color.Purple, Color.Brown, Color.Yellow, Color.Cyan };
        /// <summary>
        /// Fourteen colours, grouped over several rows.
        /// </summary>
        public static Color[] gamemodeColors = {Color.White, Color.White, Color.White,
                                                Color.Red, Color.Gray, Color.BlueViolet,
                                                Color.White, Color.Yellow, Color.Green, Color.LightGreen,Color.Turquoise,
                                                Color.White, Color.Purple,
                                                Color.White, };

        /// <summary>
        /// Zero and negative numbers come back with no suffix. Examples: 1 gives "1st", 22 gives
        /// "22nd", 103 gives "103rd", 11 gives "11th" and 112 gives "112th".
        /// </summary>
        public static string ToOrdinal(int num)
        {
            if (num <= 0) return num.ToString();

            // The teens are checked before the last digit because 11, 12 and 13 end in 1, 2 and 3
            // but still take "th". For example, 113 % 100 is 13, which gives "113th" rather than
            // "113rd".
            switch (num % 100)
            {
                case 11:
                case 12:
                case 13:
                    return num + "th";
            }

            switch (num % 10)
            {
                case 1:
                    return num + "st";
                case 2:
                    return num + "nd";
                case 3:
                    return num + "rd";
                default:
                    return num + "th";
            }
        }

        public static Random draw_random = new Random();
        public static bool removeStuffOnDeleteListFLAG = false;

        /// <summary>
        /// Pairs an animated sprite with an optional gamepad and a tank colour. Each Update hands
        /// the pad's right stick and this object's stored angle state to
        /// NameEntryObject.ControlCharacterSelectTank, then advances the animation.
        /// </summary>
        public class LobbySprite
        {
            public AnimatedSprite sprite;
            public EmoteCharacterType emote;
            /// <summary>
            /// When null, no pad is read and the control routine receives a null state and a null
            /// move.
            /// </summary>
            public PlayerIndex? playerIndex;
            public float wantedAngle;
            public float? turretAngle;
            public SpriteEffects? headEffect;
            public Color tankColor;

            /// <summary>
            /// True only during the first Update call; it is cleared right after the control
            /// routine has seen it.
            /// </summary>
            public bool firstUpdate = true;
            public LobbySprite(AnimatedSprite sprite, EmoteCharacterType emote, PlayerIndex? playerIndex, Color tankColor)
            {
                this.sprite = sprite;
                this.emote = emote;
                this.playerIndex = playerIndex;
                this.tankColor = tankColor;
            }

            public void Update(GameTime gameTime)
            {
                Vector2? move = null;
                GamePadState? padState = null;

                if(playerIndex != null)
                {
                    padState = GamePad.GetState((PlayerIndex)playerIndex, GamePadDeadZone.Circular);
                    move = padState?.ThumbSticks.Right;
                }

                // wantedAngle, turretAngle and headEffect are passed by ref, so whatever the
                // control routine writes is kept on this object and fed back in on the next frame.
                NameEntryObject.ControlCharacterSelectTank(padState, move, ref wantedAngle, tankColor, firstUpdate, ref turretAngle, ref headEffect, sprite.drawPosition, 0);
                firstUpdate = false;

                sprite.update(gameTime);
            }
        }

        public enum Text_Justification
        {
            LEFT,
            RIGHT,
            CENTRE
        }

        public static Gamemode gamemode = Gamemode.Skirmish;
        public static Gamemode lastShuffledGameMode = Gamemode.Skirmish;

        // To avoid resetting state, TNO spins the game with plane type set to survival but "lastNonSurvPlaneType"
        // remembers what plane the player had before spinning into the game.  
        // But also Survival lobby logic checks that, if (planeType - lastNonSurvPlaneType) != 1, then it should reroll Survival.  
        // So actually lastNonSurvPlaneType really means the last non RANDOM type.
        public static PlaneType lastNonSurvPlaneType = PlaneType.NORMAL;
        /// <summary>
        /// With ReverseSubtract the result is destination times destination alpha minus source.
        /// Only the green channel is written, so drawing with this state lowers green and leaves
        /// red, blue and alpha untouched.
        /// </summary>
        public static readonly BlendState BlendState_SubtractGreen = new BlendState()
        {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.DestinationAlpha,
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.DestinationAlpha,
            AlphaBlendFunction = BlendFunction.ReverseSubtract,
            ColorWriteChannels = ColorWriteChannels.Green
        };
        
        // Set this flag to true to save the replay on game end.
        public static bool replayMode = false;
        public static bool prevReplayMode = false;

        // Keep track of what frame of gameplay the replay is on - used for saving replay data.
        public static int replayFrameNo = 0;

        // Replay data: GameTime objects that were passed into the game's update loop (and how many times they were updated in a row).
        public static List<GameTime> replayGameTimes = new List<GameTime>();
        public static List<int> replayParityInts = new List<int>();
        public static List<float> replayInterest = new List<float>();

        public static float currentReplayInterest = 0f;

        public static bool replayLostParity = false;

        // Makes the game jump to the next leaderboards place when the replay finishes playing back.
        public static bool replayRequestEnd = false;

        public static float playbackSpeed = 1f;

        public static AmountOfMoney amountOfMoney = AmountOfMoney.Normal;
        public static FireRate fireRate = FireRate.Normal;
        public static PlaneType planeType = PlaneType.NORMAL;
        public static Collectables collectables = Collectables.CHRISTMAS;
        public static EnergyRate energyRate = EnergyRate.Normal;
        public static TankHealth tankHealth = TankHealth.Normal;

        /// <summary>
        /// This variable is the pointer to the first empty slot where we can put a smoke
        /// particle.
        /// </summary>
        private static int freeSmokeParticlePointer = 0;
        public static int pausedBy = -1;
        public static bool requestStopLobbySearch = false; //Used by UI to exit lobbies

        public static bool configScreenApplyPending = false;

        // Set these two iff the nuke just bounced so that we can paint the nuke explode effect.
        public static bool doNukeEffects = false;
        public static Vector2 nukeEffectsPos = Vector2.Zero;

        public static bool areYouSureActive = false;

        public static int minesExploded = 0;

        private enum XmlContentAlign
        {
            left,
            center,
            right,
            top,
            bottom
        }
        private enum XmlRender_Layout
        {
            inline,
            vertical,
            horizontal
        }
    }

    public static class SpriteBatchExtension
    {
        /// <summary>
        /// Records the scale and colours a texture was rendered with, so a later call can decide
        /// whether the texture can be reused. It also records when the entry was last used.
        /// </summary>
        private class StringCacheEntry
        {
            public Texture2D texture;
            public DateTime timeStamp;
            public float scale;
            public Color color;
            public Color? outlineColor;
        }

        /// <summary>
        /// Keyed by the text alone. Drawing the same string with a different colour or outline
        /// colour re-renders it and replaces the single entry for that string.
        /// </summary>
        private static Dictionary<string, StringCacheEntry> stringTexCache = new Dictionary<string, StringCacheEntry>();

        /// <summary>
        /// Treats an entry as stale when it was last used more than ten seconds ago. Keys are
        /// collected first and removed afterwards, because removing from a Dictionary while
        /// enumerating it throws.
        /// </summary>
        public static void updateStringCache()
        {
            DateTime now = DateTime.UtcNow - new TimeSpan(0, 0, 10);
            List<string> removeList = new List<string>();

            foreach (var kvp in stringTexCache)
            {
                if (kvp.Value.timeStamp < now)
                    removeList.Add(kvp.Key);
            }

            foreach (string s in removeList)
                stringTexCache.Remove(s);
        }

        /// <summary>
        /// Forwards to the full overload with origin zero, scale 1 and caching on. The default
        /// outline width here is 3, against 1.5 in the full overload.
        /// </summary>
        public static void DrawOutlinedString(
            this SpriteBatch batch, 
            SpriteFont font, 
            string text, 
            Vector2 pos, 
            Color color, 
            SpriteEffects effects = SpriteEffects.None, 
            float layerDepth = 0.0f, 
            Color? outlineColor = null,
            float outlineWidth = 3.0f,
            bool quickRender = false)
        {
            DrawOutlinedString(
                batch, 
                font, 
                text, 
                pos, 
                color, 
                1, 
                Vector2.Zero, 
                1, 
                effects, 
                layerDepth, 
                outlineColor, 
                outlineWidth, 
                quickRender,
                doCache: true);
        }

        /// <summary>
        /// Draws the eight outline copies and then the fill. When caching, these go into a texture
        /// sized to the text, which is then drawn with the caller's position, rotation, origin,
        /// scale and effects. Without caching, they are drawn straight into the current batch.
        /// </summary>
        public static void DrawOutlinedString(
            this SpriteBatch batch,
            SpriteFont font,
            string text,
            Vector2 pos,
            Color color,
            float rotation,
            Vector2 origin,
            float scale,
            SpriteEffects effects = SpriteEffects.None,
            float layerDepth = 0.0f,
            Color? outlineColor = null,
            float outlineWidth = 1.5f,
            bool quickRender = false,
            bool doCache = true)
        {
            // A negative scale toggles both flip flags and is made positive, so a single cached
            // texture serves both signs. For example, effects None with scale -2 becomes
            // FlipHorizontally | FlipVertically with scale 2.
            if(doCache && scale < 0.0f)
            {
                // if scale < 0, flip relevant axes and negate scale.
                effects = ((SpriteEffects.FlipHorizontally & effects) > 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally)
                    | ((SpriteEffects.FlipVertically & effects) > 0 ? SpriteEffects.None : SpriteEffects.FlipVertically);
                scale = -scale;
            }

            StringCacheEntry cacheEntry = null;

            // The outline grows in proportion to scales above 1. For example, a width of 1.5 at
            // scale 2 becomes 3 pixels. Below 1 the width is left as passed.
            if(scale > 1)
            {
                outlineWidth *= scale;
            }

            // Re-renders when caching is off, when no entry exists, when the scale differs from
            // the cached scale by more than 20% of it, or when either colour differs. For example,
            // with a cached scale of 1.0, a request at 1.15 reuses the texture and stretches it,
            // while a request at 1.25 re-renders.
            if (!doCache || !stringTexCache.TryGetValue(text, out cacheEntry) || Math.Abs(cacheEntry.scale - scale) > cacheEntry.scale * 0.2f || color != cacheEntry.color || outlineColor != cacheEntry.outlineColor)
            {
                // The outline width is added on both sides. For example, text measuring 100x20 at
                // scale 1 with width 1.5 gives 103x23, rounded up to whole pixels.
                Vector2 textBounds = (font.MeasureString(text) * scale) + new Vector2(outlineWidth * 2.0f);
                RenderTarget2D newTarget = doCache? new RenderTarget2D(Game1.theGame.GraphicsDevice, (int)Math.Ceiling(textBounds.X), (int)Math.Ceiling(textBounds.Y), false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents) : null;

                // The default outline is the text colour darkened to 10%. Its alpha is copied from
                // the text colour so that fading the text also fades the outline.
                Color actualOutlineColor = outlineColor ?? new Color(color.ToVector3() * 0.1f);
                actualOutlineColor.A = color.A; // Hack to make outlines visible through fade.

                // The batch has to be ended before the render target changes, and is restarted
                // afterwards. Clearing to transparent leaves only the text in the new texture.
                if(doCache)
                {
                    batch.End();
                    Game1.theGame.GraphicsDevice.SetRenderTarget(newTarget);
                    batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null);
                    Game1.theGame.GraphicsDevice.Clear(ClearOptions.Target, Color.Transparent, 0f, 0);
                }

                // In the cache, text sits outlineWidth in from the corner, with no rotation,
                // origin or flip, so the texture holds an upright copy. The caller's transform is
                // applied later, when the texture is drawn.
                Vector2 textPos = doCache ? new Vector2(outlineWidth) : pos;
                Vector2 outlineTextOrigin = doCache ? Vector2.Zero : origin;
                SpriteEffects textEffects = doCache ? SpriteEffects.None : effects;
                float outlineRotation = doCache ? 0 : rotation;

                // Eight copies in the outline colour are drawn at offsets left, right, up, down
                // and on the four diagonals.
                batch.DrawString(font, text, textPos + new Vector2(-outlineWidth, 0), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                batch.DrawString(font, text, textPos + new Vector2(+outlineWidth, 0), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                batch.DrawString(font, text, textPos + new Vector2(0, -outlineWidth), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                batch.DrawString(font, text, textPos + new Vector2(0, +outlineWidth), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);

                batch.DrawString(font, text, textPos + new Vector2(-outlineWidth, -outlineWidth), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                batch.DrawString(font, text, textPos + new Vector2(+outlineWidth, -outlineWidth), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                batch.DrawString(font, text, textPos + new Vector2(-outlineWidth, +outlineWidth), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                batch.DrawString(font, text, textPos + new Vector2(+outlineWidth, +outlineWidth), actualOutlineColor, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);
                    
                // The fill is submitted after the outline copies at the same depth, so in
                // submission order it lands on top.
                batch.DrawString(font, text, textPos, color, outlineRotation, outlineTextOrigin, scale, textEffects, layerDepth);

                if(doCache)
                {
                    // The batch restarts on Game1.defaultRenderTarget with Deferred and
                    // NonPremultiplied, whatever settings the caller had begun it with.
                    batch.End();
                    Game1.theGame.GraphicsDevice.SetRenderTarget(Game1.defaultRenderTarget);
                    batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null);
                    // The replaced entry's texture is disposed here because the dictionary slot is
                    // about to be overwritten.
                    if (cacheEntry != null)
                        cacheEntry.texture.Dispose();
                    cacheEntry = new StringCacheEntry()
                    {
                        scale = scale,
                        texture = newTarget,
                        timeStamp = DateTime.UtcNow,
                        color = color,
                        outlineColor = outlineColor
                    };
                    stringTexCache[text] = cacheEntry;
                }
            }
            else
            {
                // Reuse refreshes the timestamp, which keeps the entry alive through
                // updateStringCache.
                cacheEntry.timeStamp = DateTime.UtcNow;
            }

            if (doCache)
            {
                // The texture holds glyphs rendered at cacheEntry.scale, offset by the outline. So
                // the origin is scaled by that value and shifted by the outline, and the draw
                // scale is the ratio. For example, a request at 1.15 against a texture cached at
                // 1.0 is drawn at 1.15.
                Vector2 outlineOffset = new Vector2(outlineWidth);
                float subCacheScale = scale / cacheEntry.scale;

                batch.Draw(cacheEntry.texture, pos, null, Color.White,
                        rotation,
                        origin * cacheEntry.scale + outlineOffset,
                        new Vector2(subCacheScale),
                        effects,
                        layerDepth);
            }
        }
    }
}
