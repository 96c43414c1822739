/*
 * Each test wields an item and makes a flask through the InGame helpers, then calls Use on the
 * flask. It checks three things: the oil state on the held item, the flask's stack, and the last
 * message shown to the player.
 */
using Xunit;

namespace WeaponOils.Tests;

// Using an oil flask coats the held melee weapon; what can't take it refuses and keeps the flask.
public class ApplyTests : InGame
{
    [Fact]
    public void An_oil_coats_the_held_sword_for_its_duration()
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        ItemDrop.ItemData flask = Flask("ember", 2);

        Use(flask);

        Assert.Same(OilDefs.Get("ember"), OilState.Active(sword, out float left));
        // The time left should be the configured minutes times 60 seconds, compared to one decimal
        // place.
        Assert.Equal(Plugin.DurationMinutes.Value * 60f, left, 1);
        // The flask was made with a second argument of 2, so a stack of 1 shows that exactly one
        // flask was used up.
        Assert.Equal(1, flask.m_stack);
        Assert.Equal("Ember oil coats your [item_swordiron]", LastMessage);
    }

    [Theory]
    [InlineData("Bow")]
    [InlineData("StaffFireball")]
    [InlineData("FishingRod")]
    public void What_is_no_melee_weapon_refuses_and_keeps_the_flask(string prefab)
    {
        ItemDrop.ItemData held = Wield(prefab);
        ItemDrop.ItemData flask = Flask("keen");

        Use(flask);

        Assert.False(OilState.HasOil(held));
        // The stack is still 1, so the refused Use consumed nothing.
        Assert.Equal(1, flask.m_stack);
        Assert.Equal("Only a melee weapon or bare hands take an oil", LastMessage);
    }

    [Fact]
    public void An_oiled_weapon_refuses_another_oil_unless_replacing_is_on()
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("ember"));
        ItemDrop.ItemData venom = Flask("venom");

        Use(venom);
        Assert.Equal("This weapon is already oiled", LastMessage);
        Assert.Equal(1, venom.m_stack);

        // The setting is switched on partway through the test. Using the same venom flask a second
        // time then succeeds, and the flask leaves the inventory.
        Plugin.AllowReplace.Value = true;
        Use(venom);
        Assert.Same(OilDefs.Get("venom"), OilState.Active(sword, out _));
        Assert.Equal("Venom oil replaces the oil on your [item_swordiron]", LastMessage);
        Assert.DoesNotContain(venom, Me.GetInventory().GetAllItems());
    }
}
