using System;
using System.Collections.Generic;
using UnityEngine;

namespace WeaponOils;

/// <summary>
/// Keeps the items made before a reload working after it. The old prefabs an item still points at
/// are kept through the unload, so the load that follows can find them by name and point the item
/// at the new prefab.
/// </summary>
internal static class ItemReload
{
    /// <summary>
    /// Points every item in the world made from an old prefab at the new prefab of the same name,
    /// keeping the item's own stack, quality and custom data.
    /// </summary>
    public static void Repoint(Func<string, GameObject> find)
    {
        foreach (ItemDrop.ItemData item in InWorld())
        {
            GameObject old = item.m_dropPrefab;
            // A destroyed prefab has no name left to look up; KeepOnUnload keeps the ones in use alive.
            if (old == null)
            {
                continue;
            }
            GameObject fresh = find(old.name);
            ItemDrop drop = fresh != null && fresh != old ? fresh.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                continue;
            }
            item.m_dropPrefab = fresh;
            item.m_shared = drop.m_itemData.m_shared;
        }
    }

    /// <summary>Whether an item in the world still uses the prefab, so unloading must not take it.</summary>
    public static bool KeepOnUnload(GameObject prefab)
    {
        if (prefab == null)
        {
            return false;
        }
        foreach (ItemDrop.ItemData item in InWorld())
        {
            if (item.m_dropPrefab == prefab)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Every player's inventory items, then the items lying on the ground.</summary>
    private static IEnumerable<ItemDrop.ItemData> InWorld()
    {
        foreach (Player player in Player.GetAllPlayers())
        {
            Inventory inventory = player != null ? player.GetInventory() : null;
            if (inventory == null)
            {
                continue;
            }
            foreach (ItemDrop.ItemData item in inventory.GetAllItems())
            {
                if (item != null)
                {
                    yield return item;
                }
            }
        }
        foreach (ItemDrop drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>())
        {
            // A prefab kept active in the scene would name itself; it is not an item in the world.
            if (drop != null && drop.m_itemData != null && drop.m_itemData.m_dropPrefab != drop.gameObject)
            {
                yield return drop.m_itemData;
            }
        }
    }
}
