// Stand-in for the Lean Localization add-on: phrases by language, and a component that writes
// its phrase into its object's Text.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lean.Localization
{
    public class LeanLocalization : MonoBehaviour
    {
        static readonly Dictionary<string, Dictionary<string, string>> phrases = new Dictionary<string, Dictionary<string, string>>();

        public static string CurrentLanguage = "English";
        public static string DefaultLanguage = "English";

        /// <summary>
        /// Adds or replaces the text of a phrase in a language.
        /// </summary>
        public static void AddPhrase(string language, string phraseName, string text)
        {
            if (!phrases.ContainsKey(language))
            {
                phrases[language] = new Dictionary<string, string>();
            }
            phrases[language][phraseName] = text;
        }

        /// <summary>
        /// The phrase in the current language, else in the default language, else null.
        /// </summary>
        public static string GetTranslationText(string phraseName)
        {
            foreach (string language in new[] { CurrentLanguage, DefaultLanguage })
            {
                Dictionary<string, string> texts;
                string text;
                if (phrases.TryGetValue(language, out texts) && texts.TryGetValue(phraseName, out text))
                {
                    return text;
                }
            }
            return null;
        }
    }

    public class LeanLocalizedText : MonoBehaviour
    {
        string phraseName;

        public string PhraseName
        {
            get { return phraseName; }
            set
            {
                phraseName = value;
                GetComponent<Text>().text = LeanLocalization.GetTranslationText(value);
            }
        }
    }
}
