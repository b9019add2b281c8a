/*
 * Draws one frame of the network lobby screen. It draws an optional video frame with a gray
 * overlay, the menu background and a header, then one row for each entry in NetworkMgr.slots. Each
 * row shows the slot's state, name, character, picture, connection dot and ready tick, and the
 * host also gets an action hint beside the slot chosen in gameOptionMenuNetwork. After the rows
 * come the option menu, a countdown bar once every occupied slot is ready, the controller button
 * prompts, and a loading overlay whose opacity follows LevGenLoadAlpha. It only reads lobby state,
 * except for the lobbySprites cache, which it fills and rebuilds. All drawing goes through
 * spriteBatch, so it must be called while a SpriteBatch Begin is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using RoboCritters.Menu;
using RoboCritters.Modules.Networking.Enums;

namespace RoboCritters
{
    public partial class Game1 : Microsoft.Xna.Framework.Game
    {

        private void drawHostScreen()
        {
            // Vertical scale relative to the shop screen picture; a 720-pixel render height and a
            // 720-pixel picture give 1.0. Expressions below such as RENDER_AREA_Y / 12 divide as
            // integers first and only then multiply by this factor.
            float scaler = (float)RENDER_AREA_Y / shopscreenPIC.Height;

            // The video is drawn full screen, and nukeFlashPIC is stretched over it with
            // videoGrayOverlayColor to tint it. The menu background on the next step is drawn on
            // top of both.
            if (videoTexture != null)
            {
                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), Color.White);
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), videoGrayOverlayColor);
            }

            drawMenuBackground(spriteBatch);
            // The origin is half the measured string size, so the header is centred on the given
            // point.
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_NETWORKGAME), new Vector2(RENDER_AREA_X / 2, RENDER_AREA_Y / 12 * scaler), Color.White, 0.0f,
                cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_NETWORKGAME)) / 2, 1.5f, SpriteEffects.None, 0.0f, null, 1.5f, false);

            float optionScale = 0.25f;

            // With RENDER_AREA_Y = 720 and scaler = 1, rows are 60 px apart and heightOfBoxes is
            // 48, so row i is centred at y = 218 + 60i (row 1 at 278). The x anchor of 340 does
            // not scale.
            int spaceBetweenBoxes = (int)(RENDER_AREA_Y / 12 * scaler);
            int middlePointOfBoxes = 340;
            int heightOfBoxes = (int)(RENDER_AREA_Y / 15 * scaler);

            // The slot array stays locked while every row reads and draws it, so other code
            // locking the same array cannot change a slot partway through a row.
            lock (NetworkMgr.slots)
            {
                for (int i = 0; i < NetworkMgr.slots.Length; i++)
                {
                    // The action hint appears only on the host, only when the menu has a selected
                    // slot index, and only on that slot's row.
                    if (gameOptionMenuNetwork.getSpecialOptionsIndex() != null &&
                        i == gameOptionMenuNetwork.getSpecialOptionsIndex().Value &&
                        NetworkMgr.NetMap.NodeType == NodeType.HOST)
                    {
                        spriteBatch.Draw(menuArrow, new Vector2(middlePointOfBoxes - 28, heightOfBoxes + 170 + i * spaceBetweenBoxes),
                            null, Color.White, 0.0f, new Vector2(menuArrow.Width / 2, menuArrow.Height / 2), optionScale, SpriteEffects.None, 0.0f);

                        //Manage the marker to show if we can kick the player from the game
                        int index = gameOptionMenuNetwork.getSpecialOptionsIndex().Value;
                        // The A button icon is centred at x = 274, and the label's right edge sits
                        // at x = 230, to its left.
                        Vector2 uiPosX = new Vector2(middlePointOfBoxes - 66, heightOfBoxes + 170 + i * spaceBetweenBoxes);
                        Vector2 uiPosY = new Vector2(middlePointOfBoxes - 110, heightOfBoxes + 170 + i * spaceBetweenBoxes);
                        
                        string uiText = null;
                        // On the local player's own slot the action toggles readiness, so the
                        // label shows the opposite of the current ready flag. On any other slot an
                        // occupied slot offers kick, an open slot offers close, and any other
                        // state offers open.
                        if (NetworkMgr.isLocalPlayer(NetworkMgr.slots[index].gamertag))
                        {
                            if (!NetworkMgr.slots[index].ready)
                                uiText = Translator.theTranslator.get(LangPhrase.HOST_READY);
                            else
                                uiText = Translator.theTranslator.get(LangPhrase.HOST_UNREADY);
                        }
                        else
                        {
                            if (NetworkMgr.slots[index].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED)
                                uiText = Translator.theTranslator.get(LangPhrase.HOST_KICK);
                            else if (NetworkMgr.slots[index].LobbyRoomSlotState == LobbyRoomSlotState.OPEN)
                                uiText = Translator.theTranslator.get(LangPhrase.HOST_CLOSE);
                            else
                                uiText = Translator.theTranslator.get(LangPhrase.HOST_OPEN);
                        }

                        Vector2 size = cartoonFONT.MeasureString(uiText);
                        // An origin of (width, half height) right-aligns the label on uiPosY and
                        // centres it vertically.
                        Vector2 origin = new Vector2(size.X, size.Y / 2);
                        spriteBatch.DrawOutlinedString(cartoonFONT, uiText, uiPosY, new Color(190, 190, 190), 0.0f, origin,
                            0.75f, SpriteEffects.None, 0.0f, null, 1.5f, false);
                        spriteBatch.Draw(buttonAPIC, uiPosX, null, Color.White, 0.0f, new Vector2(buttonAPIC.Width / 2, buttonAPIC.Height / 2),
                            0.85f, SpriteEffects.None, 0.0f);
                    }

                    // Only the three listed states draw a box, name and icon. The tick box after
                    // the switch is drawn for every slot whatever its state.
                    LobbyRoomSlotState slotState = NetworkMgr.slots[i].LobbyRoomSlotState;

                    switch (slotState)
                    {
                        case LobbyRoomSlotState.OCCUPIED:
                            // The slot box is tinted with the player's tank colour and anchored at
                            // its top-left corner, 57 px above the row's centre line.
                            spriteBatch.Draw(hostRect, new Vector2(middlePointOfBoxes - 18, heightOfBoxes + 113 + i * spaceBetweenBoxes), null,
                                NetworkMgr.slots[i].TankColor, 0.0f, new Vector2(0, 0), new Vector2(1, 1), SpriteEffects.None, 0.0f);

                            drawName(spriteBatch, NetworkMgr.slots[i].gamertag, new Vector2(middlePointOfBoxes + 260,
                                heightOfBoxes + 170 + i * spaceBetweenBoxes), 0.0f, null, 320, false, 0.5f, 0.65f);

                            // The character type is the index of the slot's tank colour in the
                            // colour array, so changing colour also changes the character shown.
                            EmoteCharacterType emote = (EmoteCharacterType)NameEntryObject.colorPosInColorArray(NetworkMgr.slots[i].TankColor);
                            LobbySprite lSprite = null;
                            // Sprites are cached by slot index. When the key exists, the
                            // short-circuit leaves the cached entry in lSprite, and the entry is
                            // rebuilt only when the key is missing or the emote has changed.
                            if (!lobbySprites.ContainsKey(i) || (lSprite = lobbySprites[i]).emote != emote)
                            {
                                Texture2D tex = TankSprite.getTexFromEmote(emote);
                                Vector3 v = GameConstants.EmoteSheetSizes[emote];
                                // For textures at least 25 px wide, the frame count is the texture
                                // width divided by v.X plus twice v.Z; with a width of 240, v.X =
                                // 20 and v.Z = 2 that gives 240 / 24 = 10. Narrower textures get
                                // one frame. A controller number is passed only for a
                                // LocalNetGamer and is null otherwise.
                                lobbySprites[i] = lSprite = new LobbySprite(
                                    new AnimatedSprite((int)v.Y, tex.Width >= 25 ? 25 : (int)v.X, 2.5f, tex, tex.Width >= 25 ? tex.Width / (int)(v.X + v.Z * 2) : 1, null),
                                    emote, (NetworkMgr.slots[i].Gamer as LocalNetGamer)?.controllerNum, NetworkMgr.slots[i].TankColor);
                                // These setup steps run only when the sprite is built, so its
                                // position (x = 799 on its row) is fixed at that time.
                                lSprite.sprite.gutterSize = (int)v.Z;
                                lSprite.sprite.recalculateOrigin();
                                lSprite.sprite.setFromProfile(GameConstants.tankAnimProfiles[emote][CurrentAnim.IDLE]);
                                lSprite.sprite.setPos(new Vector2(middlePointOfBoxes + 459, heightOfBoxes + 169 + i * spaceBetweenBoxes));
                            }
                            {
                                // Scale is set again every frame. turretAngle and headEffect are
                                // passed by ref, so changes made by the draw call stay in the
                                // cached LobbySprite for the next frame.
                                lSprite.sprite.scale = 1.5f;
                                NameEntryObject.drawCharacterSelectTank(spriteBatch, lSprite.sprite, lSprite.sprite.position, emote, ref lSprite.turretAngle, ref lSprite.headEffect, lSprite.sprite.scale);
                            }

                            // The gamer's profile picture is used when it exists, otherwise the
                            // generic player icon. Either one fills a 55 px square centred at x =
                            // 385.
                            Texture2D pic = NetworkMgr.slots[i].Gamer.profilePic;

                            if (pic != null)
                            {
                                spriteBatch.Draw(pic, new Rectangle(middlePointOfBoxes + 45, heightOfBoxes + 172 + i * spaceBetweenBoxes, 55, 55), null, Color.White, 0.0f,
                                    new Vector2(pic.Width / 2, pic.Height / 2), SpriteEffects.None, 0.0f);
                            }
                            else
                            {
                                spriteBatch.Draw(playerIcon, new Rectangle(middlePointOfBoxes + 45, heightOfBoxes + 172 + i * spaceBetweenBoxes, 55, 55), null,
                                    Color.White, 0.0f, new Vector2(playerIcon.Width / 2, playerIcon.Height / 2), SpriteEffects.None, 0.0f);
                            }


                            // The dot defaults to red and stays red for any status other than
                            // connected (green) or connecting (orange).
                            Texture2D micPic = icon_red;

                            ConnectionStatus connectionStatus = NetworkMgr.networkingEnvMgr.getConnectionStatus(NetworkMgr.slots[i].Gamer);

                            if (connectionStatus == ConnectionStatus.CONNECTED)
                                micPic = icon_green;
                            else if (connectionStatus == ConnectionStatus.CONNECTING)
                                micPic = icon_orange;

                            spriteBatch.Draw(micPic, new Rectangle(middlePointOfBoxes + 23, heightOfBoxes + 191 + i * spaceBetweenBoxes, 10, 10), null,
                                Color.White, 0.0f, new Vector2(micPic.Width / 2, micPic.Height / 2), SpriteEffects.None, 0.0f);
                            break;

                        // An open slot gets a light grey box, the localized "open" text, and the
                        // lock sheet cell that starts at x = 56.
                        case LobbyRoomSlotState.OPEN:
                            spriteBatch.Draw(hostRect, new Vector2(middlePointOfBoxes - 18, heightOfBoxes + 113 + i * spaceBetweenBoxes), null,
                                new Color(200, 200, 200), 0.0f, new Vector2(0, 0), 1f, SpriteEffects.None, 0.0f);

                            drawName(spriteBatch, Translator.theTranslator.get(LangPhrase.HOST_SLOTOPEN), new Vector2(middlePointOfBoxes + 260, 
                                heightOfBoxes + 170 + i * spaceBetweenBoxes), 0.0f, null, 320, false, null, 0.65f);

                            spriteBatch.Draw(lockIcons, new Rectangle(middlePointOfBoxes + 45, heightOfBoxes + 172 + i * spaceBetweenBoxes, 55, 55), new Rectangle(56, 0, 55, 55), Color.White, 0.0f,
                            new Vector2(27, 27), SpriteEffects.None, 0.0f);
                            break;


                        // A closed slot gets a darker grey box and the lock sheet cell at x = 0.
                        // Otherwise it is laid out like the open case.
                        case LobbyRoomSlotState.CLOSED:
                            spriteBatch.Draw(hostRect, new Vector2(middlePointOfBoxes - 18, heightOfBoxes + 113 + i * spaceBetweenBoxes), null,
                                new Color(110, 110, 110), 0.0f, new Vector2(0, 0), 1f, SpriteEffects.None, 0.0f);

                            drawName(spriteBatch, Translator.theTranslator.get(LangPhrase.HOST_SLOTCLOSED), new Vector2(middlePointOfBoxes + 260,
                                heightOfBoxes + 170 + i * spaceBetweenBoxes), 0.0f, null, 320, false, null, 0.65f);

                            spriteBatch.Draw(lockIcons, new Rectangle(middlePointOfBoxes + 45, heightOfBoxes + 172 + i * spaceBetweenBoxes, 55, 55), new Rectangle(0, 0, 55, 55), Color.White, 0.0f,
                            new Vector2(27, 27), SpriteEffects.None, 0.0f);
                            break;
                            
                    }

                    // The empty tick box is centred at x = 855. When the slot is ready, the tick
                    // is drawn over it with its origin a third of the way across and two thirds
                    // down.
                    spriteBatch.Draw(tickBox, new Vector2(middlePointOfBoxes + 515, heightOfBoxes + 170 + i * spaceBetweenBoxes), null, 
                        Color.White, 0.0f, new Vector2(tickBox.Width, tickBox.Height) / 2, 0.8f, SpriteEffects.None, 0.0f);

                    if (NetworkMgr.slots[i].ready)
                    {
                        spriteBatch.Draw(tick, new Vector2(middlePointOfBoxes + 515, heightOfBoxes + 170 + i * spaceBetweenBoxes), null,
                            Color.White, 0.0f, new Vector2(tick.Width / 3, tick.Height * 2/3), 0.8f, SpriteEffects.None, 0.0f);
                    }
                }
            }

            MenuOptionStratAboveBelow optStrat = new MenuOptionStratAboveBelow(15);
            gameOptionMenuNetwork.draw(spriteBatch, cartoonFONT, new Vector2(400, 0), optStrat, 59);

            //Enable the ready bar
            bool allReady = true;
            // Only occupied slots are counted or checked, so open and closed slots never block the
            // ready state. With no occupied slots allReady stays true, but numClients is 0.
            int numClients = 0;
            for (int i = 0; i < NetworkMgr.slots.Length; i++)
            {
                if (NetworkMgr.slots[i].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED)
                {
                    numClients++;

                    if (!NetworkMgr.slots[i].ready)
                    {
                        allReady = false;
                    }
                }
            }

            //Draw the ready bar
            if (allReady && numClients > 1)
            {
                // The bar shows only when at least two occupied slots are all ready. The fill
                // grows as joinHostGameTimer runs down: negative values count as 0, so 0 gives the
                // full 190 px, 1.5 gives (1 − 0.5) × 190 = 95, and 3 gives 0.
                int width = 190;
                int height = 148;
                int fontHeight = 12;
                int fuelAmount = (int)((1f - Math.Max(0f, joinHostGameTimer) / 3f) * width);

                // Draw order is a translucent black frame 3 px larger on each side, then a white
                // track, then the red fill. Last comes a cap from fuelEndPIC placed at the fill's
                // end, whose width is min(3, remaining) and so drops to 0 when the bar is full.
                spriteBatch.Draw(tankCheckSpotsPIC, new Rectangle(RENDER_AREA_X / 2 - width / 2 - 3, height - 3, width + 6, fontHeight + 6),
                    new Color(0.0f, 0.0f, 0.0f, 0.9f));

                spriteBatch.Draw(tankCheckSpotsPIC, new Rectangle(RENDER_AREA_X / 2 - width / 2, height, width, fontHeight), Color.White);
                spriteBatch.Draw(tankCheckSpotsPIC, new Rectangle(RENDER_AREA_X / 2 - width / 2, height, fuelAmount, fontHeight), Color.Red);
                spriteBatch.Draw(fuelEndPIC, new Rectangle(fuelAmount + RENDER_AREA_X / 2 - width / 2 - fuelEndPIC.Width, height, Math.Min(3, width - fuelAmount), fontHeight + 4), new Rectangle(0, 3, 2, 5), Color.Red);
            }

            //Draw the buttons
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_QUIT), new Vector2(162, RENDER_AREA_Y * 3 / 4 * scaler), new Color(190, 190, 190), 0.0f,
            cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_QUIT)) / 2, 0.75f, SpriteEffects.None, 0.0f, null, 1.5f, false);

            // The four prompts sit at x = 162, 578, about 1021 and RENDER_AREA_X − 162. Their
            // labels sit at three quarters of the height and their button icons at four fifths,
            // both scaled by scaler.
            int spaceBetweenTheButtons = 45;

            spriteBatch.Draw(buttonBPIC, new Vector2(162, RENDER_AREA_Y * 4 / 5 * scaler), null, Color.White, 0.0f, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2),
                0.85f, SpriteEffects.None, 0.0f);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_INVITE), new Vector2(533 + spaceBetweenTheButtons, RENDER_AREA_Y * 3 / 4 * scaler), 
                new Color(190,190,190), 0.0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_INVITE)) / 2, 0.75f, SpriteEffects.None, 0.0f, null, 1.5f, false);

            spriteBatch.Draw(buttonYPIC, new Vector2(533 + spaceBetweenTheButtons, RENDER_AREA_Y * 4 / 5 * scaler), null, Color.White, 0.0f, new Vector2(buttonYPIC.Width / 2,
                buttonYPIC.Height / 2), 0.85f, SpriteEffects.None, 0.0f);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HOST_CRITTER), new Vector2(1066 - spaceBetweenTheButtons, RENDER_AREA_Y * 3 / 4 * scaler),
                new Color(190,190,190), 0.0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HOST_CRITTER)) / 2, 0.75f, SpriteEffects.None, 0.0f, null, 1.5f, false);

            // The two trigger icons sit 40 px apart, at x = 1001 and 1041, on a fixed y of 713 ×
            // scaler. Their origin is taken from buttonXPIC's size.
            spriteBatch.Draw(buttonLeftTriggerPIC, new Vector2(1046 - spaceBetweenTheButtons, 713 * scaler), null, Color.White, 0.0f, new Vector2(buttonXPIC.Width / 2, 
                buttonXPIC.Height / 2), 0.6f, SpriteEffects.None, 0.0f);
            spriteBatch.Draw(buttonRightTriggerPIC, new Vector2(1086 - spaceBetweenTheButtons, 713 * scaler), null, Color.White, 0.0f, new Vector2(buttonXPIC.Width / 2, 
                buttonXPIC.Height / 2), 0.6f, SpriteEffects.None, 0.0f);

            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_READY), new Vector2(RENDER_AREA_X - 162, RENDER_AREA_Y * 3 / 4 * scaler), 
                Color.White, 0.0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_READY)) / 2, 0.75f, SpriteEffects.None, 0.0f, null, 1.5f, false);
            spriteBatch.Draw(buttonStartPIC, new Vector2(RENDER_AREA_X - 162, RENDER_AREA_Y * 4 / 5 * scaler), null, Color.White, 0.0f, new Vector2(buttonStartPIC.Width / 2, 
                buttonStartPIC.Height / 2), 0.8f, SpriteEffects.None, 0.0f);

            //Fade out the Level Generation background
            spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, RENDER_AREA_X, RENDER_AREA_Y), new Color(0, 0, 0, (int)(byte)LevGenLoadAlpha));

            // The black overlay before this line and this loading text share the same alpha from
            // LevGenLoadAlpha. Because they are drawn last they cover the whole screen, and at
            // alpha 0 both are invisible.
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.GENERAL_LOADING), new Vector2(RENDER_AREA_X / 2, RENDER_AREA_Y / 2 - 20 * scaler),
                new Color(255, 255, 255, (int)(byte)LevGenLoadAlpha), 0.0f,  cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.GENERAL_LOADING)) / 2, 1.0f,SpriteEffects.None, 0.0f, null, 1.5f, false);
        }

    }
}
