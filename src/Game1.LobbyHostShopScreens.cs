/*
 * Runs the per-frame logic for three multiplayer menu screens: the lobby browser, the host's room
 * screen and the between-rounds shop. It also holds a helper that plays weapon-purchase sounds.
 * Each update method compares the current gamepad state with the previous one, so an action fires
 * only on the frame a button, stick or trigger crosses its threshold. Results go out through
 * NetworkMgr, SoundMgr and activateTransition. The lobby screen lets any of the four pads pick,
 * page through, join or host a game. The host screen manages readiness, slot states and a start
 * countdown. The shop handles purchases and readiness before the next level is generated or
 * chosen.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Xna.Framework.Media; 
using Microsoft.Xna.Framework.Net;
using Ionic.Zip;
using log4net;
using RoboCritters.Modules.Networking.Enums;
using Newtonsoft.Json;
#endregion

namespace RoboCritters
{
    public partial class Game1
    {
        #region Multiplayer updates stuff

        #region update lobbyScreen
        /// <summary>
        /// Handles input from all four gamepads in turn, so several pads can act in the same frame.
        /// After the pad loop it keeps the lobby polling thread alive, clamps the selection into
        /// the current game list, derives the page and animates the refresh indicator.
        /// </summary>
        private void updatelobbyScreen(GameTime gameTime)
        {
            updateMenuBackground();

            for (int i = 0; i < 4; i++)
            {
                PlayerIndex pI = (PlayerIndex)i;
                // Only one of A, B or Y is acted on per pad per frame because of the else-if
                // chain. A is checked first and is ignored unless the lobby join state is
                // NOT_IN_ROOM.
                if (Input.getGpadState(pI).Buttons.A == ButtonState.Pressed
                    && Input.getPrevGpadState(pI).Buttons.A == ButtonState.Released
                    && NetworkMgr.networkingEnvMgr.GetLobbyJoinStatus() == LobbyJoinState.NOT_IN_ROOM)
                {
                    // The selection must index into availableGames and the session must have room
                    // for one more player. -1 means nothing is selected, which blocks the join.
                    if (NetworkMgr.availableGames.Count > lobbySelection
                    && lobbySelection != -1
                    && NetworkMgr.isSpaceInSession(lobbySelection, 1))
                    {
                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                        // No transition happens here when the join fails; the failure is only
                        // logged.
                        if (!NetworkMgr.joinSessionFromLobbySelect(pI, (lobbySelection)))
                        {
                            Logger.Warn("Error joining game");
                        }
                    }
                }//end if has just pressed a
                else if (Input.getGpadState(pI).Buttons.B == ButtonState.Pressed
                    && Input.getPrevGpadState(pI).Buttons.B == ButtonState.Released)
                {
                    // Backing out resets state and returns to the start screen. sineCount and
                    // optionScale are set so the pulsing button starts at its rest scale of 1,
                    // since sin(0) * amplitude + 1 = 1.
                    activateTransition(GameState.startScreen);
                    resetEverything();
                    SoundMgr.playMusic(MusicType.INTRO);
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                    sineCount = 0;
                    optionScale = 1;
                }//end if has just pressed b
                else if (Input.getGpadState(pI).Buttons.Y == ButtonState.Pressed
                    && Input.getPrevGpadState(pI).Buttons.Y == ButtonState.Released)
                {
                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                    // Before hosting, the lobby polling thread is stopped and leftover network
                    // state is reset. The new session belongs to the pad that pressed Y, and that
                    // pad is kept in optScreenPIndex for the options menu.
                    if (lobbyThread != null)
                    {
                        forceLobbyThreadClose();
                    }
                    if (NetworkMgr.IsNetworkGame)
                    {
                        NetworkMgr.Reset();
                    }
                    optScreenPIndex = (PlayerIndex)i;
                    NetworkMgr.createSession(optScreenPIndex);
                    NameEntryObject.resetEmotes();
                    activateTransition(GameState.hostScreen);
                    gameOptionMenuNetwork.IsDummyMenu = false;
                }//end if has just pressed y

                //up and down
                if (Input.getGpadState(pI).ThumbSticks.Left.Y > 0.33f)
                {
                    // The selection moves only when the stick crosses 0.33 this frame, so holding
                    // it moves one entry. Stepping up from index 0 wraps to the last game; with 7
                    // games, 0 becomes 6. With no games the selection becomes -1.
                    if (Input.getPrevGpadState(pI).ThumbSticks.Left.Y <= 0.33f)
                    {
                        if (NetworkMgr.availableGames.Count > 0)
                        {
                            lobbySelection--;
                            if (lobbySelection == -1)
                            {
                                lobbySelection = NetworkMgr.availableGames.Count - 1;
                            }
                            SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                        }
                        else
                        {
                            lobbySelection = -1;
                        }
                    }
                }//end up
                if (Input.getGpadState(pI).ThumbSticks.Left.Y < -0.33f)
                {
                    if (Input.getPrevGpadState(pI).ThumbSticks.Left.Y >= -0.33f)
                    {
                        if (NetworkMgr.availableGames.Count > 0)
                        {
                            // Stepping down wraps from the end back to 0; with 7 games, index 6
                            // becomes 0.
                            lobbySelection++;
                            if (lobbySelection >= NetworkMgr.availableGames.Count)
                            {
                                lobbySelection = 0;
                            }
                            SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                        }
                        else
                        {
                            lobbySelection = -1;
                        }
                    }
                }//end down

                //page switch
                if (Input.getGpadState(pI).Triggers.Right > 0.2)
                {
                    if (Input.getPrevGpadState(pI).Triggers.Right <= 0.2)
                    {
                        // Advances one page, wraps past the end and snaps to that page's first
                        // entry. With a page size of 5 and 12 games, going from page 2 gives 15,
                        // which wraps to 3, so the page becomes 0 and the selection 0. The
                        // continue skips the left-trigger check for this pad, so pulling both
                        // triggers together only pages forward.
                        page++;
                        lobbySelection = page * NUM_PER_PAGE;
                        if (lobbySelection >= NetworkMgr.availableGames.Count)
                        {
                            lobbySelection -= NetworkMgr.availableGames.Count;
                        }
                        page = lobbySelection / NUM_PER_PAGE;
                        lobbySelection = page * NUM_PER_PAGE;
                        SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                        continue;
                    }
                }//end page forward
                if (Input.getGpadState(pI).Triggers.Left > 0.2)
                {
                    if (Input.getPrevGpadState(pI).Triggers.Left <= 0.2)
                    {
                        // Goes back one page; from page 0 it wraps to the page holding the last
                        // game. With a page size of 5 and 12 games, -5 becomes (12 / 5) * 5 = 10,
                        // which is page 2. When the count is an exact multiple, such as 10 games,
                        // this gives 10, one past the end. The overshoot clamp after the loop then
                        // moves it to 9.
                        page--;
                        lobbySelection = page * NUM_PER_PAGE;
                        if (lobbySelection < 0)
                        {
                            lobbySelection = ((NetworkMgr.availableGames.Count / NUM_PER_PAGE) * NUM_PER_PAGE);
                        }
                        page = lobbySelection / NUM_PER_PAGE;
                        lobbySelection = page * NUM_PER_PAGE;
                        SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                    }
                }//end page back
            }//end cycle gamepads

            // Starts a new lobby polling thread whenever none exists or the last one has finished.
            // This keeps the game list refreshing for as long as this screen is updated.
            if (lobbyThread == null || !lobbyThread.IsAlive)
            {
                lobbyThread = new Thread(theGame.lobbyUpdateThreadAsync);
                lobbyThread.Start();
            }

            //check overshooting lobby selector
            if (lobbySelection >= NetworkMgr.availableGames.Count)
            {
                // Pulls the selection back inside the list when games drop out of availableGames.
                // With an empty list it becomes 0 rather than -1, so the Count > lobbySelection
                // test in the join check is what blocks joining then.
                lobbySelection = NetworkMgr.availableGames.Count == 0 ? 0 : NetworkMgr.availableGames.Count - 1;
            }

            //calculate page
            page = lobbySelection / NUM_PER_PAGE;

            // The refresh icon spins 5.25 degrees per update whether or not a search is running;
            // only its transparency follows the search state.
            refresh_rotation += MathHelper.ToRadians(5.25f);

            // The indicator fades in quickly while a lobby search runs and fades out more slowly
            // otherwise. The fade-in stops once 0.68 is reached or just passed; from 0 it takes 39
            // steps, ending at 0.6825.
            if (NetworkMgr.isCurrentlySearchingLobbies())
            {
                if (refresh_transparency < 0.68f)
                {
                    refresh_transparency += 0.0175f;
                }
            }
            else
            {
                if (refresh_transparency > 0f)
                {
                    refresh_transparency -= 0.005f;
                }
            }
        }//end update lobbyScreen
        #endregion

        #region update hostScreen
        /// <summary>
        /// Runs every frame on the room screen on both host and client machines. It first works out
        /// which local pads already own a slot and updates the start countdown. It then handles
        /// input for each locally controlled occupied slot, with separate rules for the host's own
        /// slot, other local slots on the host machine and slots on a client. Finally it lets
        /// unjoined pads add a local player, animates the button pulse and falls back to the lobby
        /// if the network game has gone.
        /// </summary>
        private void updateHostScreen(GameTime gameTime)
        {
            foreach (var entry in lobbySprites)
            {
                entry.Value.Update(gameTime);
            }

            updateMenuBackground();
            NameEntryObject.updateEmotes(gameTime);

            // whoJoined[i] is true when pad i has a local gamer whose gamertag matches a slot. The
            // add-player section near the end uses it to skip pads already in the room.
            bool[] whoJoined = new bool[4];
            for (int i = 0; i < whoJoined.Length; i++)
            {
                LocalNetGamer Gamer = NetworkMgr.getLocalNetGamer((PlayerIndex)i);
                int tempIndex = -1;
                if (Gamer != null)
                {
                    tempIndex = NetworkMgr.getSlotIndexFromGamertag(Gamer.GamerName);
                }
                if (tempIndex != -1)
                {
                    whoJoined[i] = true;
                }
                else
                {
                    whoJoined[i] = false;
                }
            }

            //check if all players are ready
            bool allPlayersReady = true;
            // Despite its name, num_open counts occupied slots. The countdown runs only while
            // every occupied slot is ready, at least two slots are occupied and at least one slot
            // is remote. A room made up only of local players therefore never starts from this
            // countdown.
            int num_open = 0;
            for (int i = 0; i < NetworkMgr.slots.Length; i++)
            {
                if (NetworkMgr.slots[i].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED)
                {
                    num_open++;
                    if (!NetworkMgr.slots[i].ready)
                    {
                        allPlayersReady = false;
                    }
                }
            }
            if (allPlayersReady && num_open > 1 && NetworkMgr.numRemoteSlots() > 0)
            {
                joinHostGameTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                // Any frame that fails the check puts the timer back to 3 s, so the 3 s must pass
                // with the conditions holding continuously. If someone unreadies with 1 s left,
                // the full wait starts again.
                joinHostGameTimer = 3f;//this ensures x seconds of sync time
            }

            for (int i = 0; i < NetworkMgr.slots.Length; i++)
            {
                // Input is processed only for slots occupied by a gamer on this machine. Each such
                // slot is driven by the pad stored in its LocalNetGamer, and the slot index i
                // serves as the player's network position.
                if (NetworkMgr.slots[i].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED
                    && NetworkMgr.slots[i].Gamer.IsLocal)
                {
                    LocalNetGamer Gamer = (LocalNetGamer)NetworkMgr.slots[i].Gamer;
                    PlayerIndex pindex = Gamer.controllerNum;
                    GamePadState gPad = Input.GpadStates[(int)Gamer.controllerNum];
                    GamePadState prevGPad = Input.PrevGpadStates[(int)Gamer.controllerNum];

                    int curNetPos = i;

                    // Slot 0 belongs to the host's own player. In this method, only that slot can
                    // edit options, open, close or kick slots, and start the game. optScreenPIndex
                    // follows its pad every frame.
                    if (NetworkMgr.NetMap.NodeType == NodeType.HOST)
                    {
                        if (curNetPos == 0)//if host
                        {
                            optScreenPIndex = pindex;
                            // Options, quitting, randomising and colour changes are locked while
                            // the host is ready. Any option change clears every slot's ready flag,
                            // so all players must ready again under the new settings.
                            if (!NetworkMgr.slots[0].ready)
                            {
                                gameOptionMenuNetwork.update(optScreenPIndex);
                                if (gameOptionMenuNetwork.wasChangeMade())
                                {
                                    foreach (LobbyRoomSlot slot in NetworkMgr.slots)
                                    {
                                        slot.ready = false;
                                    }
                                }

                                //disable menu selected
                                if (gPad.Buttons.B == ButtonState.Pressed)
                                {
                                    if (prevGPad.Buttons.B == ButtonState.Released)
                                    {
                                        lobbyQuitter = (int)pindex;
                                        activateAreYouSureTransition();
                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                    }
                                }

                                //randomise menu selected
                                if (gPad.Buttons.X == ButtonState.Pressed)
                                {
                                    if (prevGPad.Buttons.X == ButtonState.Released)
                                    {
                                        randomiseOptionScreenChoices();
                                        foreach (LobbyRoomSlot slot in NetworkMgr.slots)
                                        {//if option choice changes, everyone must ready up again (spare some cases where this may not be necissary)
                                            slot.ready = false;
                                        }
                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                    }
                                }

                                // The host's colour is changed through the slot's own
                                // changeTankColor. Other local slots on the host go through
                                // NameEntryObject.changeTankColor, and clients send a command
                                // instead.
                                if (gPad.Triggers.Right > 0.2 && prevGPad.Triggers.Right <= 0.2)
                                {
                                    NetworkMgr.slots[curNetPos].changeTankColor(true);
                                }
                                else if (gPad.Triggers.Left > 0.2 && prevGPad.Triggers.Left <= 0.2)
                                {
                                    NetworkMgr.slots[curNetPos].changeTankColor(false);
                                }
                            }

                            // hoveredSlot is used directly as a slot index. Null, int.MinValue and
                            // values at or beyond slots.Length are filtered out before slots is
                            // indexed.
                            int? hoveredSlot = gameOptionMenuNetwork.getSpecialOptionsIndex();

                            // While the host is ready, A works only when hovering slot 0. The host
                            // can unready this way but cannot kick players or change slot states.
                            if (NetworkMgr.slots[0].ready == false || hoveredSlot == 0)
                            {
                                //kick player or change ready
                                if (gPad.Buttons.A == ButtonState.Pressed)
                                {
                                    if (prevGPad.Buttons.A == ButtonState.Released)
                                    {
                                        if (hoveredSlot != null
                                            && hoveredSlot != int.MinValue
                                            && hoveredSlot < NetworkMgr.slots.Length)
                                        {
                                            // A on an occupied slot toggles ready if that slot's
                                            // gamer is local, and kicks the player otherwise. A on
                                            // an open slot closes it, and A on a closed slot
                                            // reopens it.
                                            switch (NetworkMgr.slots[(int)hoveredSlot].LobbyRoomSlotState)
                                            {
                                                case LobbyRoomSlotState.OCCUPIED:
                                                    if (NetworkMgr.isLocalPlayer(NetworkMgr.slots[(int)hoveredSlot].gamertag))
                                                    {
                                                        if (NetworkMgr.slots[(int)hoveredSlot].ready)
                                                        {
                                                            SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, 800);
                                                        }
                                                        else
                                                        {
                                                            SoundMgr.slidingPlaySound(SoundEffectType.click_drop1, 800);
                                                        }
                                                        NetworkMgr.slots[(int)hoveredSlot].ready = !NetworkMgr.slots[(int)hoveredSlot].ready;
                                                        // Runs applyAllCallbacks after the host's ready flag
                                                        // flips, as the Start-button toggle below also does.
                                                        // The non-host local branch toggles ready without
                                                        // calling it.
                                                        gameOptionMenuNetwork.applyAllCallbacks();
                                                    }
                                                    else
                                                    {
                                                        NetworkMgr.kick_player(NetworkMgr.slots[(int)hoveredSlot]);
                                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                                    }
                                                    break;
                                                case LobbyRoomSlotState.OPEN:
                                                    // Closing a slot is refused with an error sound when
                                                    // getRoomCapacity returns 2 or less.
                                                    if (NetworkMgr.getRoomCapacity() > 2)
                                                    {
                                                        NetworkMgr.slots[(int)hoveredSlot].LobbyRoomSlotState = LobbyRoomSlotState.CLOSED;
                                                        SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                                    }
                                                    else
                                                    {
                                                        SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed1, 800);
                                                    }
                                                    break;
                                                case LobbyRoomSlotState.CLOSED:
                                                    NetworkMgr.slots[(int)hoveredSlot].LobbyRoomSlotState = LobbyRoomSlotState.OPEN;
                                                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                    }//end if just pressed this frame
                                }//end if pressed "A"
                            }

                            // After the 3 s all-ready wait, the host starts as soon as
                            // allNetPlayersReady passes and no primaries are being requested or
                            // broadcast. If that has not happened by -3, about 6 s of continuous
                            // readiness in total, the session is reset and an error overlay is
                            // shown.
                            if (joinHostGameTimer < 0)
                            {
                                //if game can start
                                if (allNetPlayersReady() && !NetworkMgr.isRequestingPrimarys && !NetworkMgr.isBroadcastingPrimaries)
                                {
                                    // Putting the timer back to 3 keeps this branch from firing
                                    // again on the next frame. The room's sprites are cleared as
                                    // the screen is left.
                                    joinHostGameTimer = 3f;
                                    NetworkMgr.hostBeginningGame = false;
                                    NetworkMgr.host_hostScreen_initGame();//instruct all to move onto game screen
                                    SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);
                                    lobbySprites.Clear();
                                }
                                else if (joinHostGameTimer < -3f)// -3 is a fail safe
                                {//amusing predicament, host could be starting game, but there may be what could be seen as a problem (i.e. player disconnect or something
                                    //if game cannot start
                                    NetworkMgr.Reset();//reset and return to main menu
                                    theGame.showOverlay("Unexpected Error", "Something went wrong (possible player drop during initialisation). Please try again");
                                }
                            }

                            //if ready up
                            if (gPad.Buttons.Start == ButtonState.Pressed)
                            {
                                if (prevGPad.Buttons.Start == ButtonState.Released)
                                {
                                    // The sound reflects the state before the toggle: the refusal
                                    // sound when going from ready to not ready, and the drop sound
                                    // when readying up.
                                    if (NetworkMgr.slots[curNetPos].ready)
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, 800);
                                    }
                                    else
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.click_drop1, 800);
                                    }
                                    NetworkMgr.slots[curNetPos].ready = !NetworkMgr.slots[curNetPos].ready;
                                    gameOptionMenuNetwork.applyAllCallbacks();
                                }//end if start has been pressed
                            }//end if is pressing start
                        }//end if host
                        else if (curNetPos != 0)//not host
                        {
                            // Other local players on the host machine can change colour only while
                            // not ready, and the result is written straight into their slot.
                            // Unlike the host's slot and client slots, this branch has no B quit
                            // handler.
                            if (!NetworkMgr.slots[curNetPos].ready)
                            {
                                if (gPad.Triggers.Right > 0.2 && prevGPad.Triggers.Right <= 0.2)
                                {
                                    NetworkMgr.slots[curNetPos].TankColor = NameEntryObject.changeTankColor(NetworkMgr.slots[curNetPos].TankColor, true, true);
                                }
                                else if (gPad.Triggers.Left > 0.2 && prevGPad.Triggers.Left <= 0.2)
                                {
                                    NetworkMgr.slots[curNetPos].TankColor = NameEntryObject.changeTankColor(NetworkMgr.slots[curNetPos].TankColor, false, true);
                                }
                            }

                            if (gPad.Buttons.Start == ButtonState.Pressed)
                            {
                                if (prevGPad.Buttons.Start == ButtonState.Released)
                                {
                                    if (NetworkMgr.slots[curNetPos].ready)
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, 800);
                                    }
                                    else
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.click_drop1, 800);
                                    }
                                    NetworkMgr.slots[curNetPos].ready = !NetworkMgr.slots[curNetPos].ready;
                                }//end if start has been pressed
                            }//end if is pressing start
                        }//end if not host
                    }//end if is a host
                    else if (NetworkMgr.NetMap.NodeType == NodeType.CLIENT)//navigating client side
                    {
                        #region find who the blocker probably is
                        // On a client, the first other occupied slot whose connection status is
                        // not CONNECTED is treated as the blocker.
                        NetGamer failMaker = null;
                        for (int i2 = 0; i2 < NetworkMgr.slots.Length; i2++)
                        {
                            if (i2 != i
                                && NetworkMgr.slots[i2].LobbyRoomSlotState == LobbyRoomSlotState.OCCUPIED
                                && NetworkMgr.networkingEnvMgr.getConnectionStatus(NetworkMgr.slots[i2].Gamer) != ConnectionStatus.CONNECTED)
                            {
                                failMaker = NetworkMgr.slots[i2].Gamer;
                                break;
                            }
                        }
                        #endregion
                        // While a blocker exists, an unready command is sent every frame for as
                        // long as this slot still shows ready. A client therefore cannot stay
                        // ready until all connections are up.
                        if (NetworkMgr.slots[curNetPos].ready == true && failMaker != null)//if ready
                        {
                            NetworkMgr.client_send_hostScreen_command_toggleReady(curNetPos, false);
                        }

                        if (gPad.Buttons.B == ButtonState.Pressed)
                        {
                            if (prevGPad.Buttons.B == ButtonState.Released)
                            {
                                lobbyQuitter = (int)pindex;
                                activateAreYouSureTransition();
                                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                            }
                        }
                        // Clients request ready changes from the host instead of setting them
                        // locally. This path passes null, while the forced unready above passes
                        // false. Readying up is refused with an overlay naming the unconnected
                        // gamer.
                        if (gPad.Buttons.Start == ButtonState.Pressed)
                        {
                            if (prevGPad.Buttons.Start == ButtonState.Released)
                            {
                                if (NetworkMgr.slots[curNetPos].ready)
                                {
                                    SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed3, 800);
                                    NetworkMgr.client_send_hostScreen_command_toggleReady(curNetPos, null);
                                }
                                else
                                {
                                    if (failMaker == null)
                                    {
                                        SoundMgr.slidingPlaySound(SoundEffectType.click_drop1, 800);
                                        NetworkMgr.client_send_hostScreen_command_toggleReady(curNetPos, null);
                                    }
                                    else
                                    {
                                        theGame.showOverlay("Please Wait", "Still attempting to make P2P connection to " + failMaker.GamerName);
                                    }
                                }
                            }//end if start has been pressed
                        }//end if is pressing start
                        if (curNetPos != -1)// -1 means client is in lobby screen but is not part of game -_- affect us all
                        {
                            if (!NetworkMgr.slots[curNetPos].ready)
                            {
                                if (gPad.Triggers.Right > 0.2 && prevGPad.Triggers.Right <= 0.2)
                                {
                                    // Colour changes are also sent to the host as commands. The
                                    // click sound plays straight away without waiting for any
                                    // reply.
                                    NetworkMgr.client_send_hostScreen_command_changeColor(curNetPos, true);
                                    SoundMgr.slidingPlaySound(SoundEffectType.click_toggleOff1, 800);
                                }
                                else if (gPad.Triggers.Left > 0.2 && prevGPad.Triggers.Left <= 0.2)
                                {
                                    NetworkMgr.client_send_hostScreen_command_changeColor(curNetPos, false);
                                    SoundMgr.slidingPlaySound(SoundEffectType.click_toggleOff1, 800);
                                }
                            }
                        }//end if not at neg1

                        // Once the host's start command has arrived, LevGenLoadAlpha rises by 4
                        // per pass, so from 0 it reaches 255 after 64 passes. Only then does the
                        // client leave the lobby and start the game with
                        // clientGamestartCommandSeed, and the flag is cleared so this happens
                        // once. Because the block sits inside the slot loop, it advances once per
                        // local occupied slot each frame.
                        if (clientGamestartCommandRecieved)
                        {
                            LevGenLoadAlpha += 4;
                            if (LevGenLoadAlpha >= 255)
                            {
                                LevGenLoadAlpha = 255;
                                NetworkMgr.networkingEnvMgr.leaveLobbyToStartGame();
                                theGame.initiateGameFromHostScreen(gameTime, clientGamestartCommandSeed);
                                Logger.Info("Processing HOST instruction to initiate onwards from host screen");
                                clientGamestartCommandRecieved = false;
                            }
                        }
                    }//end if client

                    //Invite Friends lol
                    if (gPad.Buttons.Y == ButtonState.Pressed)
                    {
                        if (prevGPad.Buttons.Y == ButtonState.Released)
                        {
                            // Y calls InviteFriend for any local player in a slot, on host and
                            // client machines alike.
                            NetworkMgr.networkingEnvMgr.InviteFriend(null);
                        }
                    }
                }//end if locals are at hostscreen
            }//end cycle through controllers

            #region optional - add players after the host has fled the lobby
            // A pad without a slot can join mid-lobby by pressing A, provided it has no local
            // gamer yet and the room is not full. The host adds the gamer directly. A client
            // stores the pad in pendingLocalPindex and sends a request tagged with its first local
            // gamer's slot index; it sends nothing more while a request is pending. If either
            // check fails, the refusal sound plays.
            for (int p = 0; p < Input.GpadStates.Length; p++)
            {
                PlayerIndex pIndex = (PlayerIndex)p;
                if (!whoJoined[p])
                {
                    if (Input.isPressedOnce(pIndex, Buttons.A))
                    {
                        if (NetworkMgr.getLocalNetGamer(pIndex) == null
                            && NetworkMgr.numPlayers() < NetworkMgr.getRoomCapacity())
                        {
                            if (NetworkMgr.NetMap.NodeType == NodeType.HOST)
                            {//host
                                NetworkMgr.addNewAdditionalNetGamer(NetworkMgr.networkingEnvMgr.Host, (PlayerIndex)p);
                            }
                            else if (!NetworkMgr.pendingLocalPindex.HasValue)
                            {//client
                                NetworkMgr.pendingLocalPindex = pIndex;
                                NetworkMgr.client_send_hostScreen_command_addLocal(NetworkMgr.getSlotIndexFromGamertag(NetworkMgr.networkingEnvMgr.LocalGamers[0].GamerName));
                            }
                        }
                        else
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.noitif_notallowed1, 800);
                        }
                    }
                }
            }
            #endregion

            //for button clicks
            sineCount += frequency;
            // optionScale swings around 1 by plus or minus amplitude to make the prompts pulse.
            // sineCount is wrapped by 2π so it stays small without changing the sine value.
            optionScale = (float)((Math.Sin(sineCount) * amplitude) + 1);

            if (sineCount > MathHelper.TwoPi)
            {
                sineCount -= MathHelper.TwoPi;
            }

            //if the P2P gets disconnected somewhere down the line
            if (!NetworkMgr.networkingEnvMgr.IsInActiveNetworkGame())
            {
                // This check runs last each frame. If the network game has ended, the screen
                // returns to the lobby browser and the room's sprites are dropped.
                activateTransition(GameState.lobbyScreen);//to lobby screen, the disconnect usually provides an overlay
                lobbySprites.Clear();
            }

        }//end updateHostScreen
        #endregion

        #region update shopScreen
        /// <summary>
        /// Updates the between-rounds shop for the first numberOfPlayers tanks. Each player moves a
        /// cursor over six items, buys with A and toggles finished with Start. Once everyone is
        /// finished, shopScreenFinishedTimer runs. When it or networkSetupScreensTmr runs out, the
        /// next level is either generated and started directly or the level select screen opens. In
        /// a network game, purchases are broadcast and a lone remaining player is sent to the
        /// winner screen after a countdown.
        /// </summary>
        private void updateShopScreen(GameTime gameTime)
        { 
            networkSetupScreensTmr.update(gameTime);

            if (NetworkMgr.IsNetworkGame)
            {
                // The countdown runs only while a player has left and a single player remains. The
                // check below fires whenever the timer is negative, moving to the winner screen
                // with the ending music.
                if (playerThatLeftNetworkGame != null && numberOfPlayers == 1) // last player standing...?
                {
                    lastPlayerLeftCountdownTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                }

                if (lastPlayerLeftCountdownTimer < 0)
                {
                    SoundMgr.playMusic(MusicType.ENDING);
                    activateTransition(GameState.winnerScreen);
                }
            }

            //only our continuing players will be updating
            foreach (TankSprite tank in tanks)
            {
                // Jetpack sounds and rumble are stopped every frame on this screen for every tank
                // in tanks.
                tank.stopAllJetpackNoises(false);
                tank.resetVibrations();
            }

            shopScreenFinishedTimer.update(gameTime);//update timer

            for (int i = 0; i < numberOfPlayers; i++)
            {
                // AI tanks are marked finished every frame. They never hold up the all-finished
                // check, and any Start toggle on them is undone on the next frame.
                if (tanks[i].ai != null)
                {
                    tanks[i].finishedAtShopScreen = true;
                }

                //first update their positions etc
                if (!tanks[i].finishedAtShopScreen)
                {
                    // The cursor moves one item per stick push past 0.4, edge-triggered against
                    // the previous frame.
                    if (Input.getGpadState(tanks[i].playerIndex).ThumbSticks.Left.X > 0.4f)
                    {
                        if (Input.getPrevGpadState(tanks[i].playerIndex).ThumbSticks.Left.X <= 0.4f)
                        {
                            tanks[i].shopScreenCurrentChoice++;
                            SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                        }
                    }//end forwards
                    if (Input.getGpadState(tanks[i].playerIndex).ThumbSticks.Left.X < -0.4f)
                    {
                        if (Input.getPrevGpadState(tanks[i].playerIndex).ThumbSticks.Left.X >= -0.4f)
                        {
                            tanks[i].shopScreenCurrentChoice--;
                            SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
                        }
                    }//end backwards
                }//end if not finished
                // Wraps the cursor to stay within 0 to 5: -1 becomes 5 and 6 becomes 0. This also
                // runs for finished players, whose cursor does not move.
                if (tanks[i].shopScreenCurrentChoice == -1)
                {
                    tanks[i].shopScreenCurrentChoice = 5;
                }
                else if (tanks[i].shopScreenCurrentChoice == 6)
                {
                    tanks[i].shopScreenCurrentChoice = 0;
                }

                //unwrap the current choice
                int actualWeaponPos = tanks[i].shopScreenCurrentChoice + 1;

                //then check if they are buying an item
                if (!tanks[i].finishedAtShopScreen)
                {
                    // actualWeaponPos is the cursor plus 1, so the shop offers weapon slots 1 to 6
                    // and never slot 0. For example, cursor 5 buys slot 6, which
                    // playWeaponLoadNoise plays as the jetpack sound.
                    bool aIsPressed = Input.getGpadState(tanks[i].playerIndex).Buttons.A == ButtonState.Pressed;
                    bool aIsNotPressedPrev = Input.getPrevGpadState(tanks[i].playerIndex).Buttons.A == ButtonState.Released;
                    bool moreItemsLeftInShop = tanks[i].weaponsInStock[actualWeaponPos] + 1 <= GameConstants.MaxAllowedWeapons[actualWeaponPos];
                    // A purchase needs current stock below MaxAllowedWeapons for that slot and
                    // enough money. A stock value of -1 or -2 blocks buying regardless of money.
                    // The non-short-circuit & only combines flags that are already computed.
                    bool enoughMoneyForItem = tanks[i].money >= GameConstants.WeaponPrices[actualWeaponPos]
                                                && tanks[i].weaponsInStock[actualWeaponPos] != -1
                                                && tanks[i].weaponsInStock[actualWeaponPos] != -2;
                    if (aIsPressed & aIsNotPressedPrev & moreItemsLeftInShop & enoughMoneyForItem)
                    {
                        // Stock and money change locally first, and the purchase sound includes
                        // the extra nuke boom. In a network game, the same weapon slot is then
                        // sent with p2p_send_shopScreen_command_buyWeap.
                        tanks[i].weaponsInStock[actualWeaponPos]++;
                        tanks[i].money -= GameConstants.WeaponPrices[actualWeaponPos];
                        playWeaponLoadNoise(actualWeaponPos, true);

                        //send to all
                        if (NetworkMgr.IsNetworkGame)
                        {
                            NetworkMgr.p2p_send_shopScreen_command_buyWeap(actualWeaponPos);
                        }
                    }
                }//end if player can buy

                //start toggle
                if (Input.getGpadState(tanks[i].playerIndex).Buttons.Start == ButtonState.Pressed)
                {
                    if (Input.getPrevGpadState(tanks[i].playerIndex).Buttons.Start == ButtonState.Released)
                    {
                        // Start flips the finished flag both ways, so a second press unreadies.
                        // Finished players can still use Start and B but cannot move or buy.
                        tanks[i].finishedAtShopScreen = !tanks[i].finishedAtShopScreen;
                        SoundMgr.slidingPlaySound(SoundEffectType.shop_ready, 800);
                    }//end if pressed once just now
                }//end if start is being pressed

                //b toggle
                if (Input.getGpadState(tanks[i].playerIndex).Buttons.B == ButtonState.Pressed)
                {
                    if (Input.getPrevGpadState(tanks[i].playerIndex).Buttons.B == ButtonState.Released)
                    {
                        // B asks to quit only while the player is still shopping, recording them
                        // in shopScreenQuitter. For a finished player it just unreadies.
                        if (!tanks[i].finishedAtShopScreen)
                        {
                            activateAreYouSureTransition();
                            shopScreenQuitter = i;
                            SoundMgr.slidingPlaySound(SoundEffectType.menuSelect2, 800);
                        }
                        else
                        {
                            SoundMgr.slidingPlaySound(SoundEffectType.shop_ready, 800);
                            tanks[i].finishedAtShopScreen = false;
                        }
                    }//end if pressed once just now
                }//end if "b" is being pressed
            }//end cycle through players

            int numOfPlayersAtShop = 0;
            for (int i = 0; i < numberOfPlayers; i++)
            {
                if (tanks[i].finishedAtShopScreen)
                {
                    numOfPlayersAtShop++;
                }
            }
            // The finish timer starts when every player is finished. It is stopped and reset as
            // soon as anyone unreadies, so the delay begins again from the start next time.
            if (numOfPlayersAtShop == numberOfPlayers)
            {
                shopScreenFinishedTimer.start();
            }
            if (shopScreenFinishedTimer.isRunning && numOfPlayersAtShop != numberOfPlayers)
            {
                shopScreenFinishedTimer.stop();
                shopScreenFinishedTimer.reset();
            }
            // The shop ends when the all-finished delay runs out or when networkSetupScreensTmr
            // runs out, whatever the finished flags are.
            if (shopScreenFinishedTimer.timeUp() || networkSetupScreensTmr.timeUp())
            {
                // Finished flags and both timers are cleared so the next shop visit starts fresh.
                for (int i = 0; i < numberOfPlayers; i++)
                {
                    tanks[i].finishedAtShopScreen = false;
                }
                shopScreenFinishedTimer.reset();
                shopScreenFinishedTimer.stop();
                networkSetupScreensTmr.reset();
                networkSetupScreensTmr.stop();
                if (NetworkMgr.IsNetworkGame)
                {//redunundant methinks
                    theGame.playerThatLeftNetworkGame = null;
                }
                SoundMgr.slidingPlaySound(SoundEffectType.menuSelect, 800);

                // With automatic level generation, the next landscape is built and play starts
                // immediately. Preset is chosen when NextDouble returns 0.22 or less, otherwise
                // Custom. shopScreenSyncToken is passed to each generation call.
                if (GameVariables.autoLevelGen)
                {
                    GameVariables.typeOfLevel = TypeOfLevel.Custom;
                    if (random.NextDouble() <= 0.22)//lmao so haaaaacky and hard-codey, but only takes ~5 mins to write and get right, so fix it later if needs be
                    {
                        GameVariables.typeOfLevel = TypeOfLevel.Preset;
                    }
                    SoundMgr.stopCurrentMusic();
                    randomiseLandscape(false, shopScreenSyncToken);
                    doLevelGenerate(shopScreenSyncToken);
                    startPlayingOnChosenLandscape(gameTime);
                }
                else
                {//else if manual lobbyscreen setup, do not want to even contact it via anything here (or the level select screen)
                    //lobby screen is only involved in initial bootup or auto levelgen
                    genLscape_rand(GameVariables.LvlCnfg_features, shopScreenSyncToken, numberOfPlayers, GameVariables.landscapeType);
                    // Without automatic generation, a landscape is generated from the configured
                    // features and type and the level select screen opens. In a network game,
                    // networkSetupScreensTmr is reset once more.
                    setupLevelSelectEffects();
                    activateTransition(GameState.levelSelectScreen);

                    if (NetworkMgr.IsNetworkGame)
                    {
                        networkSetupScreensTmr.reset();
                    }
                }
            }
        }//end update shopScreen
        #endregion
        #endregion

        #region Standardised Static Methods for weaponPlaySounds etc

        /// <summary>
        /// Shorthand used by the shop: plays the purchase sound at position 800 with no source
        /// tank. This is the same position value the menu sounds in this file use.
        /// </summary>
        public static void playWeaponLoadNoise(int actualWeaponPos, bool doExtraNukeBoom)
        {
            playWeaponLoadNoise(actualWeaponPos, doExtraNukeBoom, 800, null);
        }

        /// <summary>
        /// Plays the sfx of when a weapon is selected etc for shop/levelselect screens
        /// </summary>
        /// <param name="actualWeaponPos"></param>
        public static void playWeaponLoadNoise(int actualWeaponPos, bool doExtraNukeBoom, int pos, TankSprite tank)
        {
            // Maps weapon slots 0 to 6 to their purchase sounds. Slot 5 adds a second boom when
            // doExtraNukeBoom is set, and any other value plays nothing.
            switch (actualWeaponPos)
            {
                case 0:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_smallBomb, pos, tank, true);
                    break;
                case 1:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_largeBomb, pos, tank, true);
                    break;
                case 2:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_mine, pos, tank, true);
                    break;
                case 3:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_missile, pos, tank, true);
                    break;
                case 4:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_merv, pos, tank, true);
                    break;
                case 5:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_nuke, pos, tank, true);
                    if (doExtraNukeBoom)
                    {
                        SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_nuke_boom, pos, tank, true);
                    }
                    break;
                case 6:
                    SoundMgr.slidingPlaySoundFromSprite(SoundEffectType.buy_jetpack, pos, tank, true);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }//end class
}//end namespace
