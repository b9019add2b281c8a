using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace RoboCritters.Menu
{
    /// <summary>
    /// Builds the options screen, the local match options and the host screen's match options.
    /// </summary>
    class MenuFactory
    {
        private const string SettingsFile = "settings.json";
        private static readonly string[] Resolutions = { "1280x720", "1366x768", "1600x900", "1920x1080", "2560x1440" };
        private static readonly LangPhrase[] VideoModes = { LangPhrase.CONFIG_VID_FULLSCR, LangPhrase.CONFIG_VID_WINDOW };
        private static readonly LangPhrase[] LevelSelect = { LangPhrase.OPTIONS_LEVELSEL_ON, LangPhrase.OPTIONS_LEVELSEL_OFF };

        public MenuOptionSet GetMenuSet(MenuGroup group)
        {
            if (group == MenuGroup.Config)
                return getConfigSet();

            // The host screen's slots come before its options in the selection order.
            MenuOptionSet set = new MenuOptionSet(group == MenuGroup.GameOptionsNetwork ? NetworkMgr.MAX_NETWORK_PLAYERS : 0, null);
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_GAMEMODE, "OPTIONS_GAMEMODE", Game1.gamemode, v => Game1.gamemode = v));
            set.add(new ItemListMenuOption(LangPhrase.OPTIONS_LABEL_LEVELSELECT, set, v => GameVariables.autoLevelGen = v == LangPhrase.OPTIONS_LEVELSEL_OFF.ToString(),
                LevelSelect.Select(p => p.ToString()).ToList(), LevelSelect));
            set.add(new ItemListMenuOption(LangPhrase.OPTIONS_LABEL_ROUNDS, set, v => GameVariables.NumberOfRoundsPerGame = int.Parse(v),
                Enumerable.Range(1, 20).Select(i => i.ToString()).ToList(), null, "10"));
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_PLANETYPE, "OPTIONS_PLANETYPE", PlaneType.NORMAL, v => Game1.ThePlaneType = v));
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_COLLECTABLES, "OPTIONS_COLLECTABLES", Collectables.NORMAL, v => Game1.CollectablesRate = v));
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_HEALTH, "OPTIONS_HEALTH", Game1.tankHealth, v => Game1.tankHealth = v));
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_FIRERATE, "OPTIONS_FIRERATE", Game1.fireRate, v => Game1.fireRate = v));
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_ENERGY, "OPTIONS_ENERGY", Game1.energyRate, v => Game1.energyRate = v));
            set.add(enumOption(set, LangPhrase.OPTIONS_LABEL_MONEY, "OPTIONS_MONEY", Game1.amountOfMoney, v => Game1.amountOfMoney = v));
            return set;
        }

        /// <summary>
        /// Items are the enum names, shown through the numbered phrases prefix_0, prefix_1, ...
        /// </summary>
        private static ItemListMenuOption enumOption<T>(MenuOptionSet set, LangPhrase title, string prefix, T defaultItem, Action<T> apply) where T : struct, Enum
        {
            string[] names = Enum.GetNames(typeof(T));
            return new ItemListMenuOption(title, set, v => apply(Enum.Parse<T>(v)), names.ToList(),
                Translator.theTranslator.getNumericalEnumSet(prefix, names.Length), defaultItem.ToString());
        }

        /// <summary>
        /// The options screen starts from the saved settings and applies them at once.
        /// </summary>
        private static MenuOptionSet getConfigSet()
        {
            Translator tr = Translator.theTranslator;
            GraphicsDeviceManager graphics = Game1.theGame.graphics;
            MenuOptionSet set = new MenuOptionSet(0, SettingsFile);
            ItemListMenuOption videoMode = null;
            // Video mode items are the phrases in the current language (what the Alt+Enter
            // handler sets), so a language change rebuilds them.
            Func<List<string>> videoModeItems = () => VideoModes.Select(p => tr.get(p)).ToList();
            set.add(new ItemListMenuOption(LangPhrase.CONFIG_LANGUAGE, set, v =>
            {
                tr.setLangByLocalName(v);
                videoMode.setListItems(videoModeItems());
            }, tr.getLanguageList().ToList(), null, tr.getCurLang().NameInOwnLanguage));
            videoMode = new ItemListMenuOption(LangPhrase.CONFIG_VIDEO_MODE, set, v =>
            {
                bool fullScreen = v == tr.get(LangPhrase.CONFIG_VID_FULLSCR);
                if (fullScreen != graphics.IsFullScreen)
                {
                    graphics.IsFullScreen = fullScreen;
                    Game1.configScreenApplyPending = true;
                }
            }, videoModeItems(), VideoModes, tr.get(graphics.IsFullScreen ? LangPhrase.CONFIG_VID_FULLSCR : LangPhrase.CONFIG_VID_WINDOW));
            set.add(videoMode);
            set.add(new ItemListMenuOption(LangPhrase.CONFIG_RESOLUTION, set, v =>
            {
                string[] size = v.Split('x');
                int width = int.Parse(size[0]), height = int.Parse(size[1]);
                if (width != graphics.PreferredBackBufferWidth || height != graphics.PreferredBackBufferHeight)
                {
                    graphics.PreferredBackBufferWidth = width;
                    graphics.PreferredBackBufferHeight = height;
                    Game1.configScreenApplyPending = true;
                }
            }, Resolutions.ToList(), null, graphics.PreferredBackBufferWidth + "x" + graphics.PreferredBackBufferHeight));
            List<string> volumes = Enumerable.Range(0, 11).Select(i => i.ToString()).ToList();
            set.add(new ItemListMenuOption(LangPhrase.CONFIG_EFFECTS_VOL, set, v => GameVariables.AudioEffectsVolume = int.Parse(v) / 10f, volumes, null, "10"));
            set.add(new ItemListMenuOption(LangPhrase.CONFIG_MUSIC_VOL, set, v =>
            {
                GameVariables.AudioMusicVolume = int.Parse(v) / 10f;
                SoundMgr.updateMusicVolume();
            }, volumes, null, "10"));

            set.load();
            set.applyAllCallbacks();
            if (Game1.configScreenApplyPending)
            {
                graphics.ApplyChanges();
                Game1.configScreenApplyPending = false;
            }
            return set;
        }
    }
}
