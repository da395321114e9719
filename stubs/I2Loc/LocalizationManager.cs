// Stand-in for the I2 Localization asset: languages and terms from the game's Resources/I2Languages.json; a term with no translation returns the term itself.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static List<string> _languages;
        private static Dictionary<string, List<string>> _terms;
        private static string _current;

        static LocalizationManager()
        {
            Stubs.Engine.ResetHooks += () => _current = null;
        }

        /// <summary>Reads the language source once: {"languages": [...], "terms": {"term": ["text per language"]}}.</summary>
        private static void Load()
        {
            if (_languages != null) return;
            _languages = new List<string>();
            _terms = new Dictionary<string, List<string>>();
            var asset = Resources.Load<TextAsset>("I2Languages");
            if (asset == null) return;
            var obj = JObject.Parse(asset.text);
            foreach (var l in obj["languages"] ?? new JArray()) _languages.Add((string)l);
            if (obj["terms"] is JObject terms)
                foreach (var p in terms.Properties()) _terms[p.Name] = p.Value.ToObject<List<string>>();
        }

        public static string CurrentLanguage
        {
            get
            {
                Load();
                return _current ?? (_languages.Count > 0 ? _languages[0] : "");
            }
            set
            {
                Load();
                if (_languages.Contains(value)) _current = value;
            }
        }

        /// <summary>
        /// skipDisabled is ignored here: every language in the file comes back, whereas I2 leaves
        /// out disabled languages when it is true.
        /// </summary>
        public static List<string> GetAllLanguages(bool skipDisabled = true)
        {
            Load();
            return new List<string>(_languages);
        }

        public static string GetCurrentDeviceLanguage() => Application.systemLanguage.ToString();

        /// <summary>
        /// The RTL arguments are ignored: text comes back as stored, whereas I2 reshapes
        /// right-to-left languages when FixForRTL is set.
        /// </summary>
        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true)
        {
            Load();
            if (Term != null && _terms.TryGetValue(Term, out var texts))
            {
                int i = _languages.IndexOf(CurrentLanguage);
                if (i >= 0 && i < texts.Count && !string.IsNullOrEmpty(texts[i])) return texts[i];
            }
            return Term;
        }
    }

    /// <summary>Shows its term's translation in the Text on the same object.</summary>
    public class Localize : MonoBehaviour
    {
        public string Term { get; private set; }

        public void SetTerm(string primary)
        {
            Term = primary;
            var label = GetComponent<UnityEngine.UI.Text>();
            if (label != null) label.text = LocalizationManager.GetTranslation(primary);
        }
    }
}
