/*
 * These tests place a cauldron in front of the player at a chosen station level and give the
 * player exactly the resources listed in an oil's base recipe. They then check whether
 * HaveRequirements accepts that recipe as the station level, the boss global keys and the
 * NeedBossKill setting change, and whether crafting turns the cost into a base.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// One oil base per oil at the cauldron, at the oil's level and cost, hidden until its boss has fallen.
public class BaseTests : InGame
{
    private CraftingStation Cauldron(int level)
    {
        CraftingStation cauldron = World.Spawn("piece_cauldron", Me.transform.position + Vector3.forward).GetComponent<CraftingStation>();
        cauldron.m_level = level;
        return cauldron;
    }

    private void GiveCost(string id)
    {
        foreach (Piece.Requirement req in BaseRecipe(id).m_resources) Give(req.m_resItem.name, req.m_amount);
    }

    [Fact]
    public void A_base_is_made_at_the_cauldron_of_its_level_with_its_cost()
    {
        Recipe rime = BaseRecipe("rime");
        Assert.Equal(3, rime.m_minStationLevel);
        Assert.Equal("FreezeGland:4, Onion:4, Resin:4, Crystal:1",
            string.Join(", ", rime.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount)));
        // Expects 12 distinct recipe objects across all the oil definitions.
        Assert.Equal(12, OilDefs.All.Select(o => BaseRecipe(o.Id)).Distinct().Count());

        ZoneSystem.instance.SetGlobalKey("defeated_bonemass");
        GiveCost("rime");
        CraftingStation cauldron = Cauldron(2);
        // Level 2 is below the recipe's minimum of 3, so the full cost in hand is not enough until
        // the cauldron is raised to 3.
        Assert.False(Me.HaveRequirements(rime, false, 1));
        cauldron.m_level = 3;
        Assert.True(Me.HaveRequirements(rime, false, 1));

        InventoryGui.instance.OnCraftPressed(Me, rime, null);
        // Crafting yields one rime base, and the freeze glands given by GiveCost are all used up.
        Assert.Equal(1, Me.GetInventory().CountItems("$melvorio_oilbase_rime"));
        Assert.Equal(0, Me.GetInventory().CountItems("$item_freezegland"));
    }

    [Fact]
    public void A_gated_base_waits_for_its_boss_unless_the_setting_is_off()
    {
        Cauldron(6);
        GiveCost("venom");
        GiveCost("ember");
        GiveCost("cinder");

        Assert.True(Me.HaveRequirements(BaseRecipe("ember"), false, 1));
        // With the cost of both in hand, ember is available at once. Venom stays unavailable until
        // the defeated_gdking key is set.
        Assert.False(Me.HaveRequirements(BaseRecipe("venom"), false, 1));

        ZoneSystem.instance.SetGlobalKey("defeated_gdking");
        Assert.True(Me.HaveRequirements(BaseRecipe("venom"), false, 1));

        // Cinder is still locked after the gdking key is set, and only turning NeedBossKill off
        // makes it available.
        Assert.False(Me.HaveRequirements(BaseRecipe("cinder"), false, 1));
        Plugin.NeedBossKill.Value = false;
        Assert.True(Me.HaveRequirements(BaseRecipe("cinder"), false, 1));
    }
}
