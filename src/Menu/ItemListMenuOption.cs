/*
 * A menu option whose value is one entry from a list of strings, stepped left or right with the
 * left thumbstick. An optional array of phrases, indexed by the same position as the list,
 * supplies the translated text that is drawn and measured and the ID that is saved. The update
 * method moves the index on the frame the stick crosses its threshold, then plays a click, flags
 * the parent set as changed and runs the callback. The serialised ID methods save and restore the
 * selection either as a phrase name or as the raw list string.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace RoboCritters.Menu {
    [System.Serializable()]
        class ItemListMenuOption : AbstractMenuOption {

        #region Properties

        // the set of preconfigured items in the list.
        // currentIndex is the index into listItems for the currently selected item
        private int currentIndex;

        private List<string> listItems;
		/// <summary>
		/// Optional. When set, it is read with the same currentIndex as listItems, so its entries
		/// must line up with listItems position by position.
		/// </summary>
		private LangPhrase[] translateItems;

        #endregion



        #region Initialisation + Management Methods

        public ItemListMenuOption(LangPhrase title, MenuOptionSet parentMenuSet, System.Action<string> callback,
								  List<string> listItems, LangPhrase[] translateTypes = null, string defaultItem = null)
								  	: base(title, parentMenuSet, callback) {
            this.listItems = listItems;
			translateItems = translateTypes;
            if (defaultItem != null) {
                // IndexOf picks the first match, so for duplicate strings the earliest one is
                // selected.
                currentIndex = listItems.IndexOf(defaultItem);
                if (currentIndex == -1) {
                    Game1.Logger.Warn("Default option set item " + defaultItem + " did not exist. Defaulting to first in set.. (" + listItems[0].ToString() + ")");
                    currentIndex = 0;
                }
            }
            else {
                currentIndex = 0;
            }
        }

        #endregion



        #region Update Methods

        public override void update(List<PlayerIndex> controllingPlayers) {
            bool changed = false;
            foreach (var player in controllingPlayers) {
                float thumbX = Input.getGpadState(player).ThumbSticks.Left.X;
                float oldThumbX = Input.getPrevGpadState(player).ThumbSticks.Left.X;
                // The value must cross 0.33 on this frame, with the previous frame at or below it,
                // so holding the stick over steps only once; the parent set then locks the stick
                // until it returns to the deadzone.
                if (thumbX > 0.33f && oldThumbX <= 0.33f) {
                    // The raw index may be one past either end here; LoopRoundSelected, given
                    // bounds 0 and Count, decides the value that is kept.
                    currentIndex = MenuOptionSet.LoopRoundSelected(currentIndex + 1, 0, this.listItems.Count);
                    changed = true;
                    parentMenuSet.thumbstickLockUntilDeadzone(player);
                }
                else if (thumbX < -0.33f && oldThumbX >= -0.33f) {
                    currentIndex = MenuOptionSet.LoopRoundSelected(currentIndex - 1, 0, this.listItems.Count);
                    changed = true;
                    parentMenuSet.thumbstickLockUntilDeadzone(player);
                }
            }
            // The sound, change flag and callback run once per frame, even when several
            // controlling players moved the selection.
            if (changed) {
                SoundMgr.slidingPlaySound(SoundEffectType.click_toggle, (float)800.0);
                parentMenuSet.markAsChanged();
                doCallback();
            }
        }

        public void setListItems(List<string> listItems) {
            this.listItems = listItems;
        }

        #endregion



        #region Drawing Methods

        /// <summary>
        /// Sizes are compared by squared length and not by width alone. For example, (100, 10)
        /// gives 10100 and (90, 50) gives 10600, so the second one is returned.
        /// </summary>
        public override Vector2 getLargestItemDimensions (SpriteFont font) {
            Vector2 maxItemSize = Vector2.Zero;
			if (translateItems != null) {
				foreach (var phrase in translateItems) {
					string phraseString = Translator.theTranslator.get(phrase);
					Vector2 itemSize = font.MeasureString(phraseString);
					if (itemSize.LengthSquared() > maxItemSize.LengthSquared()) {
						maxItemSize = itemSize;
					}
				}
			}
			else {
				foreach (var item in listItems) {
					Vector2 itemSize = font.MeasureString(item);
					if (itemSize.LengthSquared() > maxItemSize.LengthSquared()) {
						maxItemSize = itemSize;
					}
				}
			}
			return maxItemSize;
        }

        /// <summary>
        /// Returns the raw list string even when translated phrases are what is drawn.
        /// </summary>
        public override string getCurrentValue () {
            return listItems[currentIndex];
        }

        public override string getSerialisedItemId() {
            string itemId;
			if (translateItems != null) {
				// Saves the phrase's enum name, so the saved value does not change with the
				// current language.
				itemId = translateItems[currentIndex].ToString();
			}
			else {
				itemId = listItems[currentIndex];
			}
			return itemId;
        }

        public override bool setItemBySerialisedId(string itemId) {
            int oldCurrentIndex = currentIndex;
			LangPhrase phrase;
			// A phrase name is accepted only if it parses as a LangPhrase and appears in
			// translateItems; otherwise the text is matched against the raw list strings.
			if (translateItems != null && System.Enum.TryParse<LangPhrase>(itemId, out phrase) && System.Array.IndexOf(translateItems, phrase) != -1) {
				currentIndex = System.Array.IndexOf(translateItems, phrase);
			}
			else if (listItems.Contains(itemId)) {
                currentIndex = listItems.IndexOf(itemId);
            }
            else {
                Game1.Logger.Warn("Unable to set menu option '" + title.ToString() + "' from serialised ID '" + itemId + "'");
            }

            // Reports true only when the index actually moved, so restoring the value that is
            // already selected returns false.
            return oldCurrentIndex != currentIndex;
        }

        protected override string getCurrentDrawValue () {
			if (translateItems != null) {
				return Translator.theTranslator.get(translateItems[currentIndex]);
			}
			return listItems[currentIndex];
        }

        #endregion

        #region Update/Editing Methods

        public override void setSelectedValue(string value) {
			int index = listItems.IndexOf(value);
			LangPhrase phrase;
			// If the text is not a list entry but parses as a phrase name, it is translated into
			// the current language and looked up again as list text.
			if (index == -1 && System.Enum.TryParse(value, out phrase)) {
				value = Translator.theTranslator.get(phrase);
				index = listItems.IndexOf(value);
			}
			// On failure the selection, the change flag and the callback are all left untouched.
			if (index == -1) {
                Game1.Logger.Warn("Unable to set menu option '" + Title + "' to value '" + value + "'");
                return;
            } 
            currentIndex = index;
            parentMenuSet.markAsChanged();
            doCallback();
        }

        #endregion
    }
}
