using System.Collections.Generic;
using System.Globalization;

namespace RENNONEX.Core.Localization
{
    /// <summary>
    /// The texts of the game per language and key; a key missing in the player's language is
    /// taken from English.
    /// </summary>
    public static class MultiLanguageSupport
    {
        private const string DefaultLanguage = "en";
        private static readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

        public static string Language { get; private set; }

        public static void Initialize()
        {
            texts.Clear();
            Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public static void AddLocalizedString(string language, string key, string text)
        {
            if (!texts.ContainsKey(language))
                texts[language] = new Dictionary<string, string>();
            texts[language][key] = text;
        }

        /// <summary>
        /// The text of the key, or the key itself where no language has it.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            string text;
            if (Lookup(Language, key, out text) || Lookup(DefaultLanguage, key, out text))
                return text;
            return key;
        }

        /// <summary>
        /// The texture asset for the player's language: one registered under the name, else the
        /// given asset.
        /// </summary>
        public static string FormatLocalizedTexture(string assetName, string name)
        {
            string text;
            return Lookup(Language, name, out text) ? text : assetName;
        }

        private static bool Lookup(string language, string key, out string text)
        {
            Dictionary<string, string> table;
            text = null;
            return language != null && texts.TryGetValue(language, out table) && table.TryGetValue(key, out text);
        }
    }
}
