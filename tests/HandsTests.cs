/*
 * Oils a player with nothing in hand, then with a fist weapon. Bare hands hold the oil on the
 * player, used up by the flask, with a message, the palms counter raised, fire damage on a hit and
 * a glow on the hand bone. A fist weapon takes the oil on the item itself.
 */
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// An oil used with nothing held coats the hands, kept on the player; fists are weapons of their own.
public class HandsTests : InGame
{
    [Fact]
    public void Bare_hands_take_the_oil_hit_with_it_glow_and_wear_it_off()
    {
        // Two minutes, so the Wait(120f) below runs the coating out.
        Plugin.DurationMinutes.Value = 2f;
        Character boar = World.Spawn("Boar", Vector3.forward).GetComponent<Character>();
        ItemDrop.ItemData flask = Flask("ember");
        int palms = Me.GetComponent<ZNetView>().GetZDO().GetInt("WeaponOils.palms");

        Use(flask);

        Assert.Same(OilDefs.Get("ember"), OilHands.Active(Me, out _));
        Assert.DoesNotContain(flask, Me.GetInventory().GetAllItems());
        Assert.Equal("Ember oil coats your hands", LastMessage);
        Assert.True(Me.GetComponent<ZNetView>().GetZDO().GetInt("WeaponOils.palms") > palms, "the counter others watch went up");
        Me.StartAttack(null, false);
        // The hit on the boar carries 10 × 0.2 = 2 fire damage.
        Assert.Equal(10f * 0.2f, boar.m_lastHit.m_damage.m_fire, 3);

        Wait(1f, 0.1f);
        Transform hand = Me.GetComponentInChildren<Animator>().GetBoneTransform(HumanBodyBones.LeftHand);
        Assert.True(hand.Find("melvorio_oilglow").GetComponent<ParticleSystem>().isPlaying);

        Wait(120f);
        Assert.Null(OilHands.Active(Me, out _));
        // The glow object stays on the hand bone but stops playing once the coating is gone.
        Assert.False(hand.Find("melvorio_oilglow").GetComponent<ParticleSystem>().isPlaying);
    }

    [Fact]
    public void A_fist_weapon_takes_the_oil_itself_with_the_palms_gesture()
    {
        ItemDrop.ItemData claws = Wield("FistFenrirClaw");
        int palms = Me.GetComponent<ZNetView>().GetZDO().GetInt("WeaponOils.palms");

        Use(Flask("venom"));

        Assert.Same(OilDefs.Get("venom"), OilState.Active(claws, out _));
        // The oil is on the claws, and the hands stay empty.
        Assert.Null(OilHands.Active(Me, out _));
        Assert.True(Me.GetComponent<ZNetView>().GetZDO().GetInt("WeaponOils.palms") > palms, "the counter others watch went up");
    }
}
