using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.IO.Compression;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Steamworks;
using Ionic.Zip;



#if __WINDOWS__
using System.Windows.Forms;
#endif

namespace RoboCritters
{
    //This class controls the flow of the game
    // level design and what happens in each turn
    public partial class Game1 : Game
    {
        #region shopscreen draw methods

        private void drawShopScreen()
        {
            float scaleFactor = 900f / shopscreenPIC.Height;
            spriteBatch.Draw(shopscreenPIC, new Vector2(800, 450), null, Color.White, 0, new Vector2(shopscreenPIC.Width, shopscreenPIC.Height) / 2, scaleFactor, SpriteEffects.None, 0);
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_AMMODEPOT), new Vector2(800, 75 * scaleFactor), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_AMMODEPOT)) / 2, 1.5f);

            if (GameVariables.NumberOfRoundsPerGame - numberOfRoundsPlayed > 1)
            {
                spriteBatch.DrawOutlinedString(cartoonFONT, (GameVariables.NumberOfRoundsPerGame - numberOfRoundsPlayed).ToString(), new Vector2(800 - 302 * scaleFactor, 188 * scaleFactor), new Color(190, 190, 190), 0, cartoonFONT.MeasureString((GameVariables.NumberOfRoundsPerGame - numberOfRoundsPlayed).ToString()) / 2, INTEREST_DEAD_TANK);
                drawName(this.spriteBatch, Translator.theTranslator.get(LangPhrase.SHOPSCR_ROUNDSREMAIN), new Vector2(800 - 299 * scaleFactor, 225 * scaleFactor), 0, null, 400f, scale: INTEREST_DEAD_TANK);
            }
            else
            {
                optionScale = (float)Math.Sin(this.sineCount) * this.amplitude + 1;
                this.sineCount += this.frequency;
                if (this.sineCount > 2 * MathHelper.Pi)
                    this.sineCount -= 2 * MathHelper.Pi;
                drawName(this.spriteBatch, Translator.theTranslator.get(LangPhrase.SHOPSCR_LASTORDERS), new Vector2(800 - 302 * scaleFactor, 205 * scaleFactor), 0, null, 400, scale: 0.75f * optionScale);
            }

            float iconRowY = 210 * scaleFactor;
            float iconRowStartX = 800 - 137 * scaleFactor;

            float allDrawColAdust = 0 * scaleFactor;

            spriteBatch.Draw(iconLargeBombPIC, new Vector2(94 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(iconLargeBombPIC.Width / 2, iconLargeBombPIC.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(iconMinePIC, new Vector2(188 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(iconMinePIC.Width / 2, iconMinePIC.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(iconMissilePIC, new Vector2(282 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(iconMissilePIC.Width / 2, iconMissilePIC.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(iconMervPIC, new Vector2(376 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(iconMervPIC.Width / 2, iconMervPIC.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(iconNukePIC, new Vector2(470 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(iconNukePIC.Width / 2, iconNukePIC.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(jetPackPIC, new Vector2(564 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(jetPackPIC.Width / 2, jetPackPIC.Height / 2), 1, SpriteEffects.None, 0);

            for (int i = 0; i < GameConstants.InitialWeapons.Length; i++)
            {
                if (GameConstants.InitialWeapons[i] == (int)Telegraph.ExcludeWeapon)
                    spriteBatch.Draw(noSign, new Vector2(i * 94 * scaleFactor + iconRowStartX + allDrawColAdust, iconRowY), null, Color.White, 0, new Vector2(noSign.Width / 2, noSign.Height / 2), 1, SpriteEffects.None, 0);
            }

            for (int i = 1; i < 7; i++)
                spriteBatch.DrawOutlinedString(cartoonFONT, "$" + GameConstants.WeaponPrices[i], new Vector2(i * 94 * scaleFactor + iconRowStartX + allDrawColAdust, 170 * scaleFactor), Color.White, 0, cartoonFONT.MeasureString("$" + GameConstants.WeaponPrices[i]) / 2, 0.6f);

            for (int i = 1; i < 7; i++)
                if (GameConstants.InitialWeapons[i] != (int)Telegraph.DefaultToPureWhenOutOfStock && GameConstants.InitialWeapons[i] != (int)Telegraph.ExcludeWeapon)
                    spriteBatch.DrawOutlinedString(cartoonFONT, "(" + GameConstants.MaxAllowedWeapons[i] + ")", new Vector2(i * 94 * scaleFactor + iconRowStartX + allDrawColAdust, 245 * scaleFactor), new Color(190, 190, 190), 0, cartoonFONT.MeasureString("(" + GameConstants.MaxAllowedWeapons[i] + ")") / 2, 0.4f);
                else
                    spriteBatch.DrawOutlinedString(cartoonFONT, "(-)", new Vector2(i * 94 * scaleFactor + iconRowStartX + allDrawColAdust, 245 * scaleFactor), new Color(190, 190, 190), 0, cartoonFONT.MeasureString("(-)") / 2, 0.4f);

            float plySpacing = Math.Min(260, 75 * numberOfPlayers);
            float plySpacingAdustment = 65f + (plySpacing - 65 * numberOfPlayers) / (numberOfPlayers - 1);
            float plyYPosAdustment = 370 + (260f - plySpacing) * 2f / 5f;
            float sizeAdjustment = numberOfPlayers == 6 ? INTEREST_DEAD_TANK : numberOfPlayers == 5 ? 0.85f : 1f;

            for (int p = 0; p < numberOfPlayers; p++)
            {
                drawTankName(this.spriteBatch, tanks[p], new Vector2(800 - 352 * scaleFactor, (p * plySpacingAdustment + plyYPosAdustment) * scaleFactor), 0, null, 310f, false, 0.8f, 0.5f, false);
                spriteBatch.DrawOutlinedString(cartoonFONT, "($" + tanks[p].money + ")", new Vector2(800 - 152 * scaleFactor, (p * plySpacingAdustment + plyYPosAdustment) * scaleFactor), tanks[p].color, 0, cartoonFONT.MeasureString("($" + tanks[p].money + ")") / 2, 0.6f);
                for (int i = 1; i < 7; i++)
                {
                    Vector2 drawLoc = new Vector2(i * 94 * scaleFactor + iconRowStartX + allDrawColAdust, (p * plySpacingAdustment + plyYPosAdustment) * scaleFactor);
                    if (tanks[p].weaponsInStock[i] == (int)Telegraph.ExcludeWeapon)
                        spriteBatch.DrawOutlinedString(cartoonFONT, "-", drawLoc, tanks[p].color, 0, cartoonFONT.MeasureString("-") / 2, INTEREST_DEAD_TANK);
                    else if (tanks[p].weaponsInStock[i] == (int)Telegraph.DefaultToPureWhenOutOfStock)
                        spriteBatch.DrawOutlinedString(cartoonFONT, "8", drawLoc, tanks[p].color, MathHelper.PiOver2, cartoonFONT.MeasureString("8") / 2, INTEREST_DEAD_TANK);
                    else
                        spriteBatch.DrawOutlinedString(cartoonFONT, tanks[p].weaponsInStock[i] + "", drawLoc, tanks[p].color, 0, cartoonFONT.MeasureString(tanks[p].weaponsInStock[i] + "") / 2, INTEREST_DEAD_TANK);
                }
                if (!tanks[p].finishedAtShopScreen)
                    spriteBatch.Draw(menuChooserPIC, new Vector2((tanks[p].shopScreenCurrentChoice + 1) * 94 * scaleFactor + 800 - 137 * scaleFactor, (p * plySpacingAdustment + plyYPosAdustment) * scaleFactor), null, Color.White, 0, new Vector2(menuChooserPIC.Width / 2, menuChooserPIC.Height / 2), 0.66f * sizeAdjustment, SpriteEffects.None, 0);
            }
            //Quit button
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_QUIT), new Vector2(112 * scaleFactor, 675 * scaleFactor), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_QUIT)) / 2, 0.8f);
            spriteBatch.Draw(buttonBPIC, new Vector2(112 * scaleFactor, 720 * scaleFactor), null, Color.White, 0, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), 0.85f, SpriteEffects.None, 0);
            //Purchase button
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_PURCHASE), new Vector2(800, 675 * scaleFactor), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_PURCHASE)) / 2, 0.8f);
            spriteBatch.Draw(buttonAPIC, new Vector2(800, 720 * scaleFactor), null, Color.White, 0, new Vector2(buttonAPIC.Width / 2, buttonAPIC.Height / 2), 0.85f, SpriteEffects.None, 0);
            //Finished button
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_FINISHED), new Vector2(1600 - 139 * scaleFactor, 675 * scaleFactor), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_FINISHED)) / 2, 0.8f);
            spriteBatch.Draw(buttonStartPIC, new Vector2(1600 - 139 * scaleFactor, 720 * scaleFactor), null, Color.White, 0, new Vector2(buttonStartPIC.Width / 2, buttonStartPIC.Height / 2), 0.85f, SpriteEffects.None, 0);

            //Overlay the 'Done' text for shopping
            for (int p = 0; p < numberOfPlayers; p++)
                if (tanks[p].finishedAtShopScreen)
                    spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_FINISHED), new Vector2(800 - 362 * scaleFactor, (p * plySpacingAdustment + plyYPosAdustment) * scaleFactor), Color.White, (float)(Math.PI * (numberOfPlayers > 4 ? 1.85 : 1.75)), cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_FINISHED)) / 2, 0.42f);

            if (NetworkMgr.IsNetworkGame) {
                string currentTimeString = ((int)networkSetupScreensTmr.currentTime).ToString();
                spriteBatch.DrawOutlinedString(cartoonFONT, currentTimeString, new Vector2(40, 730), Color.Red, 0, cartoonFONT.MeasureString(currentTimeString) / 2, 0.8f);
            }
        }
        #endregion

        #region winnerscreen draw methods

        private void drawWinnerScreen()
        {
            float scaleFactor = 1.171875f;

            drawMenuBackground(this.spriteBatch);

            this.sineCount += this.frequency;
            optionScale = (float)Math.Sin(this.sineCount) * this.amplitude + 1;
            if (this.sineCount > 2 * MathHelper.Pi)
                this.sineCount -= 2 * MathHelper.Pi;

            List<TankSprite> scoreListC = getScoreList(out draw);
            winner = scoreListC[0].tankPos;

            //Title
            if (!draw)
                drawTankName(this.spriteBatch, scoreListC[0], new Vector2(800, 70 * scaleFactor), 0, Color.White, 1400, minRelativeScale: 0.45f, scale: 1.6f, uppercase: false, addendum: " " + Translator.theTranslator.get(LangPhrase.WINSCR_WINS));
            else
                spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.WINSCR_DRAW), new Vector2(800, 70 * scaleFactor), Color.WhiteSmoke, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.WINSCR_DRAW)) / 2, 2);

            drawScores(spriteBatch, 205, doPulse: true);

            //Return button
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.WINSCR_RETURN), new Vector2(800, 675 * scaleFactor), Color.White, 0, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.WINSCR_RETURN)) / 2, 0.8f);
            spriteBatch.Draw(buttonStartPIC, new Vector2(800, 725 * scaleFactor), null, Color.White, 0, new Vector2(buttonStartPIC.Width / 2, buttonStartPIC.Height / 2), 0.8f, SpriteEffects.None, 0);
        }

        private void drawScores(SpriteBatch spriteBatch, float posY, float posX = 800, float spacing = 68, float width = 900f, bool doPulse = false, bool doVerticallyCentre = true) {
            float scaleFactor = 1.171875f;

            float intoWidthPos = width / 2;

            List<TankSprite> scoreList = getScoreList(out draw);

            int oldRoundsWon = -1;
            int oldPlacementNo = -1;

            if (doVerticallyCentre) posY += (spacing * (6 - scoreList.Count) * 0.333f);

            for (int i = 0; i < scoreList.Count; i++) {
                int placementNo = 0;
                string placementNoString = "";
                if (oldRoundsWon != scoreList[i].roundsWon) placementNo = i + 1;
                else placementNo = oldPlacementNo;
                placementNoString = ToOrdinal(placementNo);

                spriteBatch.DrawOutlinedString(cartoonFONT, placementNoString, new Vector2(posX - intoWidthPos, (posY + i * spacing) * scaleFactor), scoreList[i].color, 0, cartoonFONT.MeasureString(placementNoString) / 2, 1);
                drawTankName(spriteBatch, scoreList[i], new Vector2(posX, (posY + i * spacing) * scaleFactor), maxWidth: width - 220, minRelativeScale: 0.5f, doPulse: doPulse && placementNo == 1);
                spriteBatch.DrawOutlinedString(cartoonFONT, scoreList[i].roundsWon + "", new Vector2(posX + intoWidthPos, (posY + i * spacing) * scaleFactor), scoreList[i].color, 0, cartoonFONT.MeasureString(scoreList[i].roundsWon + "") / 2, 1);

                oldPlacementNo = placementNo;
                oldRoundsWon = scoreList[i].roundsWon;
            }

        }

        public static void drawTankName(SpriteBatch spriteBatch, TankSprite tank, Vector2 pos, float rotation = 0, Color? color = null, float? maxWidth = null, bool doPulse = false, float? minRelativeScale = null, float scale = 1, bool uppercase = false, string addendum = null, string prefix = null) {
            drawName(spriteBatch, uppercase ? tank.playerName.ToUpper() : tank.playerName, pos, rotation, color ?? tank.color, maxWidth, doPulse, minRelativeScale, scale, addendum, prefix);
        }
        
        public static void drawName(SpriteBatch spriteBatch, string name, Vector2 pos, float rotation = 0, Color? color = null, float? maxWidth = null, bool doPulse = false, float? minRelativeScale = null, float scale = 1, string addendum = null, string prefix = null) {
            string toDraw = prefix + name + addendum;
            Vector2 dims = cartoonFONT.MeasureString(toDraw);

            float widthFactor = maxWidth.HasValue ? Math.Min(1, maxWidth.Value / (scale * dims.X)) : 1;
            if (minRelativeScale.HasValue && widthFactor < minRelativeScale) {
                widthFactor = minRelativeScale.Value;

                int mid = name.Length / 2;
                int low = 0, high = name.Length - 1;

                do {
                    dims = cartoonFONT.MeasureString(toDraw = prefix + name.Substring(0, mid) + "..." + addendum);
                    widthFactor = Math.Min(1, maxWidth.Value / (scale * dims.X));

                    if (widthFactor < minRelativeScale.Value) {
                        high = mid;
                        mid = (low + mid) / 2;
                    }
                    else {
                        low = mid;
                        mid = (high + mid) / 2;
                    }

                } while (mid > low && mid < high);
            }

            spriteBatch.DrawOutlinedString(cartoonFONT, toDraw, pos, color ?? Color.White, rotation, dims / 2, scale * widthFactor * (doPulse ? theGame.optionScale : 1));
        }

        private List<TankSprite> getScoreList(out bool draw) {
            int highest_score = -1;

            draw = false;

            List<TankSprite> scoreList = new List<TankSprite>();

            for (int p = 0; p < numberOfPlayers; p++)
                scoreList.Add(tanks[p]);

            if (NetworkMgr.IsNetworkGame) {
                foreach (TankSprite Tank in NetworkMgr.droppedPlayers) {
                    if (!scoreList.Contains(Tank)) {
                        scoreList.Add(Tank);
                    }
                }
            }

            scoreList.Sort((TankSprite tank1, TankSprite tank2) => Comparer<int>.Default.Compare(tank2.roundsWon, tank1.roundsWon));

            for (int i = 0; i < scoreList.Count; i++) {
                if (scoreList[i].roundsWon == highest_score)
                    draw = true;
                else if (scoreList[i].roundsWon > highest_score) {
                    draw = false;
                    highest_score = scoreList[i].roundsWon;
                }
            }

            return scoreList;
        }

        #endregion

        //Code to prevent thread being run from hanging UI thread:
        public static void RunAsynchronously(Action method, Action callback)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { method.Invoke(); }
                catch (ThreadAbortException) { } //Task was (probably) cancelled
                catch (Exception) { } //Task failed miserably
                if (callback != null) callback.Invoke(); //Task is finished
            });
        }

        private List<Texture2D> getOptScreenIconsToDraw(Gamemode mode)
        {
            List<Texture2D> retList = new List<Texture2D>();
            switch (mode)
            {
                case Gamemode.Basic_Survival:
                    retList.Add(iconBombPIC);
                    break;
                case Gamemode.DogFight:
                    retList.Add(Game1.theGame.iconBombPIC);
                    retList.Add(Game1.theGame.jetPackPIC);
                    break;
                case Gamemode.Flying_Lottery:
                    retList.Add(Game1.theGame.iconQuesMarkPIC);
                    retList.Add(Game1.theGame.jetPackPIC);
                    break;
                case Gamemode.Jet_Skirmish:
                    retList.Add(Game1.theGame.iconShopPIC);
                    retList.Add(Game1.theGame.jetPackPIC);
                    break;
                case Gamemode.Lottery:
                    retList.Add(Game1.theGame.iconQuesMarkPIC);
                    retList.Add(Game1.theGame.iconQuesMarkPIC);
                    break;
                case Gamemode.Mayhem:
                    retList.Add(Game1.theGame.iconBombPIC);
                    retList.Add(Game1.theGame.iconLargeBombPIC);
                    retList.Add(Game1.theGame.iconMinePIC);
                    retList.Add(Game1.theGame.iconMissilePIC);
                    retList.Add(Game1.theGame.iconMervPIC);
                    retList.Add(Game1.theGame.iconNukePIC);
                    retList.Add(Game1.theGame.jetPackPIC);
                    break;
                case Gamemode.Mirror_Lottery:
                    retList.Add(Game1.theGame.iconQuesMarkPIC);
                    retList.Add(Game1.theGame.iconQuesMarkPIC);
                    break;
                case Gamemode.Missile_Madness:
                    retList.Add(Game1.theGame.iconMissilePIC);
                    break;
                case Gamemode.Nuke_DogFight:
                    retList.Add(Game1.theGame.iconNukePIC);
                    retList.Add(Game1.theGame.jetPackPIC);
                    break;
                case Gamemode.Pure:
                    retList.Add(Game1.theGame.iconBombPIC);
                    break;
                case Gamemode.Shuffle:
                    retList.Add(Game1.theGame.iconShufflePIC);
                    break;
                case Gamemode.Skirmish:
                    retList.Add(Game1.theGame.iconShopPIC);
                    break;
                case Gamemode.Survival:
                    retList.Add(Game1.theGame.iconShopPIC);
                    break;
                default:
                    throw new Exception("Error: Game type not recognised");
            }
            return retList;
        }

        public bool allNetPlayersReady() {
            bool result = true;
            int occupied = 0;
            int num_ready = 0;
            foreach (LobbyRoomSlot Slot in NetworkMgr.slots) {
                if (Slot.LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED) {
                    ++occupied;
                    if (Slot.ready) {
                        ++num_ready;
                    }
                }
            }
            if (occupied < 2 || num_ready != occupied) {
                result = false;
            }
            return result;
        }

        public static void drawBoundDebug(SpriteBatch spriteBatch, BoundingBox box)
        {
            Vector2 dims = new Vector2(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y);
            Rectangle bound = new Rectangle((int)box.Min.X, (int)box.Min.Y, (int)dims.X, (int)dims.Y);

            spriteBatch.Draw(boundSquare, bound, null, Color.White);
        }
        public static void drawBoundDebug(SpriteBatch spriteBatch, BoundingSphere sphere)
        {
            Vector2 pos = new Vector2(sphere.Center.X, sphere.Center.Y);
            float scaleFactor = sphere.Radius / 25;
            
            spriteBatch.Draw(boundCircle, pos, null, Color.White, 0, new Vector2(boundCircle.Width, boundCircle.Height) / 2, scaleFactor, SpriteEffects.None, 0);
        }
    }
}
