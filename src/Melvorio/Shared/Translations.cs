using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Melvorio.Shared
{
    internal static class Translations
    {
        /// <summary>
        /// Keyed by language name without case, so a resource named "english.json" still matches
        /// the game's "English".
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Languages =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private static Dictionary<string, string> _english = new Dictionary<string, string>();
        private static string _overrideDir;
        private static bool _hooked;

        private static readonly MethodInfo AddWord = AccessTools.Method(typeof(Localization), "AddWord");
        private static readonly FieldInfo Cache = AccessTools.Field(typeof(Localization), "m_cache");

        public static readonly string[] Shipped =
        {
            "English", "Russian", "German", "Chinese", "Portuguese_Brazilian",
            "Spanish", "French", "Polish", "Turkish"
        };

        /// <summary>
        /// Read every language file the plugin assembly carries, each one
        /// named for the language it translates.
        /// </summary>
        public static void Load(BaseUnityPlugin plugin)
        {
            // Clearing first lets a second Load() drop languages the assembly no longer carries
            // instead of keeping stale entries.
            Languages.Clear();

            var assembly = plugin.GetType().Assembly;
            const string prefix = "translations/";

            foreach (var resource in assembly.GetManifestResourceNames()
                         .Where(n => n.StartsWith(prefix) && n.EndsWith(".json")))
            {
                using var stream = new StreamReader(assembly.GetManifestResourceStream(resource));
                // "translations/German.json" becomes "German", the name compared with the game's
                // selected language.
                var language = Path.GetFileNameWithoutExtension(resource.Substring(prefix.Length));
                Languages[language] = Parse(stream.ReadToEnd());
            }

            // With no English file the fallback dictionary is empty, and T() then returns the bare
            // key.
            _english = Languages.TryGetValue("English", out var en) ? en : new Dictionary<string, string>();
            _overrideDir = Path.Combine(Paths.ConfigPath, "translations", plugin.Info.Metadata.GUID);

            // Load() may run more than once; the flag keeps Apply from being added to the static
            // event twice.
            if (!_hooked)
            {
                // OnLanguageChange is a static event; Unload() takes the hook back.
                Localization.OnLanguageChange += Apply;
                _hooked = true;
            }

            // Runs once now, because the language may already be chosen before any change event
            // fires.
            Apply();
        }

        /// <summary>
        /// Take back the language-change hook: it is a static event that
        /// outlives the plugin instance.
        /// </summary>
        public static void Unload()
        {
            if (_hooked)
            {
                Localization.OnLanguageChange -= Apply;
                _hooked = false;
            }
        }

        /// <summary>Localized text for a key: the player's game language, the
        /// plugin's English file, or the key itself, in that order.</summary>
        public static string T(string key, params object[] args)
        {
            // Localize("$key") answers "[key]" when nothing matches; take that
            // as a miss and fall back to the plugin's English.
            var text = Localization.instance?.Localize("$" + key);
            // An empty answer counts as a miss too, as when no Localization instance exists yet.
            if (string.IsNullOrEmpty(text) || text == "[" + key + "]")
                text = _english.TryGetValue(key, out var fallback) ? fallback : key;

            if (args == null || args.Length == 0) return text;

            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                // A translation with broken placeholders falls back to the
                // plugin's English.
                return _english.TryGetValue(key, out var shipped) ? SafeFormat(shipped, args) : text;
            }
        }

        private static string SafeFormat(string text, object[] args)
        {
            // If the English text is also malformed, it is returned unformatted instead of
            // throwing.
            try { return string.Format(text, args); }
            catch (FormatException) { return text; }
        }

        private static void Apply()
        {
            var loc = Localization.instance;
            // Before the game builds its Localization, or when AddWord can't be found by
            // reflection, nothing is applied.
            if (loc == null || AddWord == null) return;

            var language = loc.GetSelectedLanguage();

            // English first, the selected language over it.
            var dict = new Dictionary<string, string>(_english);
            if (Languages.TryGetValue(language, out var loaded))
                foreach (var pair in loaded) dict[pair.Key] = pair.Value;

            // Last, so a player's own file wins over ours.
            try
            {
                var overridePath = Path.Combine(_overrideDir, language + ".json");
                if (File.Exists(overridePath))
                    foreach (var pair in Parse(File.ReadAllText(overridePath)))
                        dict[pair.Key] = pair.Value;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Translations: couldn't read the player's {language} file: {e.Message}");
            }

            // Every key in the merged set is pushed, so keys the selected language lacks still
            // show the English text.
            foreach (var pair in dict) AddWord.Invoke(loc, new object[] { pair.Key, pair.Value });

            // The cache may already hold an answer for a key that was
            // translated after its first Localize().
            var cache = Cache?.GetValue(loc);
            cache?.GetType().GetMethod("EvictAll")?.Invoke(cache, null);
        }

        private static Dictionary<string, string> Parse(string json)
        {
            var dict = new Dictionary<string, string>();
            // Only flat string-to-string pairs are read; numbers, nesting and arrays are skipped,
            // and a repeated key keeps its last value.
            foreach (Match m in Regex.Matches(json, @"""((?:[^""\\]|\\.)*)""\s*:\s*""((?:[^""\\]|\\.)*)"""))
                dict[Unescape(m.Groups[1].Value)] = Unescape(m.Groups[2].Value);
            return dict;
        }

        private static string Unescape(string s) => Regex.Replace(s, @"\\(u[0-9a-fA-F]{4}|.)", m =>
        {
            var c = m.Groups[1].Value;
            switch (c[0])
            {
                case 'n': return "\n";
                case 't': return "\t";
                case 'r': return "\r";
                case 'b': return "\b";
                case 'f': return "\f";
                case 'u': return ((char)Convert.ToInt32(c.Substring(1), 16)).ToString();
                default: return c; // \" and \\ come out plain
            }
        });
    }
}
