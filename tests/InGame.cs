using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

// The game, the plug-in's settings and Harmony are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WeaponOils.Tests;

/// <summary>
/// The game starts, the loader creates the plug-in before any world (as BepInEx does), then the
/// world comes up and the local player spawns.
/// </summary>
public abstract class InGame : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("weaponoils").FullName;
    protected BaseUnityPlugin Loaded;
    protected Player Me;

    protected InGame(bool world = true)
    {
        Paths.ConfigPath = Dir;
        BepInEx.Logging.Logger.Echo = false;
        BepInEx.Logging.Logger.Lines.Clear();
        MessageHud.Echo = false;
        World.Boot();
        Loaded = Chainloader.Load(typeof(Plugin));
        if (world)
        {
            World.Start();
            Me = World.SpawnPlayer();
            Frames.Run();
        }
    }

    public virtual void Dispose()
    {
        if (Loaded != null) Chainloader.Unload(Loaded);
        Frames.Reset();
        Directory.Delete(Dir, true);
    }

    protected ItemDrop.ItemData Give(string prefab, int amount = 1) => World.Give(Me, prefab, amount);

    protected ItemDrop.ItemData Wield(string prefab)
    {
        ItemDrop.ItemData item = Give(prefab);
        Me.EquipItem(item);
        return item;
    }

    protected ItemDrop.ItemData Flask(string oil, int amount = 1) => Me.GetInventory().AddItem(OilItems.Oils[oil], amount);

    /// <summary>Using an item from the inventory, as the player does.</summary>
    protected void Use(ItemDrop.ItemData item) => Me.UseItem(Me.GetInventory(), item, true);

    /// <summary>The hammer's build menu, where the press is offered.</summary>
    protected static PieceTable HammerTable => ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;

    protected static Recipe BaseRecipe(string id) => ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "melvorio_oilbase_" + id);

    protected static string LastMessage => MessageHud.Shown.LastOrDefault();

    protected static bool Logged(string part) => BepInEx.Logging.Logger.Lines.Any(l => l.Contains(part));

    /// <summary>World time passes in big steps, for waits of minutes.</summary>
    protected static void Wait(float seconds, float step = 0.5f) => Frames.RunFor(seconds, step);
}
