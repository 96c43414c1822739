using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Puts what the plug-in makes into the game's registries (ObjectDB and the scene) and takes it out
/// again. A second load replaces entries of the same name rather than adding beside them.
/// </summary>
internal static class Content
{
    /// <summary>Private: ObjectDB looks items up by name hash here.</summary>
    private static readonly FieldInfo ItemByHash = AccessTools.Field(typeof(ObjectDB), "m_itemByHash");
    private static readonly FieldInfo NamedPrefabs = AccessTools.Field(typeof(ZNetScene), "m_namedPrefabs");

    private static readonly List<GameObject> Items = new();
    private static readonly List<Recipe> Recipes = new();

    /// <summary>Either registry may still be missing at game start; the other is filled.</summary>
    public static void AddItem(ZNetScene scene, ObjectDB db, GameObject prefab)
    {
        if (!Items.Contains(prefab))
        {
            Items.Add(prefab);
        }
        if (scene != null)
        {
            PieceReload.ReplacePrefab(scene, prefab, null);
        }
        if (db != null)
        {
            db.m_items.RemoveAll(i => i == null || i != prefab && i.name == prefab.name);
            if (!db.m_items.Contains(prefab))
            {
                db.m_items.Add(prefab);
            }
            ((Dictionary<int, GameObject>)ItemByHash.GetValue(db))[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public static void AddRecipe(ObjectDB db, Recipe recipe)
    {
        if (!Recipes.Contains(recipe))
        {
            Recipes.Add(recipe);
        }
        db.m_recipes.RemoveAll(r => r == null || r != recipe && r.name == recipe.name);
        if (!db.m_recipes.Contains(recipe))
        {
            db.m_recipes.Add(recipe);
        }
    }

    /// <summary>
    /// Makes a fermenter turn one `from` into `count` of `to`, replacing a conversion of the same
    /// item. The fermenter has a single maturing time for everything it holds, so `seconds` has no
    /// place to go.
    /// </summary>
    public static void Conversion(GameObject station, GameObject from, GameObject to, float seconds, int count)
    {
        Fermenter fermenter = station.GetComponent<Fermenter>();
        fermenter.m_conversion.RemoveAll(c => c.m_from == null || c.m_from.name == from.name);
        fermenter.m_conversion.Add(new Fermenter.ItemConversion
        {
            m_from = from.GetComponent<ItemDrop>(),
            m_to = to.GetComponent<ItemDrop>(),
            m_producedItems = count
        });
    }

    /// <summary>Takes out everything registered, but the items `keep` wants left in place.</summary>
    public static void RemoveAll(Func<GameObject, bool> keep)
    {
        ObjectDB db = ObjectDB.instance;
        ZNetScene scene = ZNetScene.instance;
        foreach (GameObject prefab in Items)
        {
            if (prefab == null || keep(prefab))
            {
                continue;
            }
            if (db != null)
            {
                db.m_items.Remove(prefab);
                ((Dictionary<int, GameObject>)ItemByHash.GetValue(db)).Remove(prefab.name.GetStableHashCode());
            }
            if (scene != null)
            {
                scene.m_prefabs.Remove(prefab);
                ((Dictionary<int, GameObject>)NamedPrefabs.GetValue(scene)).Remove(prefab.name.GetStableHashCode());
            }
            UnityEngine.Object.Destroy(prefab);
        }
        if (db != null)
        {
            db.m_recipes.RemoveAll(r => Recipes.Contains(r));
        }
        Items.Clear();
        Recipes.Clear();
    }
}
