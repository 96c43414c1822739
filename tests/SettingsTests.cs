/*
 * Changes settings after loading and reads the press prefab, the base recipes and the chill
 * effect. A cost or station that fails to parse keeps the last value that worked, and a log line
 * records it. Cost writes requirements back in the "name:amount, ..." form the settings use, so
 * they can be compared as text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// Settings changed after loading take effect; a cost or station with a mistake keeps the last good one.
public class SettingsTests : InGame
{
    private static Piece Press => OilPress.Prefab.GetComponent<Piece>();
    private static string Cost(Piece.Requirement[] resources) =>
        string.Join(", ", resources.Select(r => r.m_resItem.name + ":" + r.m_amount));

    [Fact]
    public void Changed_settings_take_effect()
    {
        Plugin.PressCost.Value = "FineWood:12, BronzeNails:30";
        Plugin.PressStation.Value = "forge";
        Plugin.PressMinutes.Value = 5f;
        Plugin.OilsPerBatch.Value = 7;
        Plugin.OilCosts["rime"].Value = "Crystal:2";
        Plugin.ChillSeconds.Value = 9f;
        Plugin.ChillSlow.Value = 0.5f;

        Assert.Equal("FineWood:12, BronzeNails:30", Cost(Press.m_resources));
        Assert.Equal("$piece_forge", Press.m_craftingStation.m_name);
        // Five minutes become 300 seconds.
        Assert.Equal(300f, OilPress.Prefab.GetComponent<Fermenter>().m_fermentationDuration);
        Assert.All(OilPress.Prefab.GetComponent<Fermenter>().m_conversion, c => Assert.Equal(7, c.m_producedItems));
        Assert.Equal("Crystal:2", Cost(BaseRecipe("rime").m_resources));
        var chill = (SE_Frost)ObjectDB.instance.GetStatusEffect(OilChill.Hash);
        Assert.Equal(9f, chill.m_ttl);
        Assert.Equal(0.5f, chill.m_minSpeedFactor, 3);
    }

    [Theory]
    [InlineData("Wood:25, Nothing:3")]
    [InlineData("Wood:x")]
    [InlineData("Wood:0")]
    [InlineData("Wood:5,")]
    public void A_cost_with_a_mistake_keeps_the_last_good_one(string wrong)
    {
        // Good values are set first, so there is a known last good cost to fall back to.
        Plugin.OilCosts["ember"].Value = "Resin:2";
        Plugin.PressCost.Value = "Stone:3";

        // The four wrong forms are an unknown item, an amount that is not a number, an amount of
        // zero and a trailing comma.
        Plugin.OilCosts["ember"].Value = wrong;
        Plugin.PressCost.Value = wrong;

        Assert.Equal("Resin:2", Cost(BaseRecipe("ember").m_resources));
        Assert.Equal("Stone:3", Cost(Press.m_resources));
        Assert.True(Logged("keeps its last good cost"));
    }

    [Fact]
    public void A_station_is_a_station_prefab_or_none()
    {
        // "none" removes the station.
        Plugin.PressStation.Value = "none";
        Assert.Null(Press.m_craftingStation);

        Plugin.PressStation.Value = "piece_stonecutter";
        // "Wood" is an item rather than a station, so the stonecutter stays and a log line names
        // the rejected value.
        Plugin.PressStation.Value = "Wood";
        Assert.Equal("$piece_stonecutter", Press.m_craftingStation.m_name);
        Assert.True(Logged("No crafting station called \"Wood\""));
    }
}
