// Stand-in for the game's Localization (not rebuilt, plain): "$key" tokens are replaced by the
// selected language's words, and an unknown key answers "[key]". Answers are cached until evicted.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization s_instance;
    public static event Action OnLanguageChange;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    /// <summary>
    /// This cache has no capacity limit: entries stay until EvictAll. A least-recently-used cache,
    /// as its name says, would drop its oldest entry once full.
    /// </summary>
    private readonly LRUCache<string> m_cache = new LRUCache<string>();
    private string m_language = "English";

    public static Localization instance => s_instance;

    /// <summary>The game's own words for the texts this stand-in shows.</summary>
    private static readonly Dictionary<string, string> GameWords = new Dictionary<string, string>
    {
        ["piece_fermenter_fermenting"] = "Fermenting",
        ["piece_fermenter_ready"] = "Ready",
        ["piece_container_empty"] = "Empty",
        ["piece_fermenter"] = "Fermenter",
        ["item_staminause"] = "Stamina",
        ["item_durability"] = "Durability",
        ["item_blockpower"] = "Block armor",
        ["inventory_slash"] = "Slash",
        ["inventory_blunt"] = "Blunt",
        ["inventory_pierce"] = "Pierce",
        ["inventory_fire"] = "Fire",
        ["inventory_frost"] = "Frost",
        ["inventory_poison"] = "Poison",
        ["inventory_lightning"] = "Lightning",
        ["inventory_spirit"] = "Spirit",
        ["inventory_damage"] = "Damage",
        ["inventory_chop"] = "Chop",
        ["inventory_pickaxe"] = "Pickaxe",
    };

    public static void Initialize()
    {
        s_instance = new Localization();
        s_instance.SetLanguage("English");
    }

    public string GetSelectedLanguage() => m_language;

    /// <summary>
    /// Whatever language is named, this stub loads the same fixed English words. The game loads the
    /// named language's own translations.
    /// </summary>
    public void SetLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        foreach (var pair in GameWords) m_translations[pair.Key] = pair.Value;
        m_cache.EvictAll();
        OnLanguageChange?.Invoke();
    }

    private void AddWord(string key, string value) => m_translations[key] = value;

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        if (m_cache.TryGet(text, out string known)) return known;
        string done = Regex.Replace(text, @"\$([\w.]+)", m =>
            m_translations.TryGetValue(m.Groups[1].Value, out string word) ? word : "[" + m.Groups[1].Value + "]");
        m_cache.Put(text, done);
        return done;
    }
}

public class LRUCache<T>
{
    private readonly Dictionary<string, T> m_items = new Dictionary<string, T>();

    public bool TryGet(string key, out T value) => m_items.TryGetValue(key, out value);
    public void Put(string key, T value) => m_items[key] = value;
    public void EvictAll() => m_items.Clear();
}
