/*
 * Loads the plug-in with no world and checks its settings file and load log line. It then starts
 * the world with both values of the flag and checks that every oil has its item and its base, made
 * at the cauldron. The press must have 12 conversions and sit in the hammer menu, the chill effect
 * must be registered, and no error or warning may be logged.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// Loading at game start, and registering when the world comes up.
public class LoadTests : InGame
{
    /// <summary>
    /// No world is started by the base class, so registration can be observed when World.Start runs
    /// in the test.
    /// </summary>
    public LoadTests() : base(world: false) { }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Loads_at_game_start_and_registers_once_the_world_is_up(bool sceneFirst)
    {
        string file = Path.Combine(Dir, "melvorio.valheim.weaponoils.cfg");
        string text = File.ReadAllText(file);
        foreach (string section in new[] { "[1 - Oils]", "[2 - Oil press]", "[3 - Oil recipes]", "[4 - Looks]", "[5 - Sounds (for tuning)]" })
            Assert.Contains(section, text);
        Assert.Contains("Strength scale = 1", text);
        Assert.True(Logged("WeaponOils 1.0.0 loaded"));

        World.Start(sceneFirst);

        foreach (OilDef oil in OilDefs.All)
        {
            Assert.NotNull(ObjectDB.instance.GetItemPrefab("melvorio_oil_" + oil.Id));
            Assert.NotNull(ZNetScene.instance.GetPrefab("melvorio_oilbase_" + oil.Id));
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.name == "melvorio_oilbase_" + oil.Id);
            Assert.Equal("$piece_cauldron", recipe.m_craftingStation.m_name);
        }
        GameObject press = ZNetScene.instance.GetPrefab(OilPress.PrefabName);
        // The press carries 12 conversions.
        Assert.Equal(12, press.GetComponent<Fermenter>().m_conversion.Count);
        Assert.Contains(press, HammerTable.m_pieces);
        Assert.Contains(ObjectDB.instance.m_StatusEffects, e => e.name == OilChill.Name);
        Assert.DoesNotContain(BepInEx.Logging.Logger.Lines, l => l.Contains("[Error") || l.Contains("[Warning"));
    }
}
