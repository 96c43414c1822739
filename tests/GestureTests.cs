/*
 * Checks the oiling gesture through the left hand's IK weight, locally and on a spawned second
 * player, and the swing sound found by its name. The other player's gesture is driven only by
 * writing to its ZDO, as a remote client would.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// The hands coat the weapon (IK), other players see it through the ZDO counter, the sound
// plays at the end of the lift.
public class GestureTests : InGame
{
    private static float Reach(Player player) =>
        player.GetComponentInChildren<Animator>().GetIKPositionWeight(AvatarIKGoal.LeftHand);

    private static ZSFX Sound() =>
        Object.FindObjectsOfType<ZSFX>().SingleOrDefault(s => s.name.StartsWith("sfx_torch_swing"));

    [Fact]
    public void Applying_moves_the_hands_here_and_on_other_screens_and_plays_the_sound()
    {
        Wield("SwordIron");
        Player other = World.SpawnOtherPlayer(Vector3.right * 3f);
        ZDO zdo = other.GetComponent<ZNetView>().GetZDO();
        zdo.Set("RightItem", "SwordIron".GetStableHashCode());
        Wait(0.5f, 0.05f);
        int before = Me.GetComponent<ZNetView>().GetZDO().GetInt("WeaponOils.oiling");

        Use(Flask("ember"));
        // Writing the counter on the other player's ZDO stands for that player starting a gesture.
        zdo.Set("WeaponOils.oiling", 1);
        Wait(0.3f, 0.05f);
        // At 0.3 seconds there is no sound yet; by 0.8 it plays, at volume 0.5 and pitch 1.3.
        Assert.Null(Sound());
        Wait(0.5f, 0.05f);

        Assert.Equal(1f, Reach(Me));
        Assert.True(Reach(other) > 0.5f);
        Assert.True(Me.GetComponent<ZNetView>().GetZDO().GetInt("WeaponOils.oiling") > before, "the counter others watch went up");
        ZSFX sound = Sound();
        Assert.True(sound.m_playing);
        Assert.Equal(0.5f, sound.m_maxVol, 3);
        Assert.Equal(1.3f, sound.m_maxPitch, 3);

        Wait(3f, 0.05f);
        Assert.Equal(0f, Reach(Me));
    }

    [Fact]
    public void Bare_hands_and_fists_get_the_palms_and_the_setting_stops_the_gesture()
    {
        Wield("FistFenrirClaw");
        ZDO zdo = Me.GetComponent<ZNetView>().GetZDO();
        int before = zdo.GetInt("WeaponOils.palms");
        Use(Flask("ember"));
        Wait(0.8f, 0.05f);
        Animator animator = Me.GetComponentInChildren<Animator>();
        Vector3 chest = animator.GetBoneTransform(HumanBodyBones.Chest).position;
        Assert.True(Reach(Me) > 0.9f);
        // The left hand sits 0.12 units from the chest along world x, to two decimals.
        Assert.Equal(-0.12f, (animator.GetIKPosition(AvatarIKGoal.LeftHand) - chest).x, 2);
        Assert.True(zdo.GetInt("WeaponOils.palms") > before, "the counter others watch went up");

        // The wait lets the first gesture end, so a zero reach afterwards comes from the
        // turned-off setting alone.
        Wait(3f, 0.05f);
        Plugin.ApplyAnimation.Value = false;
        Plugin.AllowReplace.Value = true;
        Use(Flask("keen"));
        Wait(0.8f, 0.05f);
        Assert.Equal(0f, Reach(Me));
    }
}
