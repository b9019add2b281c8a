using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using System.Windows.Forms;
using Ionic.Zip;
using System.Xml.Serialization;
#if !STEAM
using BugSense;
#else
using log4net;
using log4net.Config;
#endif

namespace RoboCritters
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {
        private void drawNameEntryScreen()
        {
            float scale = (float)RENDER_AREA_Y / 768;
            drawMenuBackground(spriteBatch);
            if (videoTexture != null)
            {
                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, Game1.RENDER_AREA_X, Game1.RENDER_AREA_Y), Color.White);
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, Game1.RENDER_AREA_X, Game1.RENDER_AREA_Y), videoGrayOverlayColor);
            }

            int cellSizeX = screenSize.Width / 9, cellSizeY = screenSize.Height / 8;
            float boxIncrease = 25 * scale;

            sineCount += frequency;
            optionScale = (float)(Math.Sin(sineCount) * amplitude + 1);
            if (sineCount > MathHelper.TwoPi)
                sineCount -= MathHelper.TwoPi;

            int numReady = 0;
            bool atLeastOneActive = false;

            for (int i = 0; i < nameEntryObjects.Length; i++)
            {
                if (nameEntryObjects[i].readyForActionStopped)
                    numReady++;
                if (nameEntryObjects[i].active && !nameEntryObjects[i].readyForActionStopped)
                    atLeastOneActive = true;
            }

            nameEntryObjects[0].drawNameEntry(spriteBatch, new Vector2((int)(cellSizeX * 2.25), (int)(cellSizeY * 1.5) + boxIncrease), tank_mainTex, cartoonFONT, menuChooserPIC, buttonXPIC, cartoonFONT, buttonYPIC, turretPIC, roundSquare, menuArrow, playerIcon, computerIcon, buttonAPIC, 0);
            nameEntryObjects[1].drawNameEntry(spriteBatch, new Vector2((int)(cellSizeX * 6.82), (int)(cellSizeY * 1.5) + boxIncrease), tank_mainTex, cartoonFONT, menuChooserPIC, buttonXPIC, cartoonFONT, buttonYPIC, turretPIC, roundSquare, menuArrow, playerIcon, computerIcon, buttonAPIC, 1);
            nameEntryObjects[2].drawNameEntry(spriteBatch, new Vector2((int)(cellSizeX * 2.25), cellSizeY * 5 + boxIncrease), tank_mainTex, cartoonFONT, menuChooserPIC, buttonXPIC, cartoonFONT, buttonYPIC, turretPIC, roundSquare, menuArrow, playerIcon, computerIcon, buttonAPIC, 2);
            nameEntryObjects[3].drawNameEntry(spriteBatch, new Vector2((int)(cellSizeX * 6.82), cellSizeY * 5 + boxIncrease), tank_mainTex, cartoonFONT, menuChooserPIC, buttonXPIC, cartoonFONT, buttonYPIC, turretPIC, roundSquare, menuArrow, playerIcon, computerIcon, buttonAPIC, 3);

            nameEntryObjects[0].drawReadyForAction(spriteBatch, new Vector2((int)(cellSizeX * 2.25), (int)(cellSizeY * 1.5) + boxIncrease), cartoonFONT);
            nameEntryObjects[1].drawReadyForAction(spriteBatch, new Vector2((int)(cellSizeX * 6.82), (int)(cellSizeY * 1.5) + boxIncrease), cartoonFONT);
            nameEntryObjects[2].drawReadyForAction(spriteBatch, new Vector2((int)(cellSizeX * 2.25), cellSizeY * 5 + boxIncrease), cartoonFONT);
            nameEntryObjects[3].drawReadyForAction(spriteBatch, new Vector2((int)(cellSizeX * 6.82), cellSizeY * 5 + boxIncrease), cartoonFONT);

            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_BACK), new Vector2(162 * scale, Game1.RENDER_AREA_Y - 83 * scale), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_BACK)) / 2f,
                              0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonBPIC, new Vector2(162 * scale, Game1.RENDER_AREA_Y - 38 * scale), null, Color.White, 0f, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), .85f, SpriteEffects.None, 0);
            
            if (numReady > 1 && atLeastOneActive == false)
            {
                spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.PLAYER_SELECT_PRESS_START), new Vector2(800, 450-boxIncrease*2), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.PLAYER_SELECT_PRESS_START)) / 2f,
                              optionScale, SpriteEffects.None, 0, null, 1.5f);
            }
            
        }

        private void drawlobbyScreen()
        {
            float scale = (float)RENDER_AREA_Y / shopscreenPIC.Height;

            if (videoTexture != null)
            {
                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, Game1.RENDER_AREA_X, Game1.RENDER_AREA_Y), Color.White);
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, Game1.RENDER_AREA_X, Game1.RENDER_AREA_Y), videoGrayOverlayColor);
            }
            
            drawMenuBackground(spriteBatch);

            

            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_LOBBY), new Vector2(800, 75 * scale), Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_LOBBY)) / 2f,
                              1.5f, SpriteEffects.None, 0, null, 1.5f);

            int x0 = (int)(800 - 333 * scale);
            //Column Headers
            int y0 = (int)(200 * scale);
            int dy0 = (int)(50 * scale);

            int dx = (RENDER_AREA_X - (x0 * 2)) / 3;

            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_HOST), new Vector2((x0 + dx * 0), y0), Color.LightGray, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_HOST)) / 2f,
                              .65f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_MODE), new Vector2((x0 + dx * 1.8f), y0), Color.LightGray, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_MODE)) / 2f,
                              .65f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_PLAYERS), new Vector2((x0 + dx * 3.05f), y0), Color.LightGray, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_PLAYERS)) / 2f,
                              .65f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_ROUNDS), new Vector2((x0 + dx * 3.75f), y0), Color.LightGray, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_ROUNDS)) / 2f,
                              .65f, SpriteEffects.None, 0, null, 1.5f);


            lock (NetworkMgr.availableGames)
            {
                int startCount = page * NUM_PER_PAGE;
                for (int i = startCount; i < startCount + NUM_PER_PAGE && i < NetworkMgr.availableGames.Count; i++)
                {
                    int h = page * NUM_PER_PAGE * dy0;
                    drawName(spriteBatch, NetworkMgr.availableGames[i].HostName, new Vector2(x0 + dx * 0, y0 + dy0 * (i + 1) - h), 0f, null, 420, false, null, 0.65f);
                    drawName(spriteBatch, Translator.theTranslator.get(NetworkMgr.availableGames[i].GameModeType), new Vector2((x0 + dx * 1.8f), y0 + dy0 * (i + 1) - h), 0f, null, 360, false, null, 0.65f);
                    spriteBatch.DrawOutlinedString(cartoonFONT, NetworkMgr.availableGames[i].getPlayrStr(), new Vector2((x0 + dx * 3.05f), y0 + dy0 * (i + 1) - h), Color.White, 0f, cartoonFONT.MeasureString(NetworkMgr.availableGames[i].getPlayrStr()) / 2f,
                          0.65f, SpriteEffects.None, 0, null, 1.5f);
                    spriteBatch.DrawOutlinedString(cartoonFONT, NetworkMgr.availableGames[i].TotalNumRounds, new Vector2((x0 + dx * 3.75f), y0 + dy0 * (i + 1) - h), Color.White, 0f, cartoonFONT.MeasureString(NetworkMgr.availableGames[i].TotalNumRounds) / 2f,
                                  0.65f, SpriteEffects.None, 0, null, 1.5f);

                }
                if (NetworkMgr.availableGames.Count > 0 && lobbySelection != -1)
                {
                    spriteBatch.Draw(borderPIC, new Rectangle(150, y0 + ((lobbySelection % NUM_PER_PAGE) * dy0) + dy0 / 2, RENDER_AREA_X - 300, (int)(50 * scale)), Color.White);
                }

            }




            spriteBatch.Draw(lobbyArrows, new Vector2(800, 450 - 25 * scale), null, new Color(1f, 1f, 1f, refresh_transparency), refresh_rotation, new Vector2(lobbyArrows.Width / 2, lobbyArrows.Height / 2),
                             0.65f, SpriteEffects.None, 0);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_SEARCHING), new Vector2(800, 450 + 30 * scale), new Color(0.65f, 0.65f, 0.65f, refresh_transparency), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_SEARCHING)) / 2f,
                                           0.5f, SpriteEffects.None, 0, null, 1.5f);

            if (NetworkMgr.availableGames.Count > NUM_PER_PAGE)
            {
                int x1 = 510;
                spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_PREV), new Vector2(x1, 675 * scale), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_PREV)) / 2f,
                                      0.65f, SpriteEffects.None, 0, null, 1.5f);
                spriteBatch.Draw(buttonLeftTriggerPIC, new Vector2(x1, 720 * scale), null, Color.White, 0f, new Vector2(buttonLeftTriggerPIC.Width, buttonLeftTriggerPIC.Height) / 2, .65f, SpriteEffects.None, 0);

                spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_NEXT), new Vector2(RENDER_AREA_X - x1, 675 * scale), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_NEXT)) / 2f,
                                      0.65f, SpriteEffects.None, 0, null, 1.5f);
                spriteBatch.Draw(buttonRightTriggerPIC, new Vector2(RENDER_AREA_X - x1, 720 * scale), null, Color.White, 0f, new Vector2(buttonRightTriggerPIC.Width / 2, buttonRightTriggerPIC.Height / 2),
                                 0.65f, SpriteEffects.None, 0);
                int maxPages = NetworkMgr.availableGames.Count / NUM_PER_PAGE;
                string str = "(" + Translator.theTranslator.get(LangPhrase.LOBBY_PAGE) + " " + (page + 1) + "/" + (maxPages + 1) + ")";
                spriteBatch.DrawOutlinedString(cartoonFONT, str, new Vector2(RENDER_AREA_X - 165, 96 * scale), new Color(200, 158, 239), (float)Math.PI / 4, cartoonFONT.MeasureString(str) / 2f, INTEREST_DEAD_TANK, SpriteEffects.None, 0, null, 1.5f);
                
            }
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_BACK), new Vector2(210, 675 * scale), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_BACK)) / 2f,
                              0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonBPIC, new Vector2(210, 720 * scale), null, Color.White, 0f, new Vector2(buttonBPIC.Width, buttonBPIC.Height) / 2, .85f, SpriteEffects.None, 0);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_HOST), new Vector2(800, 675 * scale), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_HOST)) / 2f,
                              0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonYPIC, new Vector2(800, 720 * scale), null, Color.White, 0f, new Vector2(buttonYPIC.Width / 2, buttonYPIC.Height / 2), .8f, SpriteEffects.None, 0);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_JOIN), new Vector2(1390, 675 * scale), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_JOIN)) / 2f,
                              0.75f, SpriteEffects.None, 0, null, 1.5f);
            spriteBatch.Draw(buttonAPIC, new Vector2(1390, 720 * scale), null, Color.White, 0f, new Vector2(buttonAPIC.Width / 2, buttonAPIC.Height / 2), .8f, SpriteEffects.None, 0);
            if (NetworkMgr.IsNetworkGame && NetworkMgr.networkingEnvMgr.GetLobbyJoinStatus() == LobbyJoinState.JOINING)
            {
                lobbyJoinAlpha += 4;
                if (lobbyJoinAlpha > 128) lobbyJoinAlpha = 128;
            }
            else
            {
                lobbyJoinAlpha = 0;
            }
            spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0, 0, 0, (int)(byte)lobbyJoinAlpha));
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.LOBBY_JOINGAME), new Vector2(800, 450 - 20 * scale), new Color(255, 255, 255, (int)(byte)lobbyJoinAlpha), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.LOBBY_JOINGAME)) / 2f,
                                          1f, SpriteEffects.None, 0, null, 1.5f);
        }

    }
}
