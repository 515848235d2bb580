// Stand-in for SmartLocalization's LanguageManager: loads a language's KEY=text file from Resources/Localization and tells listeners when the language changes.
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager
    {
        static LanguageManager instance;

        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new LanguageManager();
                return instance;
            }
        }

        public static bool HasInstance
        {
            get { return instance != null; }
        }

        public event ChangeLanguageEventHandler OnChangeLanguage;

        Dictionary<string, string> texts = new Dictionary<string, string>();

        // One KEY=text a line; the text is kept verbatim to the end of the line.
        public void ChangeLanguage(string languageCode)
        {
            TextAsset file = Resources.Load("Localization/" + languageCode) as TextAsset;
            if (file == null)
            {
                Debug.LogError("LanguageManager: no language file for " + languageCode);
                return;
            }
            Dictionary<string, string> loaded = new Dictionary<string, string>();
            foreach (string rawLine in file.text.Split('\n'))
            {
                string line = rawLine.TrimEnd('\r');
                int separator = line.IndexOf('=');
                if (separator > 0)
                    loaded[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
            texts = loaded;
            if (OnChangeLanguage != null)
                OnChangeLanguage(this);
        }

        public string GetTextValue(string key)
        {
            string value;
            texts.TryGetValue(key, out value);
            return value;
        }

        public static void Reset()
        {
            instance = null;
        }
    }
}
