/*
 * Each test wields an iron sword and applies an oil flask. It then reads GetDamage and the static
 * GetTooltip to check the damage the oil adds or raises, and the lines it puts in the tooltip.
 */
using System.Globalization;
using Xunit;

namespace WeaponOils.Tests;

// An oiled weapon's damage and tooltip.
public class DamageTests : InGame
{
    [Fact]
    public void An_oiled_swords_damage_and_tooltip_show_the_oil()
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        Plugin.StrengthScale.Value = 2f;
        Use(Flask("cinder"));

        HitData.DamageTypes damage = sword.GetDamage(1, 0f);
        Assert.Equal(55f, damage.m_slash);
        // With StrengthScale at 2, cinder adds 55 × 0.4 × 2 = 44 fire and the same amount of
        // spirit, while slash stays at 55. Values are compared to three decimals.
        Assert.Equal(55f * 0.4f * 2f, damage.m_fire, 3);
        Assert.Equal(55f * 0.4f * 2f, damage.m_spirit, 3);

        Wait(61f);
        string tooltip = ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f, -1, false);
        Assert.EndsWith("\n<color=orange>Cinder oil</color> (19 min left)", tooltip);
        Assert.Contains("$item_staminause: <color=orange>12</color>", tooltip);
    }

    /// <summary>
    /// In these cases, keen multiplies slash by 1.12, barkhide leaves slash unchanged and adds no
    /// pure damage, and wisp adds 45% of the sword's 55 as pure damage in m_damage.
    /// </summary>
    [Theory]
    [InlineData("keen", 55f * 1.12f, 0f)]
    [InlineData("barkhide", 55f, 0f)]
    [InlineData("wisp", 55f, 55f * 0.45f)]
    public void Each_share_lands_on_its_own_kind(string oil, float slash, float pure)
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask(oil));

        HitData.DamageTypes damage = sword.GetDamage(1, 0f);
        Assert.Equal(slash, damage.m_slash, 3);
        Assert.Equal(pure, damage.m_damage, 3);
    }

    [Fact]
    public void Trollfat_lowers_the_stamina_line()
    {
        // The invariant culture fixes number formatting so the tooltip text can be compared
        // exactly.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("trollfat"));

        string tooltip = ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f, -1, false);
        Assert.Contains("$item_staminause: <color=orange>9</color>", tooltip);
        Assert.Contains("Trollfat oil", tooltip);
    }
}
