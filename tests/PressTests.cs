/*
 * Builds the oil press from the hammer menu beside a workbench, matures a storm base in it, and
 * checks its parts, its moving ram, its output stack and what it refuses. Build gives exactly the
 * listed cost before placing, so the emptied wood count shows the placement paid for it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// The oil press, built from the hammer's table, matures a base into oils.
public class PressTests : InGame
{
    private Fermenter Build()
    {
        // A workbench is spawned one unit to the right before the press is placed.
        World.Spawn("piece_workbench", Me.transform.position + Vector3.right);
        Piece press = HammerTable.GetAvailablePieces().Single(p => p.m_name == OilPress.PieceName);
        foreach (Piece.Requirement req in press.m_resources) Give(req.m_resItem.name, req.m_amount);
        GameObject placed = Me.PlacePiece(press, Me.transform.position + Vector3.forward * 2f, Quaternion.identity);
        Assert.NotNull(placed);
        Assert.Equal(0, Me.GetInventory().CountItems("$item_wood"));
        return placed.GetComponent<Fermenter>();
    }

    [Fact]
    public void A_base_matures_in_the_press_into_oils()
    {
        Fermenter press = Build();
        Transform ram = press.transform.Find("melvorio_visual/melvorio_frame/ram");
        Assert.NotNull(press.transform.Find("melvorio_visual/barrel"));
        Assert.NotNull(press.transform.Find("melvorio_visual/melvorio_spout"));
        Assert.NotNull(ram.Find("plate"));
        Assert.NotNull(press.GetComponent<PressAnimator>());
        Assert.NotNull(OilPress.Prefab.GetComponent<Piece>().m_icon);

        ItemDrop.ItemData @base = Me.GetInventory().AddItem(OilItems.Bases["storm"], 1);
        Assert.True(press.UseItem(Me, @base));
        Assert.Contains("Pressing", press.GetHoverText());
        GameObject effect = Object.FindObjectsOfType<ParticleSystem>().Select(p => p.gameObject)
            .First(g => g.name.StartsWith("vfx_fermenter_add"));
        // The effect played when adding the base is scaled to 0.41.
        Assert.Equal(0.41f, effect.transform.localScale.x, 3);

        // After 600 seconds the ram has moved down; 601 more, 1201 in all, make the press ready to
        // collect.
        Wait(600f);
        Assert.True(ram.localPosition.y < -0.05f, "the ram lowers as the base matures");
        Wait(601f);
        Assert.True(press.Interact(Me, false, false));
        Wait(2f);

        ItemDrop oils = ItemDrop.Lying().Single(d => d.m_itemData.m_shared.m_name == "$melvorio_oil_storm");
        // The dropped stack holds OilsPerBatch oils.
        Assert.Equal(Plugin.OilsPerBatch.Value, oils.m_itemData.m_stack);
        Wait(10f);
        Assert.True(ram.localPosition.y > -0.01f, "the ram rises when the press is done");
    }

    [Fact]
    public void The_press_takes_only_oil_bases()
    {
        Fermenter press = Build();
        Assert.False(press.UseItem(Me, Give("MeadBaseFrostResist")));
        // A mead base and a finished oil are both refused.
        Assert.False(press.UseItem(Me, Flask("storm")));
    }
}
