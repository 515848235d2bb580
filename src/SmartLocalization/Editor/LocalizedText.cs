using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization.Editor
{
    /// <summary>
    /// This class automatically updates a Text component into a certain localized resource at start and on language change.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class LocalizedText : MonoBehaviour
    {
        /// <summary>
        /// Key of the resource to localize at start and on language change.
        /// </summary>
        public string localizedKey = "INSERT_KEY_HERE";

        private Text textObject = null;

        // Use this for initialization
        void Start()
        {
            // Subscribes and applies the current language at once, so the text is correct before
            // any change event.
            textObject = GetComponent<Text>();

            LanguageManager languageManager = LanguageManager.Instance;

            languageManager.OnChangeLanguage += OnChangeLanguage;
            OnChangeLanguage(languageManager);
        }

        void OnDestroy()
        {
            // Unsubscribes only when a manager exists, so a destroyed text stops receiving
            // language changes.
            if (LanguageManager.HasInstance)
            {
                LanguageManager languageManager = LanguageManager.Instance;

                languageManager.OnChangeLanguage -= OnChangeLanguage;
            }
        }

        /// <summary>
        /// Updates the Text component if the language has been changed in the application or the Text component has been modified.
        /// </summary>
        /// <param name="_languageManager">Language manager instance that has changed the language.</param>
        public void OnChangeLanguage(LanguageManager _languageManager)
        {
            // This public handler may run before Start, so the component is fetched lazily.
            if (textObject == null)
            {
                textObject = GetComponent<Text>();
            }

            textObject.text = LanguageManager.Instance.GetTextValue(localizedKey);
        }
    }
}
