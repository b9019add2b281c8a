using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;

namespace RoboCritters.Menu
{
    /// <summary>
    /// The options of one screen, driven by one pad: left stick up/down moves the selection and
    /// the selected option takes left/right. The first specialOptions selection rows are not
    /// options but rows the screen draws itself (the host screen's slots).
    /// </summary>
    [Serializable()]
    class MenuOptionSet
    {
        private List<AbstractMenuOption> options = new List<AbstractMenuOption>();
        private int specialOptions;
        private int selected;
        private bool changeMade;
        private bool[] thumbstickLocked = new bool[4];
        private string settingsFile;
        private string lastSerialised;
        private bool isDummyMenu;

        /// <summary>
        /// settingsFile, when given, is where save() and load() keep the chosen items.
        /// </summary>
        public MenuOptionSet(int specialOptions, string settingsFile)
        {
            this.specialOptions = specialOptions;
            this.settingsFile = settingsFile;
        }

        /// <summary>
        /// A dummy menu only shows values (a client's copy of the host's options): it takes no
        /// input and shows no selection. Setting it forgets the last received options.
        /// </summary>
        public bool IsDummyMenu
        {
            get { return isDummyMenu; }
            set { isDummyMenu = value; lastSerialised = null; }
        }

        public void add(AbstractMenuOption option)
        {
            options.Add(option);
        }

        /// <summary>
        /// Wraps value into min to max - 1; for example (5, 0, 5) gives 0 and (-1, 0, 5) gives 4.
        /// </summary>
        public static int LoopRoundSelected(int value, int min, int max)
        {
            int range = max - min;
            return ((value - min) % range + range) % range + min;
        }

        public void update(PlayerIndex player)
        {
            if (isDummyMenu)
                return;
            Vector2 stick = Input.getGpadState(player).ThumbSticks.Left;
            float oldY = Input.getPrevGpadState(player).ThumbSticks.Left.Y;
            // After a left/right change the stick must come back to the centre before it moves
            // the selection, so a diagonal push does not do both.
            if (thumbstickLocked[(int)player])
                thumbstickLocked[(int)player] = stick.Length() > 0.33f;
            else if ((stick.Y > 0.33f && oldY <= 0.33f) || (stick.Y < -0.33f && oldY >= -0.33f))
            {
                selected = LoopRoundSelected(selected + (stick.Y > 0 ? -1 : 1), 0, specialOptions + options.Count);
                SoundMgr.slidingPlaySound(SoundEffectType.click_standard, 800);
            }
            if (selected >= specialOptions)
                options[selected - specialOptions].update(new List<PlayerIndex> { player });
        }

        /// <summary>
        /// Options are stacked spacing pixels apart around the screen centre moved by offset.
        /// </summary>
        public void draw(SpriteBatch spriteBatch, SpriteFont font, Vector2 offset, MenuOptionDrawStrategy strategy, int spacing = 90)
        {
            Vector2 pos = new Vector2(Game1.RENDER_AREA_X / 2, Game1.RENDER_AREA_Y / 2 - (options.Count - 1) * spacing / 2f) + offset;
            for (int i = 0; i < options.Count; i++)
                options[i].draw(spriteBatch, font, pos + new Vector2(0, i * spacing), strategy, !isDummyMenu && selected == i + specialOptions);
        }

        public void setOptionValue(LangPhrase title, string value)
        {
            options.Find(o => o.title == title).setSelectedValue(value);
        }

        public void applyAllCallbacks()
        {
            foreach (AbstractMenuOption option in options)
                option.doCallback();
        }

        public void markAsChanged()
        {
            changeMade = true;
        }

        /// <summary>
        /// Whether an option changed since the last call.
        /// </summary>
        public bool wasChangeMade()
        {
            bool made = changeMade;
            changeMade = false;
            return made;
        }

        public void thumbstickLockUntilDeadzone(PlayerIndex player)
        {
            thumbstickLocked[(int)player] = true;
        }

        /// <summary>
        /// The selected special row, or null while an option is selected.
        /// </summary>
        public int? getSpecialOptionsIndex()
        {
            return selected < specialOptions ? selected : null;
        }

        public string getSerialised()
        {
            return string.Join(";", options.Select(o => o.getSerialisedItemId()));
        }

        /// <summary>
        /// Takes the items from getSerialised() and applies every callback when they differ
        /// from the last ones received.
        /// </summary>
        public void setSerialised(string serialised)
        {
            if (serialised == lastSerialised)
                return;
            lastSerialised = serialised;
            string[] ids = serialised.Split(';');
            for (int i = 0; i < ids.Length && i < options.Count; i++)
                options[i].setItemBySerialisedId(ids[i]);
            applyAllCallbacks();
        }

        public void save()
        {
            if (settingsFile == null)
                return;
            try
            {
                File.WriteAllText(settingsFile, JsonConvert.SerializeObject(options.ToDictionary(o => o.title.ToString(), o => o.getSerialisedItemId()), Formatting.Indented));
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Could not save " + settingsFile + ": " + e.Message);
            }
        }

        public void load()
        {
            if (!File.Exists(settingsFile))
                return;
            try
            {
                Dictionary<string, string> saved = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(settingsFile));
                foreach (AbstractMenuOption option in options)
                    if (saved.TryGetValue(option.title.ToString(), out string id))
                        option.setItemBySerialisedId(id);
            }
            catch (Exception e)
            {
                Game1.Logger.Warn("Could not read " + settingsFile + ": " + e.Message);
            }
        }
    }
}
