/*
 * Runs the post-match winner screen and draws the title menu and the paged manual screen.
 * updateWinnerScreen totals rounds won from getScoreList and may cue a crowd sound. When a local
 * human holds Start, it resets the game and starts the move to the start screen with intro music
 * and a timed white flash. drawStartScreen stacks background, video, plane and title, then menu
 * entries whose alpha follows titleOptionsTimer, with the flash on top. drawManualScreen lays out
 * manualDoc pages with renderXmlNode, caches each page in a render target, and slides between
 * pages; both draw methods expect spriteBatch already begun and leave it begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using Steamworks;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace RoboCritters
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public partial class Game1 : Game
	{
		/// <summary>
		/// Called each frame while the winner screen is up; the only way out shown here is a local
		/// human pressing Start, which returns right after starting the transition.
		/// </summary>
		private void updateWinnerScreen(GameTime gameTime)
		{
			// The score list also fills the draw field through its out parameter.
			var scoreList = getScoreList(out this.draw);

			int numRounds = 0;

			for (int i = 0; i < scoreList.Count; i++)
				numRounds += scoreList[i].roundsWon;

			updateMenuBackground();

			// The float cast keeps the ratio from truncating to zero. Example: 10 rounds, first
			// entry won 7 gives 0.7, so the cheer plays; 6 of 10 gives 0.6, so it does not.
			// Checking numRounds > 0 first avoids dividing by zero, and a positive total means the
			// list has at least one entry, so scoreList[0] exists.
			if (SoundMgr.lastPlayedCrowd.Item1 != CrowdSound.crowd_laugh_long && numRounds > 0 && (scoreList[0].roundsWon / (float)numRounds > 0.65f))
			{
				SoundMgr.playCrowd(CrowdEvent.winner_whitewash, 1f, null);
			}

			int prevWinValue = -1;
			int groupNum = -1;
			for (int i = 0; i < scoreList.Count; i++)
			{
				var winValue = scoreList[i].roundsWon;

				var newGroupNum = 0;

				if (prevWinValue != winValue)
				{
					newGroupNum = i + 1;
				}
				else
				{
					newGroupNum = groupNum;
				}

				groupNum = newGroupNum;
				prevWinValue = winValue;
			}

			for (int i = 0; i < scoreList.Count; i++)
			{
				// AI-controlled entries never end the screen; only humans are checked.
				if (scoreList[i].ai == null) {
					// A human with a remote netGamer is skipped. One with no netGamer or a local
					// one is read from its own gamepad.
					if (!(scoreList[i].netGamer == null || scoreList[i].netGamer.IsLocal)) {
						continue;
					}

					// A local human who is not holding Start is skipped, so later players are
					// still checked on this frame.
					if (Input.getGpadState(scoreList[i].playerIndex).Buttons.Start != ButtonState.Pressed) { continue; }
					
				    // Reset runs before the transition is queued, so the start screen begins from
				    // a cleared state.
				    resetEverything();

                    activateTransition(GameState.startScreen);
					SoundMgr.playMusic(MusicType.INTRO);
					// A new 2.6-second timer drives the white flash that drawStartScreen fades out
					// through nukeFlashTimer.
					nukeFlashTimer = new Timer(2.6f);
					nukeFlashActive = true;
					nukeFlashTimer.reset();
					nukeFlashTimer.start();
					SoundMgr.slidingPlaySound(SoundEffectType.nukeHit, 800);
					return;               
				}
			}
		}

		/// <summary>
		/// Ends the caller's sprite batch partway through and restarts it twice with different
		/// blend states, so drawing order sets the layering.
		/// </summary>
		void drawStartScreen()
		{
			// Clear the screen
			graphics.GraphicsDevice.Clear(Color.Black);

			// Scales each menu row's vertical position; the same factor is used as yScale in
			// drawManualScreen.
			const float yOffset = 1.171875f;

			// The title counts as present while its appearance timer still has time left or its
			// sprite still has lifetime.
			bool startScreenTitlePresent = this.titleAppearanceTimer.currentTime > 0 || this.startScreenTitle.lifetime > 0;

			Nullable<float> titleFade = null;
			if (companyLogoTimer == null)
			{
				drawMenuBackground(spriteBatch);
				// The timer's remaining time is subtracted from its total to get elapsed time. The
				// black overlay fades from opaque to clear over the first 1.5 seconds: at 0.75
				// seconds titleFade is 0.5, and after 1.5 seconds no overlay is drawn.
				var timePassed = titleAppearanceTimer.totalTime - titleAppearanceTimer.currentTime;
				if (timePassed < 1.5)
					titleFade = 1 - (float)(timePassed / 1.5);
			}

			// A frame is taken from the video player only while the logo timer exists and the
			// video is not stopped; otherwise videoTexture is cleared so later checks skip the
			// video.
			if (companyLogoTimer != null && VidPlayer.State != MediaState.Stopped)
			{
				videoTexture = VidPlayer.GetTexture();
			}
			else
			{
				videoTexture = null;
			}

			// Without the title, the video is drawn under the plane with a gray overlay. With the
			// title, it is drawn over the plane further down.
			if (!startScreenTitlePresent && videoTexture != null)
			{
				spriteBatch.Draw(videoTexture, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.White);
				spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), videoGrayOverlayColor);
			}

			if (titleFade.HasValue)
			{
				spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(Color.Black, titleFade.Value));
			}

			if (plane != null && plane.isActive)
			{
				// The plane sprite faces left unflipped and is mirrored when flying right,
				// rotating about its center.
				spriteBatch.Draw(planePIC, plane.position, null, Color.White, plane.rotation, new Vector2(planePIC.Width / 2, planePIC.Height / 2), 1.0f, plane.flyingDirection == Facing.LEFT ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0.0f);
				// The propeller shares the plane's pivot. When mirrored, the origin shifts by the
				// plane width minus the prop width so the prop moves to the other side. When
				// propAnim is 0.5 or more, it also shifts by half the plane height.
				spriteBatch.Draw(planePropPIC, plane.position, plane.PropRect, Color.White, plane.rotation, new Vector2(planePIC.Width / 2, planePIC.Height / 2) -
						 ((plane.flyingDirection == Facing.LEFT ? Vector2.Zero : new Vector2(planePIC.Width - planePropPIC.Width, 0))
						 + (plane.propAnim < 0.5f ? Vector2.Zero : new Vector2(0, planePIC.Height / 2))), 1.0f,
						 plane.flyingDirection == Facing.LEFT ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0.0f);
			}

			if (startScreenTitlePresent && videoTexture != null)
			{
				spriteBatch.Draw(videoTexture, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.White);
			}

			// Ends the batch the caller began so the title can be drawn with AlphaBlend. The menu
			// text then uses NonPremultiplied.
			spriteBatch.End();

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);

			spriteBatch.Draw(startScreenTitlePIC, startScreenTitle.position, null, Color.White, startScreenTitle.rotation,
				new Vector2(startScreenTitlePIC.Width / 2, startScreenTitlePIC.Height / 2), 1.0f, SpriteEffects.None, 0.0f);

			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
			// Menu rows sit at (328 + 65k) times yOffset: the first at 384.375, the sixth at
			// 765.234375, all centered on x = 800.
			int center = 1600 / 2;
			int top = 900 / 2 - 122;
			int ySpacing = 65;

			string str = Translator.theTranslator.get(LangPhrase.MAIN_MENU_LOCAL);
			if (this.startScreenChoice == StartScreenChoice.LOCAL)
			{
				// Alpha is the fraction of titleOptionsTimer used up, times 255, so options fade
				// in as currentTime falls toward zero. The selected entry is red at optionScale;
				// every other entry is white at scale 1.
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, top * yOffset), new Color(255, 0, 0, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, optionScale, SpriteEffects.None, 0f);
			}
			else
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, top * yOffset), new Color(255, 255, 255, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, 1f, SpriteEffects.None, 0f);
			}

			str = Translator.theTranslator.get(LangPhrase.MAIN_MENU_ONLINE);
			if (this.startScreenChoice == StartScreenChoice.NETWORK) {
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 1) * yOffset), new Color(255, 0, 0, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, optionScale, SpriteEffects.None, 0f);
			} else {
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 1) * yOffset), new Color(255, 255, 255, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, 1f, SpriteEffects.None, 0f);
			}

			str = Translator.theTranslator.get(LangPhrase.MAIN_MENU_INSTRUCTIONS);
			if (this.startScreenChoice == StartScreenChoice.MANUAL)
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 2) * yOffset), new Color(255, 0, 0, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, optionScale, SpriteEffects.None, 0f);
			}
			else
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 2) * yOffset), new Color(255, 255, 255, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, 1f, SpriteEffects.None, 0f);
			}

			str = Translator.theTranslator.get(LangPhrase.MAIN_MENU_CONTROLS);
			if (this.startScreenChoice == StartScreenChoice.HELP)
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 3) * yOffset), new Color(255, 0, 0, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, optionScale, SpriteEffects.None, 0f);
			}
			else
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 3) * yOffset), new Color(255, 255, 255, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, 1f, SpriteEffects.None, 0f);
			}

			str = Translator.theTranslator.get(LangPhrase.MAIN_MENU_OPTIONS);
			if (this.startScreenChoice == StartScreenChoice.OPTIONS)
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 4) * yOffset), new Color(255, 0, 0, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, optionScale, SpriteEffects.None, 0f);
			}
			else
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 4) * yOffset), new Color(255, 255, 255, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, 1f, SpriteEffects.None, 0f);
			}

			str = Translator.theTranslator.get(LangPhrase.MAIN_MENU_EXIT);
			if (this.startScreenChoice == StartScreenChoice.EXIT)
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 5) * yOffset), new Color(255, 0, 0, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, optionScale, SpriteEffects.None, 0f);
			}
			else
			{
				spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(center, (top + ySpacing * 5) * yOffset), new Color(255, 255, 255, (int)(byte)(((titleOptionsTimer.totalTime - titleOptionsTimer.currentTime) / titleOptionsTimer.totalTime) * 255)), 0, cartoonFONT.MeasureString(str) / 2, 1f, SpriteEffects.None, 0f);
			}

			// Flash alpha is currentTime over totalTime, so the flash starts opaque and fades to
			// clear as its timer runs down.
			if (nukeFlashActive)
			{
				spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(255, 255, 255, (int)(byte)((nukeFlashTimer.currentTime / nukeFlashTimer.totalTime) * 255)));
			}
		}

		/// <summary>
		/// The first call after firstManualRender is set only measures pages: every page it touches
		/// has its texture thrown away at the end. Later calls build and reuse a texture per page
		/// near the screen.
		/// </summary>
		void drawManualScreen()
		{
			const float yScale = 1.171875f;

			// The video and its gray overlay go down first, and the menu background is drawn on
			// top of them.
			if (videoTexture != null)
			{
				spriteBatch.Draw(videoTexture, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.White);
				spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), videoGrayOverlayColor);
			}

			drawMenuBackground(spriteBatch);

            if (manualDoc != null)
            {
                // Eases the shown page 20% toward the target each call: from 0 toward 1 it goes
                // 0.2, 0.36, 0.488 and so on, giving the slide.
                displayedManualPage = displayedManualPage * 0.8f + currentManualPage * 0.2f;

                var pageNodes = manualDoc.ChildNodes[0].ChildNodes;
                int numPages = pageNodes.Count;

                for (int i = 0; i < numPages; i++)
                {
                    // Each page sits one screen width from its neighbor, shifted by the fractional
                    // displayed page.
                    var renderOffset = new Vector2((i - displayedManualPage) * RENDER_AREA_X, 0);

                    // After the first pass, only pages less than one screen width from view are
                    // processed.
                    if (firstManualRender || (renderOffset.X > -RENDER_AREA_X && renderOffset.X < RENDER_AREA_X))
                    {
                        const float maxWidth = 1500;
                        const float maxHeight = 620 * yScale;

                        // On the first pass only page 0 is drawn to a texture. Other pages go
                        // through renderXmlNode at their on-screen offset, which fills
                        // manualPageSize.
                        bool shouldDrawPage = i == 0 || !firstManualRender;

                        if (manualPageTex[i] == null)
                        {
                            bool drewProperly = false;

                            if (shouldDrawPage)
                            {
                                // The sprite batch must be ended before switching render targets.
                                spriteBatch.End();
                                manualPageTex[i] = new RenderTarget2D(GraphicsDevice, RENDER_AREA_X, RENDER_AREA_Y, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                            }

                            // Renders the page, then checks the measured size against the target.
                            // A page needing more than the target minus 100 pixels wide or 50 tall
                            // gets a larger target (margins 110 and 60) and is drawn again. The
                            // loop only repeats when drawing to a texture.
                            do
                            {
                                if (shouldDrawPage)
                                {
                                    GraphicsDevice.SetRenderTarget(manualPageTex[i]);
                                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                                    GraphicsDevice.Clear(ClearOptions.Target, Color.Transparent, 0, 0);
                                }

                                manualPageSize[i] = renderXmlNode(spriteBatch, pageNodes[i], new Vector2(50, 50 * yScale),
                                    maxWidth, maxHeight, 1f, XmlRender_Layout.vertical, XmlContentAlign.center, true,
                                        shouldDrawPage ? Vector2.Zero : renderOffset);

                                if (shouldDrawPage)
                                {
                                    spriteBatch.End();
                                    if (manualPageSize[i].Y + 50 > manualPageTex[i].Height || manualPageSize[i].X + 100 > manualPageTex[i].Width)
                                    {
                                        manualPageTex[i] = new RenderTarget2D(GraphicsDevice, Math.Max(RENDER_AREA_X, (int)manualPageSize[i].X + 110), (int)manualPageSize[i].Y + 60);
                                    }
                                    else
                                    {
                                        drewProperly = true;
                                    }
                                }
                            } while (!drewProperly && shouldDrawPage);

                            // Restores the screen target and reopens the batch so the caller's
                            // drawing can go on.
                            if (shouldDrawPage)
                            {
                                GraphicsDevice.SetRenderTarget(defaultRenderTarget);
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                            }
                        }

                        if (shouldDrawPage)
                        {
                            // Pages only shrink, never grow: a 3000 by 600 page has width ratio 2,
                            // so it draws at scale 0.5. A page within 1500 by 726.5625 draws at 1.
                            float scale = 1 / Math.Max(1, Math.Max(manualPageSize[i].X / maxWidth, manualPageSize[i].Y / maxHeight));
                            spriteBatch.Draw(manualPageTex[i], renderOffset + new Vector2(800, 0), null, Color.White,
                                0, new Vector2(manualPageTex[i].Width / 2, 0), new Vector2(scale), SpriteEffects.None, 0f);
                        }

                        // Textures built during the measuring pass are discarded so the next call
                        // rebuilds them.
                        if (firstManualRender)
                        {
                            manualPageTex[i] = null;
                        }
                    }

                    // Page dots land at 800 + 30i − 15n, so four pages give x of 740, 770, 800 and
                    // 830. The current page is full white, and pages about 0.91 or more away fall
                    // to half gray.
                    spriteBatch.DrawOutlinedString(cartoonFONT, ".",
                        new Vector2(800 + (i / (float)numPages - 0.5f) * 30 * numPages, RENDER_AREA_Y - 120 * yScale),
                        new Color(new Vector3((float)Math.Pow(Math.Max(0, 1f - Math.Abs(i - displayedManualPage) * 1.1f), 0.4) * 0.5f + 0.5f)),
                        0f, new Vector2(cartoonFONT.MeasureString(".").X / 2, 0), 1.75f, SpriteEffects.None, 0f);
                }
                firstManualRender = false;
            }

            // The Back label and the B button icon below it are drawn whether or not a manual is
            // loaded.
            spriteBatch.DrawOutlinedString(cartoonFONT,
                Translator.theTranslator.get(LangPhrase.MENU_BACK),
                new Vector2(162, 675) * yScale,
                new Color(190, 190, 190), 0, cartoonFONT.MeasureString(Translator.theTranslator.get(
                    LangPhrase.MENU_BACK)) / 2, 0.75f, SpriteEffects.None, 0f);

            spriteBatch.Draw(buttonBPIC, new Vector2(162 * yScale, 725 * yScale), null, Color.White, 0, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), 0.85f, SpriteEffects.None, 0.0f);
        }
	}
}
