using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RoboCritters.Menu
{
    /// <summary>
    /// One titled option of a MenuOptionSet. The callback gets getCurrentValue() each time the
    /// value is applied.
    /// </summary>
    [System.Serializable()]
    abstract class AbstractMenuOption
    {
        public readonly LangPhrase title;
        protected MenuOptionSet parentMenuSet;
        private System.Action<string> callback;

        protected AbstractMenuOption(LangPhrase title, MenuOptionSet parentMenuSet, System.Action<string> callback)
        {
            this.title = title;
            this.parentMenuSet = parentMenuSet;
            this.callback = callback;
        }

        public string Title
        {
            // Translated on every read, so the title follows a language change without rebuilding
            // the option.
            get { return Translator.theTranslator.get(title); }
        }

        public void doCallback()
        {
            // With no callback, applying the value does nothing.
            if (callback != null)
                callback(getCurrentValue());
        }

        public void draw(SpriteBatch spriteBatch, SpriteFont font, Vector2 pos, MenuOptionDrawStrategy strategy, bool selected)
        {
            // The widest item's size goes to the strategy so the layout stays put while the value
            // changes.
            strategy.draw(spriteBatch, font, pos, Title, getCurrentDrawValue(), getLargestItemDimensions(font), selected);
        }

        public abstract void update(List<PlayerIndex> controllingPlayers);
        public abstract Vector2 getLargestItemDimensions(SpriteFont font);
        public abstract string getCurrentValue();
        public abstract string getSerialisedItemId();
        public abstract bool setItemBySerialisedId(string itemId);
        protected abstract string getCurrentDrawValue();
        public abstract void setSelectedValue(string value);
    }
}
