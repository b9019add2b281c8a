/*
 * Draws the animated menu backdrop and the game-setup and options screens on a 1600×900 layout,
 * and schedules the explosion videos that play behind the menu. updateMenuBackground chooses
 * between a one-off large explosion and a looping small one, loading and disposing the videos on
 * background threads that lock VidPlayer, and writes NukePos. drawMenuBackground then reads the
 * player's current frame and places it by NukePos. It ends and restarts the caller's SpriteBatch
 * several times to change blend state and shader, and both screen methods call it first and keep
 * drawing into the batch it leaves open.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using RoboCritters.Menu;
namespace RoboCritters
{
    public partial class Game1 : Game
    {
        // Menu layouts were designed for a 768-pixel height; this scales them to 900.
        const float BG_SCALE = 900f / 768f;

        /// <summary>
        /// Draws a white outlined string anchored at pos by its centre, left-middle or right-middle
        /// point, so in all three cases the text is vertically centred on pos; a justif value with
        /// no case draws nothing.
        /// </summary>
        private void drawStrJustify(SpriteBatch spriteBatch, String word, Vector2 pos, float scale, Text_Justification justif)
        {
            switch(justif)
            {
                // Origin is half the measured size, so a 200×40 string is anchored at (100, 20)
                // before scaling.
                case Text_Justification.CENTRE: spriteBatch.DrawOutlinedString(cartoonFONT, word, pos, Color.White, 0, cartoonFONT.MeasureString(word) / 2, scale, SpriteEffects.None, 0f, null, 1.5f); break;

                case Text_Justification.LEFT: spriteBatch.DrawOutlinedString(cartoonFONT, word, pos, Color.White, 0, new Vector2(0, cartoonFONT.MeasureString(word).Y / 2), scale, SpriteEffects.None, 0, null, 1.5f); break;
                // An origin at the full measured width puts the text's right edge on pos.
                case Text_Justification.RIGHT: spriteBatch.DrawOutlinedString(cartoonFONT, word, pos, Color.White, 0, new Vector2(cartoonFONT.MeasureString(word).X, cartoonFONT.MeasureString(word).Y / 2), scale, SpriteEffects.None, 0, null, 1.5f); break;
            }
        }

        /// <summary>
        /// Expects an open SpriteBatch from the caller: it ends that batch, draws in passes
        /// (background, shaded video, foreground, additive sun) and returns with a new
        /// NonPremultiplied batch open, so the caller's later draws land on top of the backdrop.
        /// </summary>
        private void drawMenuBackground(SpriteBatch spriteBatch)
        {
            // Fits the picture's height to 900 pixels whatever its source size: BG_SCALE * 768 is
            // 900, so a 768-tall image gets 900/768 ≈ 1.17 and a 1080-tall one ≈ 0.83; width uses
            // the same factor.
            float bgScale = BG_SCALE * 768f / mainMenuBgPIC.Height;
            Vector2 SCALE_VEC = new Vector2(bgScale);
            Vector2 vidpos = new Vector2(800, 450);
            spriteBatch.Draw(mainMenuBgPIC, vidpos, null, Color.White, 0, new Vector2(mainMenuBgPIC.Width / 2, mainMenuBgPIC.Height / 2), SCALE_VEC, SpriteEffects.None, 0f);
            Texture2D texture = null;
            spriteBatch.End();
            // The video frame gets its own batch so NukeVideoEffect applies only to it.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, NukeVideoEffect);
            if (VidPlayer.State == MediaState.Playing && VidPlayer.Video != null)
            {
                try
                {
                    // If GetTexture throws InvalidOperationException, this frame's video is
                    // skipped and texture stays null.
                    texture = VidPlayer.GetTexture();
                }
                catch (InvalidOperationException) { }
                float x = NukePos.X;
                float y = -50f;
                // Piecewise-linear height profile as (slope, segment length) pairs laid end to end
                // from x = 0, used to find y under NukePos.X; the lengths sum to 2425.
                float[] fart =
                {
                    0, 110, 2.5f, 80, 0.5f, 110, -1.5f, 110, 0, 120, 1.25f, 100, 1.75f, 50, -1.2f, 120, 1.2f, 150, -1.5f, 100, -0.5f, 75, 0, 300, 0.5f, 1000
                };
                int kkkk = 0;
                float kkkkk = 0;
                // Adds length × slope for whole segments until the running start kkkkk passes x;
                // kkkk then points two past the segment containing x.
                for (; kkkk < fart.Length - 1 && kkkkk <= x; kkkkk += fart[kkkk + 1], kkkk += 2)
                {
                    y += fart[kkkk + 1] * fart[kkkk];
                }
                // Removes the part of the last segment beyond x. Example x = 150: the loop adds 0
                // and then 2.5 × 80, giving y = 150 with kkkkk = 190; subtracting 2.5 × (190 −
                // 150) = 100 leaves y = 50, i.e. 40 pixels along a slope of 2.5 from −50.
                y -= fart[kkkk - 2] * (kkkkk - x);
                // The large explosion is pinned to the top edge; the small one sits 10 pixels
                // below the profile height.
                Vector2 offs = new Vector2(x, VidPlayer.Video == bigNukeVideo ? 0f : y + 10f);
                // Origin is top-centre, so offs.X is the video's horizontal middle and offs.Y its
                // top edge.
                if (texture != null)
                    spriteBatch.Draw(texture, offs, null, Color.White, 0f, new Vector2(texture.Width / 2, 0f), Vector2.One, SpriteEffects.None, 0f);
            }
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);
            // The second background layer is drawn after the video, so it overlaps the video
            // wherever it is opaque.
            spriteBatch.Draw(mainMenuBgPIC2, vidpos, null, Color.White, 0, new Vector2(mainMenuBgPIC2.Width / 2, mainMenuBgPIC2.Height / 2), SCALE_VEC, SpriteEffects.None, 0f);
            spriteBatch.End();

            Vector2 SUN_SCALE_VEC = SCALE_VEC;
            // Sun centre sits 180,135 layout pixels right of and below screen centre, scaled with
            // the background so it stays on the same spot of the picture.
            Vector2 SUN_POS = vidpos + new Vector2(180, 135) * bgScale;

            // Additive blending brightens what is underneath, so the four overlapping sun and haze
            // sprites add up rather than cover each other.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null);
            // The two sun copies spin in opposite directions at different rates (3 and −1.5 times
            // menuTime) and pulse by 4% and 3% at different frequencies and phases.
            spriteBatch.Draw(mainMenuSunPIC, SUN_POS, null, new Color(Color.White, 80), menuTime * 3, new Vector2(mainMenuSunPIC.Width / 2, mainMenuSunPIC.Height / 2),
                SUN_SCALE_VEC * (1 + 0.04f * (float)Math.Sin((menuTime + 0.75f) * 6)), SpriteEffects.None, 0f);
            spriteBatch.Draw(mainMenuSunPIC, SUN_POS, null, new Color(Color.White, 80), -menuTime * 1.5f, new Vector2(mainMenuSunPIC.Width / 2, mainMenuSunPIC.Height / 2),
                SUN_SCALE_VEC * (1 + 0.03f * (float)Math.Sin(menuTime * 5)), SpriteEffects.None, 0f);
            // The haze layers spin faster and pulse harder, the first by up to 12.5%.
            spriteBatch.Draw(mainMenuSunHazePIC,
                SUN_POS, null, new Color(Color.White, 200), menuTime * 4, new Vector2(mainMenuSunHazePIC.Width / 2, mainMenuSunHazePIC.Height / 2),
                SUN_SCALE_VEC * (1 + 0.125f * (float)Math.Sin(menuTime * 7)), SpriteEffects.None, 0f);
            spriteBatch.Draw(mainMenuSunHaze2PIC,
                SUN_POS, null, new Color(Color.White, 170), menuTime * 4, new Vector2(mainMenuSunHaze2PIC.Width / 2, mainMenuSunHaze2PIC.Height / 2),
                SUN_SCALE_VEC * (1 + 0.05f * (float)Math.Sin((menuTime + 1) * 5)), SpriteEffects.None, 0f);
            spriteBatch.End();

            // Leaves a batch open for the caller's further draws.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, null);
            // menuTime grows 0.001 per call and WrapAngle keeps it within −π..π, so after about
            // 3142 calls from 0 it jumps from about π to about −π, then every 6283 calls.
            menuTime = MathHelper.WrapAngle(menuTime + 0.001f);
        }
        /// <summary>
        /// Runs the video schedule once per update; any exception thrown here is swallowed and the
        /// rest of the method is skipped for that update.
        /// </summary>
        private void updateMenuBackground()
        {
            try
            {
                // The first 500 ms of each pass of the looping small video counts as its start;
                // didRepositionNuke latches so the new position and sound happen once per pass,
                // and is cleared outside that window.
                if (VidPlayer.Video != null && (VidPlayer.Video == smallNukeVideo && VidPlayer.PlayPosition < TimeSpan.FromMilliseconds(500)))
                {
                    if (!didRepositionNuke)
                    {
                        ax += 20;
                        ax %= smallNukeVideo.Width;
                        // The random x keeps the whole video width inside RENDER_AREA_X; y falls
                        // in 150..169.
                        NukePos = new Vector2(smallNukeVideo.Width / 2 + draw_random.Next(RENDER_AREA_X - smallNukeVideo.Width), 150 + draw_random.Next(20));
                        SoundMgr.slidingPlaySound(SoundEffectType.distantBomb, NukePos.X);
                        didRepositionNuke = true;
                    }
                }
                else
                {
                    didRepositionNuke = false;
                }
                // startedPlayingNukeVideo is set before a loader thread starts and cleared by that
                // thread at its end; while it is set no new switch is started.
                if (!startedPlayingNukeVideo)
                {
                    if (VidPlayer.State == MediaState.Stopped || VidPlayer.Video == null)
                    {
                        // Reached when there is no video but the player is not Stopped.
                        if (VidPlayer.State != MediaState.Stopped)
                        {
                            lock (VidPlayer)
                            {
                                VidPlayer.Stop();
                            }
                        }
                        bool titleOnscreen = titleAppearanceTimer.currentTime > 0 || startScreenTitle.lifetime > 0;
                        bool randChance = (draw_random.Next(5) == 0);
                        // The large explosion always comes first; after it, each update that finds
                        // the player stopped has a one-in-five chance of another large one,
                        // otherwise the small loop starts.
                        if (!doneFirstBigNuke || randChance)
                        {
                            // The large explosion waits until titleAppearanceTimer has run out;
                            // until then nothing starts and the check repeats on the next update.
                            if (titleAppearanceTimer.currentTime <= 0)
                            {
                                doneFirstBigNuke = true;
                                NukePos = new Vector2(bigNukeVideo.Width / 2, 0);
                                startedPlayingNukeVideo = true;
                                // Under the VidPlayer lock the thread disposes the small video,
                                // loads the large one if needed and plays it, then clears
                                // startedPlayingNukeVideo so scheduling resumes.
                                new System.Threading.Thread(new System.Threading.ParameterizedThreadStart((x) =>
                                {
                                    lock (VidPlayer)
                                    {
                                        if (smallNukeVideo != null)
                                        {
                                            smallNukeVideo.Dispose();
                                            smallNukeVideo = null;
                                        }
                                        if (bigNukeVideo == null)
                                        {
                                            bigNukeVideo = Content.Load<Video>("Video/big_nuke");
                                        }
                                        VidPlayer.Play(bigNukeVideo);
                                    }
                                    SoundMgr.slidingPlaySound(SoundEffectType.startupExplosion, 200);
                                    startedPlayingNukeVideo = false;
                                })).Start();
                            }
                        }
                        else
                        {
                            startedPlayingNukeVideo = true;
                            // Reloads the small video only if it is not current or has stopped;
                            // either way NukePos and the sound are refreshed, as at the start of
                            // each loop pass.
                            new System.Threading.Thread(new System.Threading.ParameterizedThreadStart((x) =>
                            {
                                if (VidPlayer.Video != smallNukeVideo || VidPlayer.State == MediaState.Stopped)
                                {
                                    lock (VidPlayer)
                                    {
                                        if (bigNukeVideo != null)
                                        {
                                            bigNukeVideo.Dispose();
                                            bigNukeVideo = null;
                                        }
                                        if (smallNukeVideo == null)
                                        {
                                            smallNukeVideo = Content.Load<Video>("Video/small-nuke");
                                        }
                                        // Looping lets the small explosion repeat, and the
                                        // start-of-pass check at the top of this method moves it
                                        // each pass.
                                        VidPlayer.IsLooped = true;
                                        VidPlayer.Play(smallNukeVideo);
                                    }
                                }
                                ax += 20;
                                ax %= smallNukeVideo.Width;
                                NukePos = new Vector2(smallNukeVideo.Width / 2 + draw_random.Next(RENDER_AREA_X - smallNukeVideo.Width), 150 + draw_random.Next(20));
                                SoundMgr.slidingPlaySound(SoundEffectType.distantBomb, NukePos.X);
                                startedPlayingNukeVideo = false;
                            })).Start();
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Draws the setup screen into the batch left open by drawMenuBackground: header, game
        /// option menu, a framed picture of the current gamemode with its option icons and
        /// description below, button prompts, and last the level-generation loading overlay.
        /// </summary>
        private void drawGameSetupScreen()
        {
            float scale = BG_SCALE;
            drawMenuBackground(spriteBatch);
            // When videoTexture is set it is stretched over the render area and dimmed with
            // nukeFlashPIC tinted by videoGrayOverlayColor.
            if (videoTexture != null)
            {
                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.White);
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), videoGrayOverlayColor);
            }
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_CUSTOMISE), new Vector2(800, 75 * scale), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_CUSTOMISE)) / 2, 1.5f, SpriteEffects.None, 0, null, 1.5f);
            // tierMenuSize holds the frame's top-left corner and tierMenuOffset its width and
            // height, as the frame Rectangle shows; at scale 1.171875 they come to (794, 181) and
            // (457, 328).
            Point tierMenuSize = new Point((int)(800 - 5 * scale), (int)(155 * scale));
            Point tierMenuOffset = new Point((int)(390 * scale), (int)(280 * scale));
            Vector2 gameOptionMenuPos = new Vector2(-414, -20);
            Color gameOptionMenuTextColor = Color.White;
            MenuOptionDrawStrategy gameOptionMenuDrawStrategy = new MenuOptionStratAboveBelow(15);
            gameOptionMenu.draw(spriteBatch, cartoonFONT, gameOptionMenuPos, gameOptionMenuDrawStrategy, 62);
            float framePadding = -20 * scale;
            // framePadding is negative, so subtracting it moves the picture inward and adding it
            // twice shrinks it: with the numbers above bgRect is (817, 196, 410, 281), about 23
            // pixels inside the frame and raised by 8.
            Rectangle bgRect = new Rectangle((int)(tierMenuSize.X - framePadding), (int)(tierMenuSize.Y - framePadding) - 8, (int)(tierMenuOffset.X + framePadding * 2), (int)(tierMenuOffset.Y + framePadding * 2)); ;
            spriteBatch.Draw(gamemodeScreens[gamemode], bgRect, Color.White);
            spriteBatch.Draw(frame, new Rectangle(tierMenuSize.X, tierMenuSize.Y, tierMenuOffset.X, tierMenuOffset.Y), Color.White);
            float optIconSz = 42 * scale;
            float optIconYSz = 42 * scale;
            float optionIconPadding = 10 * scale;
            List<Texture2D> icons = getOptScreenIconsToDraw(gamemode);
            // Row width is n icons plus n−1 gaps; 3 icons at scale 1.171875 give 3 × 49.2 + 2 ×
            // 11.7 ≈ 171 pixels, and xxx starts half that left of the frame's centre so the row is
            // centred just under the frame.
            float totWid = icons.Count * optIconSz + (icons.Count - 1) * optionIconPadding;
            float xxx = tierMenuSize.X + tierMenuOffset.X / 2 - totWid / 2, yyy = tierMenuSize.Y + tierMenuOffset.Y + 9 * scale;
            for (int i = 0; i < icons.Count; i++)
            {
                spriteBatch.Draw(icons[i], new Rectangle((int)xxx, (int)yyy, (int)optIconSz, (int)optIconYSz), null, Color.White);
                xxx += optIconSz;
                // No gap follows the last icon, matching totWid.
                if (i < icons.Count - 1)
                    xxx += optionIconPadding;
            }
            int gm = (int)gamemode;
            // The description is looked up by the gamemode's integer value, wrapped to 1100 ×
            // scale and drawn at half size, one line every 30 × scale pixels.
            List<String> descLines = WrapText(cartoonFONT, Translator.theTranslator.get("OPTIONS_GAMEMODE_DESC", gm), 1100 * scale);
            for (int i = 0; i < descLines.Count; i++)
            {
                spriteBatch.DrawOutlinedString(cartoonFONT, descLines[i], new Vector2(800 + 189 * scale, (524 + i * 30) * scale), gameOptionMenuTextColor, 0, cartoonFONT.MeasureString(descLines[i]) / 2, 0.5f, SpriteEffects.None, 0, null, 1.5f);
            }
            // Bottom prompts: back with B at the left, random with X in the middle, go with A at
            // the right.
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_BACK), new Vector2(162 * scale, 900 - 93 * scale), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_BACK)) / 2, 0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonBPIC, new Vector2(162 * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), 0.85f, SpriteEffects.None, 0);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_RANDOM), new Vector2(800 - 0 * scale, 900 - 93 * scale), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_RANDOM)) / 2, 0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonXPIC, new Vector2(800 - 0 * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonXPIC.Width / 2, buttonXPIC.Height / 2), 0.85f, SpriteEffects.None, 0);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_GO), new Vector2(1600 - 159 * scale, 900 - 93 * scale), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_GO)) / 2, 0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonAPIC, new Vector2(1600 - 159 * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonAPIC.Width / 2, buttonAPIC.Height / 2), 0.75f, SpriteEffects.None, 0);
            // The loading overlay is drawn last so it covers everything; LevGenLoadAlpha sets the
            // opacity of both the black fill and the text, so at 0 neither shows.
            spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color((byte)0, (byte)0, (byte)0, (byte)LevGenLoadAlpha));
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_LOADING), new Vector2(800, 450 - 20 * scale), new Color((byte)255, (byte)255, (byte)255, (byte)LevGenLoadAlpha), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_LOADING)) / 2, 1f, SpriteEffects.None, 0, null, 1.5f);
        }

        /// <summary>
        /// Draws the options screen over the menu backdrop: header, configMenu and a back prompt,
        /// with an apply prompt on X shown only while configScreenApplyPending is set.
        /// </summary>
        private void drawConfigScreen()
        {
            float scale = BG_SCALE;
            drawMenuBackground(spriteBatch);
            if (videoTexture != null)
            {
                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.White);
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), videoGrayOverlayColor);
            }
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_OPTIONS), new Vector2(800, 75 * scale), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_OPTIONS)) / 2, 1.5f, SpriteEffects.None, 0, null, 1.5f);

            Vector2 menuTextPos = new Vector2(0, 80);
            MenuOptionDrawStrategy menuStrat = new MenuOptionStratAboveBelow(20);
            configMenu.draw(spriteBatch, cartoonFONT, menuTextPos, menuStrat);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_BACK), new Vector2(162 * scale, 900 - 93 * scale), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_BACK)) / 2, 0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonBPIC, new Vector2(162 * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), 0.85f, SpriteEffects.None, 0);
            if (configScreenApplyPending)
            {
                spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.OPTIONS_APPLY), new Vector2(1600 - 159 * scale, 900 - 93 * scale), new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.OPTIONS_APPLY)) / 2, 0.75f, SpriteEffects.None, 0, null, 1.5f);
                spriteBatch.Draw(buttonXPIC, new Vector2(1600 - 159 * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonXPIC.Width / 2, buttonXPIC.Height / 2), 0.75f, SpriteEffects.None, 0);
            }
        }
    }
}
