using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Reads a cost setting ("Wood:25, Stone:10", item prefab names) into a piece's or a recipe's
/// requirements, and a station setting into its crafting station. A setting with a mistake in it
/// keeps the last good one, with a warning, as the settings' descriptions promise.
/// </summary>
internal static class Costs
{
    public static void Apply(Piece piece, string cost, ManualLogSource log)
    {
        Piece.Requirement[] read = Read(cost, piece.m_name, log);
        if (read != null)
        {
            piece.m_resources = read;
        }
    }

    public static void Apply(Recipe recipe, string cost, ManualLogSource log)
    {
        Piece.Requirement[] read = Read(cost, recipe.name, log);
        if (read != null)
        {
            recipe.m_resources = read;
        }
    }

    /// <summary>"none" builds without a station; any other name must be a crafting station's prefab.</summary>
    public static void ApplyStation(Piece piece, string station, ManualLogSource log)
    {
        string name = (station ?? "").Trim();
        if (name.Equals("none", System.StringComparison.OrdinalIgnoreCase))
        {
            piece.m_craftingStation = null;
            return;
        }
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
        CraftingStation found = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
        if (found == null)
        {
            log.LogWarning($"No crafting station called \"{name}\" for {piece.m_name}: it keeps {Describe(piece.m_craftingStation)}");
            return;
        }
        piece.m_craftingStation = found;
    }

    private static string Describe(CraftingStation station) =>
        station != null ? Utils.GetPrefabName(station.gameObject) : "none";

    /// <summary>The requirements a cost names, or null (after a warning) when any part of it is wrong.</summary>
    private static Piece.Requirement[] Read(string cost, string what, ManualLogSource log)
    {
        var read = new List<Piece.Requirement>();
        foreach (string entry in (cost ?? "").Split(','))
        {
            string[] parts = entry.Split(':');
            ItemDrop item = parts.Length == 2 ? Item(parts[0].Trim()) : null;
            // Amounts are whole and above zero; "Wood:0" or "Wood:x" is a mistake, not a free item.
            if (item == null || !int.TryParse(parts[1].Trim(), out int amount) || amount <= 0)
            {
                log.LogWarning($"The cost \"{cost}\" for {what} has a mistake at \"{entry.Trim()}\": it keeps its last good cost");
                return null;
            }
            read.Add(new Piece.Requirement { m_resItem = item, m_amount = amount, m_amountPerLevel = amount, m_recover = true });
        }
        return read.ToArray();
    }

    /// <summary>ObjectDB first; the scene holds the same items when it wakes before ObjectDB.</summary>
    private static ItemDrop Item(string name)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (prefab == null && ZNetScene.instance != null)
        {
            prefab = ZNetScene.instance.GetPrefab(name);
        }
        return prefab != null ? prefab.GetComponent<ItemDrop>() : null;
    }
}
