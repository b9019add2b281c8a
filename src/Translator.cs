namespace RoboCritters
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;

    internal class Language
    {
        private string langCode;
        private string name;
        private string nameInOwnLanguage;

        public Language(string langCode, string name, string nameInOwnLanguage)
        {
            this.langCode = langCode;
            this.name = name;
            this.nameInOwnLanguage = nameInOwnLanguage;
        }

        public string LangCode
        {
            get
            {
                return this.langCode;
            }
            set
            {
                this.langCode = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public string NameInOwnLanguage
        {
            get
            {
                return this.nameInOwnLanguage;
            }
            set
            {
                this.nameInOwnLanguage = value;
            }
        }
    }

    /// <summary>
    /// Single shared instance. Phrases come from a flat JSON dictionary whose keys look like
    /// "Name:code", for example "Title:de".
    /// </summary>
    internal class Translator
    {
        private Language currentLang;
        private Dictionary<string, string> phrases;
        private Language[] langs = new Language[] { 
            new Language("bg", "Bulgarian", "Български"), new Language("cs", "Czech", "Čeština"), new Language("da", "Danish", "Dansk"), new Language("nl", "Dutch", "Nederlands"), new Language("en", "English", "English"), new Language("fi", "Finnish", "Suomalainen"), new Language("fr", "French", "Français"), new Language("de", "German", "Deutsche"), new Language("el", "Greek", "Ελληνικά"), new Language("hu", "Hungarian", "Magyar"), 
            new Language("it", "Italian", "Italiano"), new Language("no", "Norwegian", "Norsk"), new Language("pl", "Polish", "Polskie"), new Language("pt", "Portuguese", "Português"), new Language("pt-BR", "Portuguese-Brazil", "Portugues-brasil"), new Language("ro", "Romanian", "Română"), new Language("ru", "Russian", "Русский"), new Language("es", "Spanish", "Español"), new Language("sv", "Swedish", "Svenska"), new Language("tr", "Turkish", "Türk"), 
            new Language("uk", "Ukrainian", "Українська")
         };
        private static object locker = new object();
        public static Translator theTranslator = new Translator();

        /// <summary>
        /// The language is set before loading, so get() always has a current language. A missing or
        /// malformed file makes the type initializer fail.
        /// </summary>
        private Translator()
        {
            this.setLangByLocalName("English");
            string str = File.ReadAllText("Content/translations.json");
            this.phrases = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(str);
        }

        /// <summary>
        /// A missing key is returned unchanged, so untranslated text shows up as "Phrase:code"
        /// rather than failing.
        /// </summary>
        public string get(LangPhrase phrase)
        {
            string str = phrase.ToString() + ":" + this.getCurLang().LangCode;
            if (this.phrases.ContainsKey(str))
            {
                return this.phrases[str];
            }
            return str;
        }

        public string get(string name, int index)
        {
            // Keys for numbered phrases look like "name_2:fr".
            string str = name + "_" + index + ":" + this.getCurLang().LangCode;
            if (this.phrases.ContainsKey(str))
            {
                return this.phrases[str];
            }
            return str;
        }

        public string get(string key)
        {
            key = key + ":" + this.getCurLang().LangCode;
            if (this.phrases.ContainsKey(key))
            {
                return this.phrases[key];
            }
            return key;
        }

        /// <summary>
        /// Every name_0 to name_(count-1) must exist in LangPhrase, or Enum.Parse throws
        /// ArgumentException.
        /// </summary>
        public LangPhrase[] getNumericalEnumSet(string name, int count)
        {
            LangPhrase[] phraseArray = new LangPhrase[count];
            for (int i = 0; i < count; i++)
            {
                string str = name + "_" + i.ToString();
                LangPhrase phrase = (LangPhrase)Enum.Parse(typeof(LangPhrase), str);
                phraseArray[i] = phrase;
            }
            return phraseArray;
        }

        public void setLangByLocalName(string localName)
        {
            // Matches on NameInOwnLanguage; First throws InvalidOperationException when nothing
            // matches.
            Language language = this.langs.Where<Language>(delegate(Language item) {
                return item.NameInOwnLanguage == localName;
            }).Select<Language, Language>(delegate(Language item) {
                return item;
            }).First<Language>();
            this.currentLang = language;
        }

        public void setLangByName(string name)
        {
            // Matches on the English name, such as "German".
            Language language = this.langs.Where<Language>(delegate(Language item) {
                return item.Name == name;
            }).Select<Language, Language>(delegate(Language item) {
                return item;
            }).First<Language>();
            this.currentLang = language;
        }

        public void setLangByCode(string code)
        {
            // Codes must match exactly, with the same case, such as "pt-BR".
            Language language = this.langs.Where<Language>(delegate(Language item) {
                return item.LangCode == code;
            }).Select<Language, Language>(delegate(Language item) {
                return item;
            }).First<Language>();
            this.currentLang = language;
        }

        public Language getCurLang()
        {
            return this.currentLang;
        }

        /// <summary>
        /// Entries follow the order of langs, and each one can be passed to setLangByLocalName.
        /// </summary>
        public string[] getLanguageList()
        {
            return this.langs.Select<Language, string>(delegate(Language item) {
                return item.NameInOwnLanguage;
            }).ToArray<string>();
        }
    }
}
