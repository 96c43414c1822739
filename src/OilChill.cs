using System;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Melvorio.Shared;

namespace WeaponOils;

// The chill oil slows its victim through a status effect made at run time.
internal static class OilChill
{
    public const string Name = "melvorio_weaponoils_chill";
    public static readonly int Hash = Name.GetStableHashCode();

    private static SE_Chill _effect;

    public static void Make()
    {
        _effect = StatusEffects.Create<SE_Chill>(Name, "$melvorio_weaponoils_chilled");
        ApplySettings();
    }

    public static void ApplySettings()
    {
        // Settings read before the effect is made are picked up when Make calls this.
        if (_effect == null)
        {
            return;
        }
        _effect.m_ttl = Plugin.ChillSeconds.Value;
        // A ChillSlow of 0.3 leaves the victim at 70% speed.
        _effect.m_minSpeedFactor = 1f - Plugin.ChillSlow.Value;
    }

    public static void Forget() => _effect = null;

    // Bosses, the dead and those that resist frost are not chilled.
    public static void Hit(Character target)
    {
        if (target == null || target.IsBoss() || target.IsDead())
        {
            return;
        }
        // Only frost resistance blocks the chill; weak or normal frost lets it through.
        HitData.DamageModifier r = target.GetDamageModifiers().m_frost;
        if (r == HitData.DamageModifier.Immune || r == HitData.DamageModifier.Resistant
            || r == HitData.DamageModifier.VeryResistant || r == HitData.DamageModifier.SlightlyResistant)
        {
            return;
        }
        // The effect is looked up by its stable hash, so it must already be registered by the
        // patches below.
        StatusEffects.Apply(target, Hash, true);
    }

    private static void Guarded()
    {
        // A failed registration is logged and the game carries on without the chill.
        try { StatusEffects.Register(); }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Registering the chill effect failed: " + ex);
        }
    }

    // The effect has to be in place before the first world is read and
    // before the first client connects, so every place the game rebuilds
    // its list of status effects gets it back.
    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    private static class ObjectDB_Awake
    {
        private static void Postfix() => Guarded();
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    private static class ObjectDB_CopyOtherDB
    {
        private static void Postfix() => Guarded();
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    private static class ZNetScene_Awake
    {
        private static void Postfix() => Guarded();
    }
}

// Frost whose slow is set from the settings.
internal sealed class SE_Chill : SE_Frost
{
    // An effect added outside the game's own data has no effect prefabs, so
    // the frost look is taken from the game instead.
    public override void Setup(Character character)
    {
        EnsureEffects();
        base.Setup(character);
    }

    private void EnsureEffects()
    {
        // Effects already set are kept, so this does the lookup only once per effect instance that
        // lacks them.
        if (m_startEffects != null && m_startEffects.m_effectPrefabs != null
            && m_startEffects.m_effectPrefabs.Length > 0)
        {
            return;
        }
        ZNetScene scene = ZNetScene.instance;
        if (scene == null)
        {
            return;
        }
        var list = new System.Collections.Generic.List<EffectList.EffectData>();
        foreach (string name in new[] { "vfx_Frost", "sfx_Frost_Start" })
        {
            GameObject prefab = scene.GetPrefab(name);
            // A prefab missing from the scene is skipped; with both missing the start effects are
            // an empty list.
            if (prefab == null)
            {
                continue;
            }
            list.Add(new EffectList.EffectData
            {
                m_prefab = prefab,
                m_enabled = true,
                m_attach = true,
                m_follow = true,
                m_scale = true
            });
        }
        m_startEffects = new EffectList { m_effectPrefabs = list.ToArray() };
    }
}
