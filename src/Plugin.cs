/*
 * Sets up the mod when BepInEx loads it and takes it apart again on unload. Awake binds the
 * settings, with the group-agreed ones going through Synced and the local look and sound ones
 * through Config. It then hooks live changes to the code that applies them, patches with Harmony
 * and registers items, the press and status effects. Update drives the per-frame parts each frame.
 * OnDestroy undoes Awake roughly in reverse, and Instance and Synced are cleared last.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Temporary coatings for weapons.
///
/// An oil base matures in an oil press into oils, and an oil on a weapon adds damage for a while (Rime chills what
/// it hits). One oil per weapon at a time, unless replacing is allowed.
/// </summary>
[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// The same id names the plugin, the ServerSettings group and the Harmony instance, so
    /// UnpatchSelf removes only this mod's patches.
    /// </summary>
    public const string Guid = "melvorio.valheim.weaponoils";
    public const string Name = "WeaponOils";
    public const string Version = "1.0.0";

    /// <summary>
    /// Set at the start of Awake and cleared at the end of OnDestroy, so it is null outside the
    /// mod's lifetime.
    /// </summary>
    internal static Plugin Instance;
    internal static BepInEx.Logging.ManualLogSource Log;

    /// <summary>Oil strength, the mods to tune it, and the per-oil costs and kill targets, agreed within a group.</summary>
    internal static HeaveHo.Shared.ServerSettings Synced;

    internal static ConfigEntry<float> DurationMinutes, StrengthScale;
    internal static ConfigEntry<bool> NeedBossKill, AllowReplace;
    internal static ConfigEntry<float> ChillSeconds, ChillSlow;
    internal static ConfigEntry<string> PressCost, PressStation;
    internal static ConfigEntry<float> PressMinutes;
    internal static ConfigEntry<int> OilsPerBatch;
    internal static ConfigEntry<bool> ShowEffect, ApplyAnimation;
    internal static ConfigEntry<float> GlowStrength, AnimationSpeed;
    internal static ConfigEntry<string> OilSound;
    internal static ConfigEntry<float> OilSoundVolume, OilSoundPitch;
    // One per oil: "Wood:25, Stone:10". Made in Awake.
    internal static readonly Dictionary<string, ConfigEntry<string>> OilCosts = new();

    /// <summary>
    /// Created in Awake; null if Awake never got that far, which is why OnDestroy uses ?. on it.
    /// </summary>
    private Harmony _harmony;

    private void Awake()
    {
        Instance = this;
        Log = Logger;
        // Loaded before any setting is bound.
        Melvorio.Shared.Translations.Load(this);
        // Built before any Bind, since every entry in sections 1 to 3 is bound through it.
        Synced = new HeaveHo.Shared.ServerSettings(Guid, Config, Logger);

        // Bind saves the file after each new entry while this is on, so it stays off until every
        // entry exists and the file is written once.
        Config.SaveOnConfigSet = false;

        DurationMinutes = Synced.Bind("1 - Oils", "Duration (minutes)", 20f,
            "How long an oil lasts on a weapon, in world time.", new AcceptableValueRange<float>(1, 120));
        StrengthScale = Synced.Bind("1 - Oils", "Strength scale", 1f,
            "Scales every oil's added damage (1 = as designed, 0.5 = half).", new AcceptableValueRange<float>(0.1f, 3f));
        NeedBossKill = Synced.Bind("1 - Oils", "Boss kill needed", true,
            "An oil's recipe stays hidden until the boss before its biome has fallen. Off: only its ingredients "
            + "limit it.");
        AllowReplace = Synced.Bind("1 - Oils", "Replace an oil already on the weapon", false,
            "Off: a weapon that already has an oil refuses a second one until the first wears off. On: using another "
            + "oil replaces it (the old oil is lost, the new one's time starts afresh).");
        ChillSeconds = Synced.Bind("1 - Oils", "Rime chill (seconds)", 4f,
            "How long what a Rime-oiled weapon hits stays chilled, with the frost effect round it and slowed.",
            new AcceptableValueRange<float>(0.5f, 20f));
        ChillSlow = Synced.Bind("1 - Oils", "Rime slow", 0.35f,
            "How much a chilled creature is slowed at the start (0.35 = 35% slower), fading away over the chill's "
            + "time. Bosses and creatures that resist frost are not slowed.",
            new AcceptableValueRange<float>(0.05f, 0.9f));

        PressCost = Synced.Bind("2 - Oil press", "Cost", "Wood:25, Stone:10, Resin:8, LeatherScraps:4",
            "What an oil press costs to build. Item prefab names and amounts, separated by commas, like "
            + "FineWood:12, BronzeNails:30 (Claude Tools' `prefabs <text>` shows exact names). A cost with a mistake "
            + "in it keeps the last good one.");
        PressStation = Synced.Bind("2 - Oil press", "Station", "piece_workbench",
            "The crafting station that must be near to build it. The crafting station's prefab name (piece_workbench, "
            + "forge, piece_stonecutter, piece_artisanstation, blackforge, piece_magetable), or none.");
        PressMinutes = Synced.Bind("2 - Oil press", "Maturing time (minutes)", 20f,
            "How long an oil base matures in the press before it can be tapped. A press already standing keeps its "
            + "time until its area reloads.", new AcceptableValueRange<float>(1f, 240f));
        OilsPerBatch = Synced.Bind("2 - Oil press", "Oils per base", 4,
            "How many finished oils one oil base makes in the press.", new AcceptableValueRange<int>(1, 12));

        // One entry per oil in OilDefs.All, keyed by oil.Id. The title is Title(oil.Id) + " base
        // cost", so an id "rime" gives the setting "Rime base cost".
        foreach (var oil in OilDefs.All) OilCosts[oil.Id] = Synced.Bind("3 - Oil recipes", Title(oil.Id) + " base cost", oil.BaseCost,
            $"What one {oil.Id} oil base costs at the cauldron (level {oil.CauldronLevel}; {oil.Biome}). "
            + "Item prefab names and amounts, separated by commas, like FineWood:12, BronzeNails:30 (Claude Tools' "
            + "`prefabs <text>` shows exact names). A cost with a mistake in it keeps the last good one.");

        // From here on the settings are bound with Config rather than Synced, so each player keeps
        // their own.
        ShowEffect = Config.Bind("4 - Looks", "Show effect on the weapon", true,
            "Particles and a soft light in the oil's colour on an oiled weapon (yours, and other players' that "
            + "have the mod).");
        GlowStrength = Config.Bind("4 - Looks", "Effect strength", 1f,
            new ConfigDescription("How strong the weapon effect is: the number and size of the particles and the "
            + "brightness of the light (1 = as designed).", new AcceptableValueRange<float>(0.2f, 2f)));
        ApplyAnimation = Config.Bind("4 - Looks", "Application animation", true,
            "Your hands coat the weapon when you apply an oil.");
        AnimationSpeed = Config.Bind("4 - Looks", "Application animation speed", 1f,
            new ConfigDescription("How fast the oiling animation plays (1 = as designed, lower = slower and gentler, "
            + "higher = quicker).", new AcceptableValueRange<float>(0.4f, 2f)));

        // An empty value makes Sound.PlayAt return without playing anything.
        OilSound = Config.Bind("5 - Sounds (for tuning)", "Oiling sound", "sfx_torch_swing",
            new ConfigDescription("The game sound effect played as the left hand starts to slide along the blade "
            + "(Claude Tools: `prefabs sfx_` lists them). Empty: no sound.",
            null, new ConfigurationManagerAttributes { IsAdvanced = true }));
        OilSoundVolume = Config.Bind("5 - Sounds (for tuning)", "Oiling sound volume", 0.5f,
            new ConfigDescription("How loud it is, as a part of the sound's own volume (the game's volume settings "
            + "apply as well).", new AcceptableValueRange<float>(0f, 1f),
            new ConfigurationManagerAttributes { IsAdvanced = true }));
        OilSoundPitch = Config.Bind("5 - Sounds (for tuning)", "Oiling sound pitch", 1.3f,
            new ConfigDescription("Higher or lower than the sound's own pitch (1 = as it is).",
            new AcceptableValueRange<float>(0.5f, 2f), new ConfigurationManagerAttributes { IsAdvanced = true }));

        // Turned back on so later changes, such as ones made in a settings screen, are written
        // straight away.
        Config.SaveOnConfigSet = true;
        Config.Save();

        // The handlers are attached only after every entry is bound and saved, so loading the
        // stored values does not set them off. Cost and station both feed the same ApplyCost.
        PressCost.SettingChanged += (_, _) => OilPress.ApplyCost();
        PressStation.SettingChanged += (_, _) => OilPress.ApplyCost();
        PressMinutes.SettingChanged += (_, _) => OilPress.ApplyDuration();
        OilsPerBatch.SettingChanged += (_, _) => OilPress.AddConversions();
        // Every oil's cost entry triggers one ApplyCosts for all oils, not just the oil that
        // changed.
        foreach (var cost in OilCosts.Values) cost.SettingChanged += (_, _) => OilItems.ApplyCosts();
        ChillSeconds.SettingChanged += (_, _) => OilChill.ApplySettings();
        ChillSlow.SettingChanged += (_, _) => OilChill.ApplySettings();

        // Made before patching and registering.
        OilChill.Make();

        _harmony = new Harmony(Guid);
        _harmony.PatchAll(typeof(Plugin).Assembly);
        // ZNetScene.instance and ObjectDB.instance are passed as they stand and may be null when
        // the mod loads before the game's scene exists.
        OilItems.Register(ZNetScene.instance, ObjectDB.instance);
        if (ZNetScene.instance != null)
        {
            // Done only when a scene already exists. The lookup searches the bases, then the oils,
            // for a registered prefab with the given name and yields null when there is none.
            ItemReload.Repoint(name =>
                OilItems.Bases.Values.Concat(OilItems.Oils.Values).FirstOrDefault(o => o.name == name));
        }
        OilPress.Register(ZNetScene.instance);
        StatusEffects.Register();

        Logger.LogInfo($"{Name} {Version} loaded");
    }

    /// <summary>
    /// Upper-cases only the first character, so "rime" becomes "Rime". The id must not be empty,
    /// because id[0] throws on an empty string.
    /// </summary>
    private static string Title(string id) => char.ToUpperInvariant(id[0]) + id.Substring(1);

    private void Update()
    {
        // Synced is null once OnDestroy has run, hence the ?. here.
        Synced?.Update();
        OilApply.Update();
        OilHands.Update();
        OilAnimation.Update();
    }

    private void OnDestroy()
    {
        // Patches come off first so they cannot run against state that the following calls clear.
        _harmony?.UnpatchSelf();
        OilPress.Unload();
        OilPress.Forget();
        Content.RemoveAll(ItemReload.KeepOnUnload);
        OilItems.Forget();
        StatusEffects.Unload();
        OilChill.Forget();
        OilApply.Reset();
        OilAnimation.Reset();
        Sound.Reset();
        OilGlow.Forget();
        OilModels.Forget();
        OilMark.Forget();
        OilHands.Forget();
        // Disposed near the end, after the parts that may still read synced values have been
        // reset.
        Synced?.Dispose();
        Melvorio.Shared.Translations.Unload();
        // Cleared last, after every part that might reach Plugin.Instance or Plugin.Synced has
        // been torn down.
        Instance = null;
        Synced = null;
    }
}
