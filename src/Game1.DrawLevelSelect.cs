/*
 * Draws one frame of the level-select screen. It shows a preview of the generated landscape
 * (background, terrain, rock strip, weather sprites and a noise overlay), a decorated frame, the
 * header and round counter, the button prompts, and the list of level options with arrows around
 * the selected one. Network games add a waiting message, a countdown and full-screen darkening
 * layers. The method expects spriteBatch to be open when called; midway it ends and restarts the
 * batch twice and leaves it open for the caller. It also changes state: waitOnPlayersAlpha moves
 * by 4 per call, and the nuke flash timer and flag are reset in some branches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using log4net;
using Ionic.Zip;
using Steamworks;


namespace RoboCritters
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Called once per frame. It only reads the option state it shows, apart from
        /// waitOnPlayersAlpha and the nuke flash fields written near the end. Draw order decides
        /// layering, so later calls cover earlier ones.
        /// </summary>
        private void drawLevelSelectScreen()
        {
            // Layout numbers are written for a 768-high design and multiplied by 900/768 =
            // 1.171875. Many positions mix this scaled offset with fixed values such as the 800
            // centre line, the 1600 right edge and the 900 bottom edge.
            float scale = (900.0f / 768.0f);
            // The preview's top-left corner is x = 800 - 79 * 1.171875 ≈ 707.4 and y = (384 - 128
            // - 3) * 1.171875 ≈ 296.5. The preview rectangle is 512 * scale = 600 wide and
            // (int)(288 * scale) = 337 high.
            float minimapPICx = 800.0f - 79.0f * scale;
            float minimapPICy = (float)(768.0f / 2.0f - 256.0f / 2.0f - 3.0f) * scale;

            // The Gothic background is tinted almost black (16,16,16). Every other landscape type
            // draws it untinted into the same preview rectangle.
            if (GameVariables.landscapeTypeCopy == LandscapeType.Gothic)
            {
                spriteBatch.Draw(landscape.getBgTex(),
                new Rectangle((int)minimapPICx, (int)minimapPICy, (int)(512 * scale), (int)(288 * scale)), new Color(16, 16, 16));
            }
            else
            {
                spriteBatch.Draw(landscape.getBgTex(),
                    new Rectangle((int)minimapPICx, (int)minimapPICy, (int)(512 * scale), (int)(288 * scale)), Color.White);

            }

            // Only the Y component is used, in the rock strip height: 10 * 0.42666668 * 1.171875 ≈
            // 5.0, so the strip is 5 pixels high.
            Vector2 minimapScale = new Vector2(0.32f, 0.42666668f);
            // The finished terrain goes over the background in exactly the same rectangle, so the
            // two stay aligned.
            spriteBatch.Draw(landscape.finishedLandscapeTex,
                new Rectangle((int)minimapPICx, (int)minimapPICy, (int)(512 * scale), (int)(288 * scale)), Color.White);
            // The rock-bed strip sits 332 pixels below the preview top, just above the bottom edge
            // of the 337-pixel-high preview, and is tinted with rockBedColor.
            spriteBatch.Draw(rockPIC, new Rectangle((int)minimapPICx, (int)minimapPICy + 332, (int)(512 * scale), (int)(scale * 10f * minimapScale.Y)), rockBedColor);

            
            // Only survival modes can show the LEVEL_SELECT_NOCAVERN warning.
            if (gamemode == Gamemode.Survival || gamemode == Gamemode.Basic_Survival)
            {
                // ThreadActive is checked first, so the warning appears only once the level
                // generation thread is no longer running.
                if (!ThreadActive(levelGenThread) && Landscape.isLevelCavern())
                {
                    // A grey, partly transparent (alpha 170) layer over the whole preview dims it
                    // before the cross and message are drawn.
                    spriteBatch.Draw(tankCheckSpotsPIC, new Rectangle((int)minimapPICx, (int)minimapPICy, (int)(512 * scale), (int)(288 * scale)), new Color(128, 128, 128, 170));
                    // The cross sits at (256, 129) * scale inside the preview, about its centre.
                    // Its origin is the texture centre, so position and 0.75 * scale sizing apply
                    // around that point.
                    spriteBatch.Draw(redx, new Vector2(minimapPICx + 256.0f * scale, minimapPICy + 129.0f * scale), null, Color.White, 0, new Vector2(redx.Width / 2, redx.Height / 2), 0.75f * scale, SpriteEffects.None, 0.0f);

                    // Using half the measured string size as origin centres the warning text
                    // horizontally at the preview's middle, near its bottom edge.
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_NOCAVERN),
                        new Vector2(minimapPICx + 256.0f * scale, minimapPICy + 264.0f * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_NOCAVERN)) / 2,
                        0.35f * scale, SpriteEffects.None, 0.0f, null, 1.5f);
                }
            }

                // Clouds are drawn only for Woodland when the level is custom or not a cavern. The
                // else branch draws mist for any Gothic level regardless of cavern state. Both use
                // the sprites' stored screen positions and half their stored scale.
                if (GameVariables.landscapeTypeCopy == LandscapeType.Woodland && (GameVariables.typeOfLevel == TypeOfLevel.Custom || !Landscape.isLevelCavern()))
                {
                    // Integer arithmetic draws only the first five sixths of the array, rounded
                    // down: 12 clouds give 10, 5 give 4.
                    for (int i = 0; i < clouds.Length * 5 / 6; i++)
                    {
                        spriteBatch.Draw(cloudPIC, clouds[i].position, null, Color.White, clouds[i].rotation, new Vector2(cloudPIC.Width / 2, cloudPIC.Height / 2), clouds[i].scale / 2, SpriteEffects.None, 0.0f);
                    }
                }

                else if (GameVariables.landscapeTypeCopy == LandscapeType.Gothic)
                {
                    // Mist uses the same five-sixths count as the clouds, drawn at alpha 200 for a
                    // softer look.
                    for (int i = 0; i < mist.Length * 5 / 6; i++)
                    {
                        spriteBatch.Draw(mistPIC, mist[i].position, null, new Color(255, 255, 255, 200), mist[i].rotation, new Vector2(mistPIC.Width / 2, mistPIC.Height / 2), mist[i].scale / 2, SpriteEffects.None, 0.0f);
                    }
                }

                // Tiles the noise texture from the preview corner. i runs 0..576 (i < 600) and j
                // runs 0..448 (j < 450) in steps of 64, giving 10 columns by 8 rows.
                for (int i = 0; i < 1024.0f * scale / 2.0f; i += 64)
                {
                    for (int j = 0; j < 768.0f * scale / 2.0f; j += 64)
                    {
                        // Each tile takes a 64x64 source region at a random offset of 0..63 from
                        // draw_random, so the grain changes every frame. Its opacity is noiseAlpha
                        // * 255.
                        spriteBatch.Draw(noise,
                            new Vector2((float)minimapPICx + i, (float)minimapPICy + j), new Rectangle(draw_random.Next(64), draw_random.Next(64), 64, 64), new Color(255, 255, 255, (int)(255f * noiseAlpha)));
                    }
                }


                // The generating text fades in over only the upper half of noiseAlpha's range. The
                // value is clamp(noiseAlpha - 0.5, 0, 1) * 2, so 0.5 or less gives 0, 0.75 gives
                // 0.5 and 1.0 gives 1.0.
                float textdyingAlpha = 0.5f;
                float textdyingMid = noiseAlpha - textdyingAlpha;
                textdyingMid = MathHelper.Clamp(textdyingMid, 0f, 1f);
                if (textdyingMid != 0f)
                    textdyingMid = textdyingMid = textdyingMid * (1f / (1f - textdyingAlpha));

                // The centred text sits at x = 800 + 183 * scale ≈ 1014.5 and y = 380 * scale ≈
                // 445.3, near the middle of the preview, in grey faded by textdyingMid.
                spriteBatch.DrawOutlinedString(
                                    cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_GENERATING),
                                    new Vector2(800 + 183f * scale, 380 * scale),
                                    new Color(190, 190, 190, (int)(255f * textdyingMid)), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_GENERATING)) / 2,
                                    0.75f, SpriteEffects.None, 0.0f, null, 1.5f);
                
                // The frame art is drawn after the preview content so it covers its edges. The
                // origin of half the texture width centres it on x = 800 with its top at y = 0.
                spriteBatch.Draw(levelGenBackgroundPIC, new Vector2(800, 0), null, Color.White, 0, new Vector2(levelGenBackgroundPIC.Width, 0) / 2, (scale), SpriteEffects.None, 0.0f);

                // Ending the batch flushes everything drawn so far, so the additive layer blends
                // over the finished frame below it.
                spriteBatch.End();
                // Additive blending adds this texture's colour to what is already there,
                // brightening the frame rather than covering it.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

                spriteBatch.Draw(levelGenBackgroundAddPIC, new Vector2(800, 0), null, Color.White, 0, new Vector2(levelGenBackgroundAddPIC.Width, 0) / 2, (scale), SpriteEffects.None, 0.0f);

                // The batch restarts with NonPremultiplied blending. Every colour below that uses
                // an alpha channel, such as (190,190,190,a) or (0,0,0,a), is therefore treated as
                // straight alpha and fades as written.
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                // The header is centred on x = 800 at y ≈ 87.9, drawn at 1.5 times font size.
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_LEVELCREATE),
                    new Vector2(800, 75 * scale),
                    Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_LEVELCREATE)) / 2,
                    1.5f, SpriteEffects.None, 0.0f, null, 1.5f);

                float textscale = 0.5f;
                // The winner's name and the "chooses" phrase are tilted -45° in the top-left
                // corner. tanks[roundWinner] must be a valid entry, because its name and, in
                // network games, its netGamer are read.
                drawTankName(spriteBatch, tanks[roundWinner], new Vector2(100f * scale, 96f * scale), -MathHelper.PiOver4, new Color(190, 190, 190), 220f * scale, false, 0.9f, textscale);
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_CHOOSES),
                    new Vector2(124f * scale, 120f * scale),
                    new Color(190, 190, 190), -MathHelper.PiOver4, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_CHOOSES)) / 2,
                    textscale, SpriteEffects.None, 0.0f, null, 1.5f);

                // The round label mirrors the left corner: x = 1600 - offset and a +45° tilt. The
                // trailing space is part of the measured string, so centring includes it.
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_ROUND) + " ",
                    new Vector2(1600f - 100f * scale, 96f * scale),
                    new Color(190, 190, 190), MathHelper.PiOver4, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_ROUND) + " ") / 2,
                    textscale, SpriteEffects.None, 0.0f, null, 1.5f);
                // The round counter is 1-based. With 0 rounds played and 5 rounds per game it
                // reads "1 / 5".
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, ((numberOfRoundsPlayed + 1) + " / " + GameVariables.NumberOfRoundsPerGame),
                    new Vector2(1600f - 124f * scale, 120f * scale),
                    new Color(190, 190, 190), MathHelper.PiOver4, cartoonFONT.MeasureString(((numberOfRoundsPlayed + 1) + " / " + GameVariables.NumberOfRoundsPerGame)) / 2,
                    textscale, SpriteEffects.None, 0.0f, null, 1.5f);

                // Button columns are centred at (320n - 160 + 30) * scale. For n = 1..4 this gives
                // about 222.7, 597.7, 972.7 and 1347.7. Labels sit at y = 900 - 93 * scale ≈ 791
                // and button icons at 900 - 43 * scale ≈ 849.6.
                int width = 320;
                int space = 30;
                string backbtnstr = Translator.theTranslator.get(LangPhrase.MENU_QUIT);
                // The back prompt reads MENU_BACK only before any round is played in a local game.
                // In every other case it stays MENU_QUIT.
                if (numberOfRoundsPlayed == 0 && !NetworkMgr.IsNetworkGame)
                    backbtnstr = Translator.theTranslator.get(LangPhrase.MENU_BACK);

                spriteBatch.DrawOutlinedString(
                cartoonFONT, backbtnstr,
                new Vector2((width * 1 - width / 2 + space) * scale, 900 - 93 * scale),
                new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(backbtnstr) / 2,
                0.75f, SpriteEffects.None, 0.0f, null, 1.5f);
                spriteBatch.Draw(buttonBPIC, new Vector2((width * 1 - width / 2 + space) * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), 0.85f, SpriteEffects.None, 0.0f);


                // The Random, Another and Begin prompts appear for local games or when the round
                // winner is local. Short-circuit evaluation means netGamer is read only in network
                // games.
                if (!NetworkMgr.IsNetworkGame || tanks[roundWinner].netGamer.IsLocal)
                {
                    spriteBatch.DrawOutlinedString(
                            cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_RANDOM),
                            new Vector2((width * 2 - width / 2 + space) * scale, 900 - 93 * scale),
                            new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_RANDOM)) / 2,
                            0.75f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.Draw(buttonXPIC, new Vector2((width * 2 - width / 2 + space) * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonXPIC.Width / 2, buttonXPIC.Height / 2), 0.85f, SpriteEffects.None, 0.0f);


                        // The Another prompt and its button go in the third column, beside Random
                        // in the second.
                        spriteBatch.DrawOutlinedString(
                            cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_ANOTHER),
                            new Vector2((width * 3 - width / 2 + space) * scale, 900 - 93 * scale),
                            new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_ANOTHER)) / 2,
                            0.75f, SpriteEffects.None, 0.0f, null, 1.5f);


                        spriteBatch.Draw(buttonAPIC, new Vector2((width * 3 - width / 2 + space) * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonAPIC.Width / 2, buttonAPIC.Height / 2), 0.85f, SpriteEffects.None, 0.0f);

                        // The Begin prompt uses the start button icon at a slightly smaller 0.8
                        // scale than the other three buttons.
                        spriteBatch.DrawOutlinedString(
                            cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_BEGIN),
                            new Vector2((width * 4 - width / 2 + space) * scale, 900 - 93 * scale),
                            new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_BEGIN)) / 2,
                            0.75f, SpriteEffects.None, 0.0f, null, 1.5f);
                        spriteBatch.Draw(buttonStartPIC, new Vector2((width * 4 - width / 2 + space) * scale, 900 - 43 * scale), null, Color.White, 0, new Vector2(buttonStartPIC.Width / 2, buttonStartPIC.Height / 2), 0.8f, SpriteEffects.None, 0.0f);
                }
                if (NetworkMgr.IsNetworkGame && !tanks[roundWinner].netGamer.IsLocal)
                {
                    string winnername = Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_WINNER);
                    // In the first round the text names the host phrase instead of the winner
                    // phrase.
                    if (numberOfRoundsPlayed == 0)
                        winnername = Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_HOST);
                    // The message opacity follows wangScale: 0.5 gives 100, and 1.5 gives 300,
                    // clamped to 255. The clamp keeps the value inside byte range before the
                    // casts.
                    float dyingAlpha = 200f * wangScale;
                        dyingAlpha = MathHelper.Clamp(dyingAlpha, 0f, 255f);

                        spriteBatch.DrawOutlinedString(
                             cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_PLEASE_WAIT),
                             new Vector2(800 + 170f * scale, 675 * scale),
                             new Color(255, 255, 255, (int)(byte)dyingAlpha), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_PLEASE_WAIT)) / 2,
                             0.75f, SpriteEffects.None, 0.0f, null, 1.5f);
                        spriteBatch.DrawOutlinedString(
                            cartoonFONT, winnername + " " + Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_CHOOSINGLEV),
                            new Vector2(800 + 170f * scale, 725 * scale),
                            new Color(255, 255, 255, (int)(byte)dyingAlpha), 0f, cartoonFONT.MeasureString(winnername + " " + Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_CHOOSINGLEV)) / 2,
                            0.75f, SpriteEffects.None, 0.0f, null, 1.5f);

                }
                // randomiseText collects the value text of whichever option is selected. Its
                // measured width spaces the arrows later. If no branch matches, it stays "".
                string randomiseText = "";
                // Each row draws a white label and, 25 * scale lower, a red value. The selected
                // row's value grows from 0.5 to 0.5 * optionScale.
                textscale = 1.0f;

                if (currentlySelectedOption == 0)
                {
                    textscale = optionScale;
                    // Value texts are looked up by string key plus the enum's integer value, so
                    // their order in the translation table must follow the enum order.
                    randomiseText = Translator.theTranslator.get("LEVEL_SELECT_TYPEOFLEVEL", (int)GameVariables.typeOfLevel);
                }
                // Rows are 75 * scale apart, starting with the label at 200 * scale and the value
                // at 225 * scale. All are centred on x = 800 - 282 * scale ≈ 469.5.
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_LEVELTYPE),
                    new Vector2(800 - 282f * scale, 200 * scale),
                    Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_LEVELTYPE)) / 2,
                    0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get("LEVEL_SELECT_TYPEOFLEVEL", (int)GameVariables.typeOfLevel),
                    new Vector2(800 - 282f * scale, 225 * scale),
                    Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get("LEVEL_SELECT_TYPEOFLEVEL", (int)GameVariables.typeOfLevel)) / 2,
                    0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);

                textscale = 1.0f;
                if (currentlySelectedOption == 1)
                {
                    textscale = optionScale;
                    randomiseText = Translator.theTranslator.get("LEVEL_SELECT_ENV", (int)GameVariables.landscapeType);
                }
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_ENV),
                    new Vector2(800 - 282f * scale, 275 * scale),
                    Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_ENV)) / 2,
                    0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get("LEVEL_SELECT_ENV", (int)GameVariables.landscapeType),
                    new Vector2(800 - 282f * scale, 300 * scale),
                    Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get("LEVEL_SELECT_ENV", (int)GameVariables.landscapeType)) / 2,
                    0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);

                // Custom levels use option 2 for plateaus, 3 for hillyness and 4 for features.
                // Preset levels use option 2 for the preset number and 3 for features. Index
                // meaning therefore depends on typeOfLevel.
                if (GameVariables.typeOfLevel == TypeOfLevel.Custom)
                {
                    textscale = 1.0f;
                    if (currentlySelectedOption == 2)
                    {
                        textscale = optionScale;
                        randomiseText = Translator.theTranslator.get("LEVEL_SELECT_PLAT", (int)GameVariables.plateudness);
                    }
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_PLATEAUS),
                        new Vector2(800 - 282f * scale, 350 * scale),
                        Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_PLATEAUS)) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get("LEVEL_SELECT_PLAT", (int)GameVariables.plateudness),
                        new Vector2(800 - 282f * scale, 375 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get("LEVEL_SELECT_PLAT", (int)GameVariables.plateudness)) / 2,
                        0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);
                }
                else
                {
                    textscale = 1.0f;
                    if (currentlySelectedOption == 2)
                    {
                        textscale = optionScale;
                        // The preset number is shown as a plain integer string instead of a
                        // translated phrase.
                        randomiseText = "" + (int)GameVariables.PresetLevelNo;
                    }
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_PRESLEVELNO),
                        new Vector2(800 - 282f * scale, 350 * scale),
                        Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_PRESLEVELNO)) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, ("" + (int)GameVariables.PresetLevelNo),
                        new Vector2(800 - 282f * scale, 375 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(("" + (int)GameVariables.PresetLevelNo)) / 2,
                        0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);
                }

                // Only custom levels have the hillyness row, which pushes features down to option
                // 4 at rows 500/525.
                if (GameVariables.typeOfLevel == TypeOfLevel.Custom)
                {
                    textscale = 1.0f;
                    if (currentlySelectedOption == 3)
                    {
                        textscale = optionScale;
                        randomiseText = Translator.theTranslator.get("LEVEL_SELECT_HILL", (int)GameVariables.hillyness);
                    }
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_HILLYNESS),
                        new Vector2(800 - 282f * scale, 425 * scale),
                        Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_HILLYNESS)) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get("LEVEL_SELECT_HILL", (int)GameVariables.hillyness),
                        new Vector2(800 - 282f * scale, 450 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get("LEVEL_SELECT_HILL", (int)GameVariables.hillyness)) / 2,
                        0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);

                    textscale = 1.0f;
                    if (currentlySelectedOption == 4)
                    {
                        textscale = optionScale;
                        randomiseText = Translator.theTranslator.get("LEVEL_SELECT_FEAT", (int)GameVariables.featureAmount);
                    }
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_FEATURES),
                        new Vector2(800 - 282f * scale, 500 * scale),
                        Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_FEATURES)) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get("LEVEL_SELECT_FEAT", (int)GameVariables.featureAmount),
                        new Vector2(800 - 282f * scale, 525 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get("LEVEL_SELECT_FEAT", (int)GameVariables.featureAmount)) / 2,
                        0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);
                }
                else
                {
                    // Without hillyness, features moves up into the fourth row (425/450) and
                    // becomes option 3.
                    textscale = 1.0f;

                    if (currentlySelectedOption == 3)
                    {
                        textscale = optionScale;
                        randomiseText = Translator.theTranslator.get("LEVEL_SELECT_FEAT", (int)GameVariables.featureAmount);
                    }
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_FEATURES),
                        new Vector2(800 - 282f * scale, 425 * scale),
                        Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LEVEL_SELECT_LABEL_FEATURES)) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get("LEVEL_SELECT_FEAT", (int)GameVariables.featureAmount),
                        new Vector2(800 - 282f * scale, 450 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get("LEVEL_SELECT_FEAT", (int)GameVariables.featureAmount)) / 2,
                        0.5f * textscale, SpriteEffects.None, 0.0f, null, 1.5f);
                }

                // A value of -1 means no option is selected, so no arrows are drawn.
                if (currentlySelectedOption != -1)
                {
                    // Arrow spacing is half the width of the value text at the base 0.5 size, plus
                    // 30. The width comes from running randomiseText through the translator again.
                    // A 200-pixel measurement gives 0.5 * 200 / 2 + 30 = 80, putting the arrows at
                    // about 469.5 ± 80.
                    float optionarrowDist = (float)(0.5f * cartoonFONT.MeasureString(Translator.theTranslator.get(randomiseText)).X / 2 + 30);
                    // The arrow height (75n + 227) * scale lines up with the value line (225 +
                    // 75n) * scale; option 0 gives about 266. The left arrow is flipped
                    // horizontally so both point outward.
                    spriteBatch.Draw(menuArrow,
                        new Vector2(800 - optionarrowDist - 282f * scale, (currentlySelectedOption * 75 + 227) * scale), null, Color.White, 0,
                        new Vector2((float)menuArrow.Width / 2, (float)menuArrow.Height / 2), 0.15f, SpriteEffects.FlipHorizontally, 0.0f);
                    spriteBatch.Draw(menuArrow,
                        new Vector2(800 + optionarrowDist - 282f * scale, (currentlySelectedOption * 75 + 227) * scale), null, Color.White, 0,
                        new Vector2((float)menuArrow.Width / 2, (float)menuArrow.Height / 2), 0.15f, SpriteEffects.None, 0.0f);

                }

                // The departed player's name and the "has left game" phrase appear in red above
                // the preview, 30 pixels apart.
                if (playerThatLeftNetworkGame != null)
                {
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, playerThatLeftNetworkGame,
                        new Vector2(800 + 183f * scale, 180 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(playerThatLeftNetworkGame) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_HASLEFTGAME),
                        new Vector2(800 + 183f * scale, 210 * scale),
                        Color.Red, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_HASLEFTGAME)) / 2,
                        0.5f, SpriteEffects.None, 0.0f, null, 1.5f);
                }


                if (NetworkMgr.IsNetworkGame)
                {
                    // The countdown shows the timer's currentTime truncated to a whole number in
                    // the bottom-left corner.
                    string wordthing = ((int)networkSetupScreensTmr.currentTime).ToString();
                    spriteBatch.DrawOutlinedString(
                        cartoonFONT, wordthing,
                       new Vector2(40f * scale, 730 * scale),
                     Color.Red, 0f, cartoonFONT.MeasureString(wordthing) / 2,
                     0.8f, SpriteEffects.None, 0.0f, null, 1.5f);
                }


                // This overlay fades from black over the timer's run. Its opacity is (1 -
                // currentTime / totalTime) * 2: a ratio of 0 gives 2, 0.5 gives 1 and 0.95 gives
                // 0.1.
                if (levScrnNonWinLoadTimer.isRunning)
                {
                    float alpha = (1f - (float)levScrnNonWinLoadTimer.currentTime / (float)levScrnNonWinLoadTimer.totalTime) * 2.0f;


                    // The clamped copy sets the drawn opacity, so the screen stays fully black
                    // while the ratio is at most 0.5. The unclamped value is kept for the
                    // threshold test below.
                    float alpha2 = MathHelper.Clamp(alpha, 0f, 1f);
                    // This is the float Color constructor, so alpha2 is already in the 0..1 range.
                    spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0f, 0f, 0f, alpha2));
                    // The threshold holds only while the ratio is below 0.05, at the very start of
                    // the timer. During that window the loading text shows and the nuke flash is
                    // kept reset.
                    if (alpha > 1.9f)
                    {
                        spriteBatch.DrawOutlinedString(
                                                cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_LOADING),
                                                new Vector2(800, 450 - 20f * scale),
                                                new Color(255f, 255f, 255f, alpha2), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_LOADING)) / 2,
                                                1.0f, SpriteEffects.None, 0.0f, null, 1.5f);

                        nukeFlashTimer.currentTime = 0;
                        nukeFlashActive = false;
                    }

                }


                // The waiting overlay rises by 4 per call up to 128 while a network game's setup
                // timer is stopped, and falls by 4 per call to 0 otherwise. Going from 0 to 128
                // takes 32 calls, so the speed depends on frame rate.
                if (NetworkMgr.IsNetworkGame && !networkSetupScreensTmr.isRunning)
                {
                    waitOnPlayersAlpha += 4.0f;
                    if (waitOnPlayersAlpha > 128f)
                        waitOnPlayersAlpha = 128f;


                    // The nuke flash is held reset on every frame of this waiting state.
                    nukeFlashTimer.currentTime = 0;
                    nukeFlashActive = false;
                }
                else
                {
                    waitOnPlayersAlpha -= 4.0f;
                    if (waitOnPlayersAlpha <= 0f)
                        waitOnPlayersAlpha = 0f;
                }
                // This overlay and its text are drawn every frame, even at alpha 0 when they are
                // invisible. Values of 0..128 fit the byte cast.
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0, 0, 0, (int)(byte)waitOnPlayersAlpha));
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_WAITINGPLAYERS),
                    new Vector2(800f, 450f - 20f * scale),
                    new Color(255, 255, 255, (int)(byte)waitOnPlayersAlpha), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_WAITINGPLAYERS)) / 2,
                    1.0f, SpriteEffects.None, 0.0f, null, 1.5f);

                // The loading overlay uses LevGenLoadAlpha, which this method does not change. It
                // is drawn last, so it covers the waiting message at the same centred position.
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0, 0, 0, (int)(byte)LevGenLoadAlpha));
                spriteBatch.DrawOutlinedString(
                    cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_LOADING),
                    new Vector2(800f, 450f - 20f * scale),
                    new Color(255, 255, 255, (int)(byte)LevGenLoadAlpha), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_LOADING)) / 2,
                    1.0f, SpriteEffects.None, 0.0f, null, 1.5f);

            
            
        }
    }
}
