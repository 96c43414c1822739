/*
 * Unloads the plug-in during a game, waits, and loads a copy of its assembly from a "reloaded"
 * folder. It then checks that a live press component, a running chill, an item's drop prefab and a
 * sword's oil data are bound to the new load, with nothing registered twice.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// Unloading and loading the plug-in again in a running game, as a new build of it.
public class ReloadTests : InGame
{
    [Fact]
    public void A_reload_puts_everything_back_on_the_new_load()
    {
        Plugin.ChillSeconds.Value = 20f;
        GameObject press = World.Spawn(OilPress.PrefabName, Vector3.back * 3f);
        Character boar = World.Spawn("Boar", Vector3.forward).GetComponent<Character>();
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("rime"));
        ItemDrop.ItemData oils = Flask("storm", 3);
        Me.StartAttack(null, false);
        Wait(5f);
        // With a 20-second chill, 5 seconds after the hit about 15 remain.
        float left = StatusEffects.Remaining(boar, OilChill.Hash);

        Chainloader.Unload(Loaded);
        // Cleared so that Dispose does not unload it a second time if the load below fails.
        Loaded = null;
        Assert.Empty(boar.GetSEMan().GetStatusEffects());
        // Ten seconds pass while the plug-in is unloaded.
        Wait(10f);
        // A new build of the plug-in is a new assembly with the same names in it.
        Assembly build = new AssemblyLoadContext("reloaded").LoadFromAssemblyPath(
            Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "reloaded", "WeaponOils.dll"));
        Loaded = Chainloader.Load(build);

        Assert.Same(ZNetScene.instance.GetPrefab("melvorio_oil_storm"), oils.m_dropPrefab);
        // Types are matched by name, because the new assembly's types differ from those this test
        // was built against.
        Assert.Equal(build, press.GetComponents<MonoBehaviour>().Single(c => c.GetType().Name == "PressAnimator").GetType().Assembly);
        StatusEffect chill = boar.GetSEMan().GetStatusEffects().Single();
        Assert.Equal(build, chill.GetType().Assembly);
        // The remaining time must match the value before unloading, within 0.1, so the 10 unloaded
        // seconds do not count.
        Assert.Equal(left, chill.GetRemaningTime(), 1);
        Assert.Equal("rime", sword.m_customData["WeaponOils.oil"]);
        // No item or recipe name may appear twice after the second load.
        Assert.Equal(ObjectDB.instance.m_items.Count, ObjectDB.instance.m_items.Select(i => i.name).Distinct().Count());
        Assert.Equal(ObjectDB.instance.m_recipes.Count, ObjectDB.instance.m_recipes.Select(r => r.name).Distinct().Count());
        Assert.Single(ObjectDB.instance.m_StatusEffects, e => e.name == OilChill.Name);
        Assert.Single(HammerTable.m_pieces,
            p => p.name == OilPress.PrefabName);
    }
}
