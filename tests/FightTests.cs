/*
 * Fights spawned creatures with a wielded iron sword and checks what each oil changes: stamina and
 * durability per swing, the stagger, variant and healing of the last hit, block power, and a chill
 * that slows ordinary creatures. Each test wields, oils through Oil, swings with StartAttack, then
 * reads the result from the creature or from the player.
 */
using UnityEngine;
using Xunit;

namespace WeaponOils.Tests;

// What an oil does in a fight.
public class FightTests : InGame
{
    private Character Spawn(string creature) =>
        World.Spawn(creature, Me.transform.position + Vector3.forward).GetComponent<Character>();

    /// <summary>
    /// AllowReplace is turned on before every use, so a later oil in the same test can go over an
    /// earlier one on the same weapon.
    /// </summary>
    private void Oil(string id)
    {
        Plugin.AllowReplace.Value = true;
        Use(Flask(id));
    }

    [Fact]
    public void Trollfat_saves_stamina_and_barkhide_gives_wear_back()
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        Spawn("Boar");
        Oil("trollfat");
        Me.SetStamina(100f);
        Me.StartAttack(null, false);
        // From 100 the swing leaves 91, so under trollfat it costs 9 stamina.
        Assert.Equal(91f, Me.GetStamina(), 3);
        Assert.Equal(199f, sword.m_durability, 3);

        Oil("barkhide");
        Me.StartAttack(null, false);
        // The first swing takes the sword to 199 durability; under barkhide the second takes it
        // only to 198.6, a wear of 0.4.
        Assert.Equal(198.6f, sword.m_durability, 3);
    }

    [Fact]
    public void Hits_stagger_heal_and_take_a_variant()
    {
        Wield("SwordIron");
        Character boar = Spawn("Boar");

        Oil("loxfat");
        Me.StartAttack(null, false);
        Assert.Equal(1.5f, boar.m_lastHit.m_staggerMultiplier, 3);
        Assert.Equal(-1, boar.m_lastHit.m_variant);

        Oil("leech");
        Me.SetHealth(50f);
        Me.StartAttack(null, false);
        // Expected health is 50 + 55 × 0.06 = 53.3.
        Assert.Equal(50f + 55f * 0.06f, Me.GetHealth(), 3);

        Oil("storm");
        Me.StartAttack(null, false);
        Assert.Equal(0, boar.m_lastHit.m_variant);
    }

    [Fact]
    public void Guard_raises_block_power_also_through_the_shield()
    {
        ItemDrop.ItemData sword = Wield("SwordIron");
        ItemDrop.ItemData shield = Wield("ShieldWood");
        Assert.Equal(50f, shield.GetBlockPower(1, 0f));

        Oil("royal");
        // The sword's block power of 20 and the shield's 50 are both scaled by 1.4, to 28 and 70;
        // once the shield is unequipped it reads 50 again.
        Assert.Equal(20f * 1.4f, sword.GetBlockPower(1, 0f), 3);
        Assert.Equal(50f * 1.4f, shield.GetBlockPower(1, 0f), 3);

        Me.UnequipItem(shield);
        Assert.Equal(50f, shield.GetBlockPower(1, 0f));
    }

    [Fact]
    public void Rime_chills_and_slows_a_creature_but_not_bosses_or_the_frost_resistant()
    {
        Wield("SwordIron");
        Character boar = Spawn("Boar");
        Character boss = Spawn("Eikthyr");
        Character hatchling = Spawn("Hatchling");
        Oil("rime");

        Me.StartAttack(null, false);

        Assert.True(StatusEffects.Has(boar, OilChill.Hash));
        Assert.Equal(boar.m_speed * (1f - Plugin.ChillSlow.Value), boar.GetSpeed(), 3);
        Assert.NotNull(boar.transform.Find("vfx_Frost(Clone)"));
        Assert.False(StatusEffects.Has(boss, OilChill.Hash));
        Assert.False(StatusEffects.Has(hatchling, OilChill.Hash));

        Wait(Plugin.ChillSeconds.Value / 2f, 0.1f);
        // Half the chill time in, the speed must be more than 0.1 above the fully slowed value; a
        // further full chill time must remove the effect.
        Assert.True(boar.GetSpeed() > boar.m_speed * (1f - Plugin.ChillSlow.Value) + 0.1f, "the slow fades");
        Wait(Plugin.ChillSeconds.Value, 0.1f);
        Assert.False(StatusEffects.Has(boar, OilChill.Hash));
    }
}
