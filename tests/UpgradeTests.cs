/*
 * Upgrades an oiled iron sword at a level 2 forge through a recipe built in the test. It expects a
 * new item at the same inventory slot, at quality 2, still carrying rime with one minute less of
 * its duration.
 */
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// Upgrading an oiled weapon at a station keeps its oil on the upgraded weapon.
public class UpgradeTests : InGame
{
    [Fact]
    public void The_oil_carries_to_the_upgraded_sword()
    {
        CraftingStation forge = World.Spawn("forge", Me.transform.position + Vector3.right).GetComponent<CraftingStation>();
        forge.m_level = 2;
        Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
        recipe.m_item = ObjectDB.instance.GetItemPrefab("SwordIron").GetComponent<ItemDrop>();
        recipe.m_craftingStation = forge;
        // The recipe asks for 2 iron per level, which is the 2 iron given below.
        recipe.m_resources = new[] { new Piece.Requirement { m_resItem = ObjectDB.instance.GetItemPrefab("Iron").GetComponent<ItemDrop>(), m_amountPerLevel = 2 } };
        ItemDrop.ItemData sword = Wield("SwordIron");
        Give("Iron", 2);
        Use(Flask("rime"));
        // One minute passes before the upgrade, so the oil's remaining time is one minute less.
        Wait(60f);

        InventoryGui.instance.OnCraftPressed(Me, recipe, sword);

        ItemDrop.ItemData upgraded = Me.GetInventory().GetItemAt(sword.m_gridPos.x, sword.m_gridPos.y);
        Assert.NotSame(sword, upgraded);
        Assert.Equal(2, upgraded.m_quality);
        Assert.Same(OilDefs.Get("rime"), OilState.Active(upgraded, out float left));
        // Full duration in seconds less 60, equal after rounding to whole seconds.
        Assert.Equal(Plugin.DurationMinutes.Value * 60f - 60f, left, 0);
    }
}
