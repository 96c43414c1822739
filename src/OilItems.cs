using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// The oil bases (cooked at the cauldron, matured in the press) and the oil flasks (used on a
/// weapon), one of each per oil. Both are copies of the game's own items made at run time: the base
/// of the mead base that goes into a fermenter, the flask of a mead bottle, so using a flask reaches
/// Player.ConsumeItem.
/// </summary>
internal static class OilItems
{
    private const string BaseTemplate = "MeadBaseFrostResist";
    private const string FlaskTemplate = "MeadFrostResist";
    private const string Cauldron = "piece_cauldron";
    /// <summary>The tooltip reads an oil's name under this key, with the oil's id after it.</summary>
    private const string OilKey = "$melvorio_oil_";
    private const string BaseKey = "$melvorio_oilbase_";

    internal static readonly Dictionary<string, GameObject> Bases = new();
    internal static readonly Dictionary<string, GameObject> Oils = new();
    private static readonly Dictionary<string, Recipe> Recipes = new();

    // Parked copies never wake, tick or draw, like the game's own prefabs.
    private static GameObject _holder;

    /// <summary>
    /// Either may still be null at game start: then what can be done is done, and the rest when
    /// ObjectDB and the scene wake (the patches below).
    /// </summary>
    public static void Register(ZNetScene scene, ObjectDB db)
    {
        if (Oils.Count == 0)
        {
            Build(scene, db);
        }
        if (Oils.Count == 0)
        {
            return;
        }
        foreach (OilDef def in OilDefs.All)
        {
            Content.AddItem(scene, db, Bases[def.Id]);
            Content.AddItem(scene, db, Oils[def.Id]);
        }
        if (db != null)
        {
            AddRecipes(db, scene != null ? scene : ZNetScene.instance);
        }
        // The press may have been registered before the items existed.
        OilPress.AddConversions();
    }

    private static GameObject Find(ZNetScene scene, ObjectDB db, string name)
    {
        GameObject prefab = scene != null ? scene.GetPrefab(name) : null;
        return prefab != null ? prefab : db != null ? db.GetItemPrefab(name) : null;
    }

    private static void Build(ZNetScene scene, ObjectDB db)
    {
        GameObject baseTemplate = Find(scene, db, BaseTemplate);
        GameObject flaskTemplate = Find(scene, db, FlaskTemplate);
        if (baseTemplate == null || flaskTemplate == null)
        {
            return;
        }

        _holder = new GameObject("WeaponOils_items");
        _holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(_holder);

        // The bottle's own material is the glass, and the items' materials start from it.
        Material basis = MaterialOf(flaskTemplate);
        OilModels.GlassBasis = basis;
        foreach (OilDef def in OilDefs.All)
        {
            Color colour = ColourOf(def);
            GameObject @base = Copy(baseTemplate, "melvorio_oilbase_" + def.Id, BaseKey + def.Id);
            OilModels.Mortar(@base.transform, def, colour, basis, @base.layer);
            Iconise(@base);
            Bases[def.Id] = @base;

            GameObject oil = Copy(flaskTemplate, "melvorio_oil_" + def.Id, OilKey + def.Id);
            OilModels.Bottle(oil.transform, def, colour, basis, oil.layer);
            // The icon is lit brighter than the world: the glow is raised for its render only.
            OilModels.IconGlass(true);
            try
            {
                Iconise(oil);
            }
            finally
            {
                OilModels.IconGlass(false);
            }
            Oils[def.Id] = oil;
        }
    }

    /// <summary>A parked copy of a game item under a new name, with its model taken off.</summary>
    private static GameObject Copy(GameObject template, string name, string key)
    {
        GameObject copy = UnityEngine.Object.Instantiate(template, _holder.transform);
        copy.name = name;
        for (int i = copy.transform.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.DestroyImmediate(copy.transform.GetChild(i).gameObject);
        }
        ItemDrop.ItemData.SharedData shared = copy.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = key;
        shared.m_description = key + "_desc";
        // A flask's use is the oil, not the mead's effect.
        shared.m_consumeStatusEffect = null;
        return copy;
    }

    private static void Iconise(GameObject item)
    {
        Sprite icon = null;
        try { icon = Icon.Make(item); }
        catch (Exception e) { Plugin.Log.LogWarning("Icon for " + item.name + ": " + e.Message); }
        // The game item's icon stays when ours can't be made.
        if (icon != null)
        {
            item.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons = new[] { icon };
        }
    }

    private static Material MaterialOf(GameObject prefab)
    {
        MeshRenderer renderer = prefab.GetComponentInChildren<MeshRenderer>(true);
        return renderer != null ? renderer.sharedMaterial : null;
    }

    /// <summary>One recipe per base at the cauldron, at the level its oil names.</summary>
    private static void AddRecipes(ObjectDB db, ZNetScene scene)
    {
        GameObject cauldron = scene != null ? scene.GetPrefab(Cauldron) : null;
        foreach (OilDef def in OilDefs.All)
        {
            if (!Recipes.TryGetValue(def.Id, out Recipe recipe))
            {
                recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_melvorio_oilbase_" + def.Id;
                recipe.m_item = Bases[def.Id].GetComponent<ItemDrop>();
                recipe.m_amount = 1;
                recipe.m_minStationLevel = def.CauldronLevel;
                Recipes[def.Id] = recipe;
            }
            // The scene may wake after ObjectDB; the station is filled in then.
            if (cauldron != null)
            {
                recipe.m_craftingStation = cauldron.GetComponent<CraftingStation>();
            }
            Content.AddRecipe(db, recipe);
        }
        ApplyCosts();
    }

    public static void ApplyCosts()
    {
        foreach (var pair in Recipes)
        {
            Costs.Apply(pair.Value, Plugin.OilCosts[pair.Key].Value, Plugin.Log);
        }
    }

    /// <summary>The oil a flask holds; null for a base or anything else.</summary>
    public static OilDef OilOf(ItemDrop.ItemData item)
    {
        string name = item?.m_shared?.m_name;
        return name != null && name.StartsWith(OilKey) ? OilDefs.Get(name.Substring(OilKey.Length)) : null;
    }

    /// <summary>The oil whose base a recipe makes.</summary>
    public static OilDef OilOf(Recipe recipe)
    {
        string name = recipe != null && recipe.m_item != null ? recipe.m_item.m_itemData.m_shared.m_name : null;
        return name != null && name.StartsWith(BaseKey) ? OilDefs.Get(name.Substring(BaseKey.Length)) : null;
    }

    /// <summary>Each oil's colour, from what it is made of.</summary>
    public static Color ColourOf(OilDef oil)
    {
        switch (oil.Id)
        {
            case "ember": return new Color(1f, 0.45f, 0.1f);
            case "keen": return new Color(0.7f, 0.72f, 0.75f);
            case "trollfat": return new Color(0.62f, 0.5f, 0.32f);
            case "barkhide": return new Color(0.42f, 0.3f, 0.18f);
            case "venom": return new Color(0.35f, 0.7f, 0.15f);
            case "leech": return new Color(0.55f, 0.05f, 0.08f);
            case "rime": return new Color(0.55f, 0.82f, 1f);
            case "storm": return new Color(0.85f, 0.9f, 0.35f);
            case "loxfat": return new Color(0.85f, 0.6f, 0.25f);
            case "wisp": return new Color(0.75f, 0.9f, 1f);
            case "royal": return new Color(0.95f, 0.8f, 0.3f);
            case "cinder": return new Color(0.9f, 0.25f, 0.05f);
            default: return Color.white;
        }
    }

    /// <summary>Drops every reference, so the next load builds anew.</summary>
    public static void Forget()
    {
        Bases.Clear();
        Oils.Clear();
        Recipes.Clear();
        _holder = null;
    }

    private static void Guarded(ZNetScene scene, ObjectDB db)
    {
        // A failure is logged and the game carries on without the oils.
        try { Register(scene, db); }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Registering the oils failed: " + ex);
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    private static class ObjectDB_Awake
    {
        private static void Postfix(ObjectDB __instance) => Guarded(ZNetScene.instance, __instance);
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    private static class ObjectDB_CopyOtherDB
    {
        private static void Postfix(ObjectDB __instance) => Guarded(ZNetScene.instance, __instance);
    }

    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    private static class ZNetScene_Awake
    {
        private static void Postfix(ZNetScene __instance) => Guarded(__instance, ObjectDB.instance);
    }
}
