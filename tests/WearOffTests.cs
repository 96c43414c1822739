/*
 * Sets a one-minute oil duration and waits past it. A wielded sword loses its oil with a single
 * message naming the item, while an unequipped one loses it with no message.
 */
using System.Linq;
using Xunit;

namespace WeaponOils.Tests;

// A coating ends after its time, and the one holding it is told once.
public class WearOffTests : InGame
{
    [Fact]
    public void The_coating_wears_off_and_the_holder_is_told_once()
    {
        Plugin.DurationMinutes.Value = 1f;
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("venom"));
        // At 30 of 60 seconds the oil is still on.
        Wait(30f);
        Assert.True(OilState.HasOil(sword));

        Wait(40f);

        Assert.False(OilState.HasOil(sword));
        Assert.Null(OilState.Active(sword, out _));
        // The message must appear exactly once after 70 seconds.
        Assert.Single(MessageHud.Shown, m => m == "The oil on your [item_swordiron] has worn off");
    }

    [Fact]
    public void A_weapon_put_away_wears_off_in_silence()
    {
        Plugin.DurationMinutes.Value = 1f;
        ItemDrop.ItemData sword = Wield("SwordIron");
        Use(Flask("venom"));
        Me.UnequipItem(sword);

        Wait(70f);

        Assert.Null(OilState.Active(sword, out _));
        Assert.DoesNotContain(MessageHud.Shown, m => m.Contains("worn off"));
    }
}
