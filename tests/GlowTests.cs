/*
 * Checks the particle glow and light on oiled items: a held sword for the local player and for
 * another player whose oil is set only in the ZDO, a sword on the back, a dropped item, and a run
 * with no graphics device.
 */
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// Oiled items glow in the oil's colour, yours and other players'; the setting turns it off.
public class GlowTests : InGame
{
    private static Transform Held(Player player) =>
        player.GetComponent<VisEquipment>().m_rightHand.Find("attach(Clone)");

    [Fact]
    public void An_oiled_sword_glows_in_the_oils_colour_for_everyone_until_turned_off()
    {
        Wield("SwordIron");
        Use(Flask("venom"));
        Player other = World.SpawnOtherPlayer(Vector3.right * 3f);
        ZDO zdo = other.GetComponent<ZNetView>().GetZDO();
        zdo.Set("RightItem", "SwordIron".GetStableHashCode());
        zdo.Set("WeaponOils.glow.rh", "rime");
        Wait(1f, 0.1f);

        // The local sword carries venom and the other player's carries rime, so each glow must
        // follow its own oil.
        foreach (var (player, oil) in new[] { (Me, "venom"), (other, "rime") })
        {
            Transform sword = Held(player);
            ParticleSystem particles = sword.Find("melvorio_oilglow").GetComponent<ParticleSystem>();
            Light light = sword.Find("melvorio_oillight").GetComponent<Light>();
            Assert.True(particles.isPlaying);
            Assert.True(light.enabled);
            Color colour = OilItems.ColourOf(OilDefs.Get(oil));
            // Comparing green over red checks the hue and allows the light's colour to be scaled
            // by any common factor.
            Assert.Equal(colour.g / colour.r, light.color.g / light.color.r, 3);
        }

        Plugin.ShowEffect.Value = false;
        Wait(1f, 0.1f);
        Assert.False(Held(Me).Find("melvorio_oilglow").GetComponent<ParticleSystem>().isPlaying);
        Assert.False(Held(other).Find("melvorio_oillight").GetComponent<Light>().enabled);
    }

    [Fact]
    public void An_oiled_sword_on_the_back_glows()
    {
        Wield("SwordIron");
        Use(Flask("leech"));
        // Hiding the hand items puts the sword on the back, under m_backMelee.
        Me.HideHandItems();
        Wait(1f, 0.1f);

        Transform back = Me.GetComponent<VisEquipment>().m_backMelee.Find("attach(Clone)");
        Assert.True(back.Find("melvorio_oilglow").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void An_oiled_item_on_the_ground_glows()
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("storm"));
        Me.UnequipItem(sword);
        // The sword leaves the inventory before being dropped, so the glow is found on the lying
        // ItemDrop.
        Me.GetInventory().RemoveItem(sword);
        ItemDrop drop = ItemDrop.DropItem(sword, 1, Me.transform.position + Vector3.forward, Quaternion.identity);
        Wait(1f, 0.1f);

        Assert.True(drop.transform.Find("melvorio_oilglow").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void Without_graphics_as_on_a_server_nothing_glows_or_sounds()
    {
        SystemInfo.SetGraphicsDevice(UnityEngine.Rendering.GraphicsDeviceType.Null);
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("ember"));
        Wait(2f, 0.1f);

        // The oil is still recorded on the sword, but no glow object and no ZSFX are created at
        // all.
        Assert.True(OilState.HasOil(sword));
        Assert.Null(Held(Me).Find("melvorio_oilglow"));
        Assert.Empty(Object.FindObjectsOfType<ZSFX>());
    }
}
