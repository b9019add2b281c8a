using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RoboCritters
{
    /// <summary>
    /// One player slot of the name-entry screen. A pad's A claims a free slot; left/right then
    /// picks the colour, which is also the critter (colour index = EmoteCharacterType), and A
    /// confirms. A confirmed human's X adds a computer player, set up by the same pad. Colours
    /// are unique across slots through Game1.colorsBeingUsed.
    /// The static members also serve the host screen's critters and lobby emotes.
    /// </summary>
    public class NameEntryObject
    {
        public bool active, isAi, readyForActionStopped, playerIndexSet;
        public PlayerIndex playerIndex;
        public Color tankColor = Color.Transparent;
        private string gamerName;
        private float readyTime;
        private Game1.LobbySprite critter;

        // Per critter: time left on its current emote, which picture it shows, taunt or scared.
        private static float[] emoteTimers = new float[6];
        private static int[] emoteIcons = new int[6];
        private static bool[] emoteScared = new bool[6];

        public NameEntryObject(int slot)
        {
        }

        public void setActive(PlayerIndex playerIndex, bool isAi)
        {
            active = true;
            playerIndexSet = true;
            readyForActionStopped = false;
            this.playerIndex = playerIndex;
            this.isAi = isAi;
            tankColor = changeTankColor(tankColor, true, false);
        }

        /// <summary>
        /// Takes the name of the gamer signed in on this slot's pad, if any.
        /// </summary>
        public void setGamerInfo()
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                if (gamer.PlayerIndex == playerIndex)
                    gamerName = gamer.Gamertag;
        }

        public void releaseColor()
        {
            int pos = colorPosInColorArray(tankColor);
            if (pos >= 0)
                Game1.colorsBeingUsed[pos] = false;
        }

        public void update(float dt, GameTime gameTime, int slot)
        {
            readyTime += dt;
            if (!readyForActionStopped)
            {
                float x = Input.getGpadState(playerIndex).ThumbSticks.Left.X, oldX = Input.getPrevGpadState(playerIndex).ThumbSticks.Left.X;
                if ((x > 0.33f && oldX <= 0.33f) || (x < -0.33f && oldX >= -0.33f))
                {
                    tankColor = changeTankColor(tankColor, x > 0, false);
                    SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, 800);
                }
                if (Input.isPressedOnce(playerIndex, Buttons.A))
                {
                    readyForActionStopped = true;
                    readyTime = 0;
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                }
            }
            else if (!isAi && Input.isPressedOnce(playerIndex, Buttons.X) && canAddAi())
            {
                Array.Find(Game1.nameEntryObjects, n => !n.active).setActive(playerIndex, true);
                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
            }

            EmoteCharacterType emote = (EmoteCharacterType)colorPosInColorArray(tankColor);
            if (critter == null || critter.emote != emote)
                critter = new Game1.LobbySprite(makeCritterSprite(emote), emote, isAi ? null : playerIndex, tankColor);
            critter.Update(gameTime);
        }

        /// <summary>
        /// A computer player can be added while a slot is free and none of this pad's slots is
        /// still being set up.
        /// </summary>
        private bool canAddAi()
        {
            return Array.Exists(Game1.nameEntryObjects, n => !n.active)
                && !Array.Exists(Game1.nameEntryObjects, n => n.active && !n.readyForActionStopped && n.playerIndex == playerIndex);
        }

        public void drawNameEntry(SpriteBatch spriteBatch, Vector2 pos, Texture2D tankTex, SpriteFont font, Texture2D chooser, Texture2D buttonX,
            SpriteFont smallFont, Texture2D buttonY, Texture2D turret, Texture2D box, Texture2D arrow, Texture2D playerIcon, Texture2D computerIcon,
            Texture2D buttonA, int slot)
        {
            spriteBatch.Draw(box, new Rectangle((int)pos.X - 300, (int)pos.Y - 160, 600, 320), active ? tankColor * 0.5f : new Color(0, 0, 0, 120));
            if (!active)
            {
                drawIcon(spriteBatch, buttonA, pos + new Vector2(-35, 0), 50);
                drawIcon(spriteBatch, playerIcon, pos + new Vector2(35, 0), 55);
                return;
            }

            drawIcon(spriteBatch, isAi ? computerIcon : playerIcon, pos + new Vector2(-250, -115), 55);
            string name = Game1.tankNames[colorPosInColorArray(tankColor)];
            spriteBatch.DrawOutlinedString(font, name, pos + new Vector2(0, -125), Color.White, 0, font.MeasureString(name) / 2, 0.65f, SpriteEffects.None, 0, null, 1.5f);
            if (gamerName != null)
                spriteBatch.DrawOutlinedString(smallFont, gamerName, pos + new Vector2(0, -92), new Color(190, 190, 190), 0, smallFont.MeasureString(gamerName) / 2, 0.4f, SpriteEffects.None, 0, null, 1.5f);
            if (critter != null)
                drawCharacterSelectTank(spriteBatch, critter.sprite, pos, critter.emote, ref critter.turretAngle, ref critter.headEffect, 2.5f);

            if (!readyForActionStopped)
            {
                Vector2 origin = new Vector2(arrow.Width, arrow.Height) / 2;
                float scale = 48f / arrow.Height; // 48 pixels high, whatever the texture's size
                spriteBatch.Draw(arrow, pos + new Vector2(-120, 0), null, Color.White, 0, origin, scale, SpriteEffects.FlipHorizontally, 0);
                spriteBatch.Draw(arrow, pos + new Vector2(120, 0), null, Color.White, 0, origin, scale, SpriteEffects.None, 0);
                drawIcon(spriteBatch, buttonA, pos + new Vector2(0, 125), 45);
            }
            else if (!isAi && canAddAi())
            {
                drawIcon(spriteBatch, buttonX, pos + new Vector2(-30, 135), 45);
                drawIcon(spriteBatch, computerIcon, pos + new Vector2(30, 135), 45);
            }
        }

        /// <summary>
        /// The confirmed slot's "ready for action" stamp, which lands from a larger size.
        /// </summary>
        public void drawReadyForAction(SpriteBatch spriteBatch, Vector2 pos, SpriteFont font)
        {
            if (!readyForActionStopped)
                return;
            string text = Translator.theTranslator.get(LangPhrase.PLAYER_SELECT_RFA);
            float scale = MathHelper.Lerp(1.6f, 0.7f, MathHelper.Clamp(readyTime / 0.25f, 0, 1));
            spriteBatch.DrawOutlinedString(font, text, pos + new Vector2(0, 75), Color.Yellow, -0.1f, font.MeasureString(text) / 2, scale, SpriteEffects.None, 0, null, 1.5f);
        }

        private static void drawIcon(SpriteBatch spriteBatch, Texture2D tex, Vector2 centre, int size)
        {
            spriteBatch.Draw(tex, new Rectangle((int)centre.X, (int)centre.Y, size, size), null, Color.White, 0, new Vector2(tex.Width, tex.Height) / 2, SpriteEffects.None, 0);
        }

        private static AnimatedSprite makeCritterSprite(EmoteCharacterType emote)
        {
            Texture2D tex = TankSprite.getTexFromEmote(emote);
            Vector3 size = GameConstants.EmoteSheetSizes[emote];
            AnimatedSprite sprite = new AnimatedSprite((int)size.Y, tex.Width >= 25 ? 25 : (int)size.X, 2.5f, tex,
                tex.Width >= 25 ? tex.Width / (int)(size.X + size.Z * 2) : 1, null);
            sprite.gutterSize = (int)size.Z;
            sprite.recalculateOrigin();
            sprite.setFromProfile(GameConstants.tankAnimProfiles[emote][CurrentAnim.IDLE]);
            return sprite;
        }

        /// <summary>
        /// Index of color in Game1.tankColors, or -1.
        /// </summary>
        public static int colorPosInColorArray(Color color)
        {
            return Array.IndexOf(Game1.tankColors, color);
        }

        /// <summary>
        /// The next free colour from color's place in Game1.tankColors (from the start if color is
        /// not there). Free means unused by other name-entry slots, or with network set, by other
        /// occupied lobby slots. Returns color when none is free.
        /// </summary>
        public static Color changeTankColor(Color color, bool forward, bool network)
        {
            int n = Game1.tankColors.Length, pos = colorPosInColorArray(color);
            if (!network && pos >= 0)
                Game1.colorsBeingUsed[pos] = false;
            for (int i = 0; i < n; i++)
            {
                pos = (pos + (forward ? 1 : n - 1)) % n;
                if (network ? LobbyRoomSlot.SlotColourAvailable(null, pos) : !Game1.colorsBeingUsed[pos])
                {
                    if (!network)
                        Game1.colorsBeingUsed[pos] = true;
                    return Game1.tankColors[pos];
                }
            }
            return color;
        }

        /// <summary>
        /// Turns a lobby critter's gun toward the right stick and faces its head that way; D-pad
        /// up/down taunts or acts scared (sent to the other players in a network game).
        /// </summary>
        public static void ControlCharacterSelectTank(GamePadState? padState, Vector2? move, ref float wantedAngle, Color tankColor, bool firstUpdate,
            ref float? turretAngle, ref SpriteEffects? headEffect, Vector2 position, int slot)
        {
            if (firstUpdate || turretAngle == null)
                turretAngle = wantedAngle = -MathHelper.PiOver4;
            if (move.HasValue && move.Value.LengthSquared() > 0.25f)
                wantedAngle = (float)Math.Atan2(-move.Value.Y, move.Value.X);
            turretAngle = MathHelper.WrapAngle(turretAngle.Value + MathHelper.WrapAngle(wantedAngle - turretAngle.Value) * 0.2f);
            headEffect = Math.Cos(turretAngle.Value) < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

            EmoteCharacterType emote = (EmoteCharacterType)colorPosInColorArray(tankColor);
            if (padState.HasValue && emoteTimers[(int)emote] <= 1f)
            {
                bool taunt = padState.Value.DPad.Up == ButtonState.Pressed;
                if (taunt || padState.Value.DPad.Down == ButtonState.Pressed)
                {
                    int num = Game1.random.Next(1, 7);
                    speak(emote, null, num, !taunt, position.X);
                    if (NetworkMgr.IsNetworkGame)
                        NetworkMgr.p2p_hostScreen_sendLobbyEmote(taunt, (int)emote, num);
                }
            }
        }

        /// <summary>
        /// Draws a lobby critter with its gun and, while it emotes, its speech bubble.
        /// </summary>
        public static void drawCharacterSelectTank(SpriteBatch spriteBatch, AnimatedSprite sprite, Vector2 pos, EmoteCharacterType emote,
            ref float? turretAngle, ref SpriteEffects? headEffect, float scale)
        {
            if (turretAngle == null)
                turretAngle = -MathHelper.PiOver4;
            if (headEffect == null)
                headEffect = SpriteEffects.None;
            SpriteEffects gunFlip = headEffect == SpriteEffects.FlipHorizontally ? SpriteEffects.None : SpriteEffects.FlipVertically;
            Vector2 gunOrigin = new Vector2(23, gunFlip == SpriteEffects.FlipVertically ? Game1.turretPIC.Height - 13 : 13);
            spriteBatch.Draw(Game1.turret2, pos, null, Game1.tankColors[(int)emote], turretAngle.Value, gunOrigin, scale, gunFlip, 0);
            spriteBatch.Draw(Game1.turretPIC, pos, null, Color.White, turretAngle.Value, gunOrigin, scale, gunFlip, 0);
            sprite.position = pos;
            sprite.scale = scale;
            sprite.effect = headEffect.Value;
            sprite.drawWithScale(spriteBatch);

            float timeLeft = emoteTimers[(int)emote];
            if (timeLeft > 0)
            {
                // Fades out over the last 1.33 seconds, as in the game.
                Color fade = Color.White * Math.Min(1f, timeLeft / 1.3333334f);
                Vector2 at = pos + new Vector2(30, -28) * scale;
                int icon = emoteIcons[(int)emote];
                spriteBatch.Draw(Game1.emoteSpeechBubble, at, null, fade, 0, new Vector2(Game1.emoteSpeechBubble.Width, Game1.emoteSpeechBubble.Height) / 2, 1f, SpriteEffects.None, 0);
                spriteBatch.Draw(emoteScared[(int)emote] ? Game1.emoteScaredTex : Game1.emoteLaughTex, at, new Rectangle(icon % 5 * 34, icon / 5 * 34, 34, 34),
                    fade, 0, new Vector2(17, 17), 1f, SpriteEffects.None, 0);
            }
        }

        public static void doTauntSpeak(EmoteCharacterType emote, TankSprite tank, int tauntNum)
        {
            speak(emote, tank, tauntNum, false, Game1.RENDER_AREA_X / 2);
        }

        public static void doScaredSpeak(EmoteCharacterType emote, TankSprite tank, int tauntNum)
        {
            speak(emote, tank, tauntNum, true, Game1.RENDER_AREA_X / 2);
        }

        /// <summary>
        /// Plays voice line num (1 to 6) and shows its picture for 2 seconds.
        /// </summary>
        private static void speak(EmoteCharacterType emote, TankSprite tank, int num, bool scared, float x)
        {
            emoteTimers[(int)emote] = 2f;
            emoteScared[(int)emote] = scared;
            emoteIcons[(int)emote] = (scared ? GameConstants.ScaredEmoteIndicies : GameConstants.TauntEmoteIndicies)[emote][num - 1];
            SoundMgr.playVoice(tank, emote + (scared ? "-scared-" : "-taunt-") + num, x);
        }

        public static void resetEmotes()
        {
            Array.Clear(emoteTimers, 0, emoteTimers.Length);
        }

        public static void updateEmotes(GameTime gameTime)
        {
            for (int i = 0; i < emoteTimers.Length; i++)
                emoteTimers[i] -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }
    }
}
