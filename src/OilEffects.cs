using HarmonyLib;
using UnityEngine;

namespace WeaponOils;

// The effects an oil on the held weapon has while it is used: some scale a
// number the game asks for, others are dealt with around an attack or a hit.
internal static class OilEffects
{
    private static float Amount(ItemDrop.ItemData weapon, OilEffect effect)
    {
        if (weapon == null)
        {
            return 0f;
        }
        OilDef oil = OilState.Active(weapon, out _);
        // Every amount is multiplied by the strength setting, so scale 2 doubles all effects, and
        // clamps elsewhere cap the shares at 1.
        return oil == null ? 0f : oil.AmountOf(effect) * Plugin.StrengthScale.Value;
    }

    // The oil eases the stamina a swing costs.
    [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
    private static class Attack_GetAttackStamina
    {
        private static void Postfix(Attack __instance, ref float __result)
        {
            float less = Amount(__instance.GetWeapon(), OilEffect.StaminaSaving);
            if (less > 0f)
            {
                // Trollfat at 0.25 makes a 20-stamina swing cost 15.
                __result *= 1f - Mathf.Clamp01(less);
            }
        }
    }

    // The durability an attack costs is measured around it, and the oil
    // gives back its share of the loss.
    private static class Wear
    {
        internal static void Before(Attack attack, out float durability)
        {
            // With no weapon the start value is 0, and After then returns before comparing.
            durability = attack.GetWeapon() != null ? attack.GetWeapon().m_durability : 0f;
        }

        internal static void After(Attack attack, float before)
        {
            ItemDrop.ItemData weapon = attack.GetWeapon();
            if (weapon == null)
            {
                return;
            }
            // Only a loss is refunded: with 100 before, 98 after and a save of 0.6, 1.2 is
            // returned.
            float lost = before - weapon.m_durability;
            float save = Amount(weapon, OilEffect.Durability);
            if (lost > 0f && save > 0f)
            {
                weapon.m_durability += lost * Mathf.Clamp01(save);
            }
        }
    }

    // Melee swings.
    [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
    private static class Attack_DoMeleeAttack
    {
        private static void Prefix(Attack __instance, out float __state)
            => Wear.Before(__instance, out __state);
        private static void Postfix(Attack __instance, float __state)
            => Wear.After(__instance, __state);
    }

    // Area attacks.
    [HarmonyPatch(typeof(Attack), "DoAreaAttack")]
    private static class Attack_DoAreaAttack
    {
        private static void Prefix(Attack __instance, out float __state)
            => Wear.Before(__instance, out __state);
        private static void Postfix(Attack __instance, float __state)
            => Wear.After(__instance, __state);
    }

    // What the local player's oiled weapon adds to a melee hit on another
    // character: the stagger, the chill, the elemental side effects and the
    // heal.
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    private static class Character_Damage
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            Player player = Player.m_localPlayer;
            // Only the local player's own melee hits count; ranged hits and hits from others get
            // nothing.
            if (player == null || hit == null || hit.m_ranged
                || hit.m_hitType != HitData.HitType.PlayerHit)
            {
                return;
            }
            if (__instance == null || __instance == player
                || hit.m_attacker != player.GetZDOID())
            {
                return;
            }
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();

            float stagger = Amount(weapon, OilEffect.Stagger);
            if (stagger > 0f)
            {
                // Loxfat at 0.5 makes the hit stagger 1.5 times as hard.
                hit.m_staggerMultiplier *= 1f + stagger;
            }
            if (Amount(weapon, OilEffect.Frost) > 0f)
            {
                OilChill.Hit(__instance);
            }
            if (hit.m_variant < 0 && (Amount(weapon, OilEffect.Fire) > 0f
                || Amount(weapon, OilEffect.Lightning) > 0f))
            {
                // An unset variant is given the first one.
                hit.m_variant = 0;
            }
            float steal = Amount(weapon, OilEffect.LifeSteal);
            // Hitting a tamed creature never heals.
            if (steal > 0f && !__instance.IsTamed())
            {
                // The heal is a share of the hit's damage as it comes in.
                float done = hit.GetTotalDamage() * steal;
                // Heals under half a point are dropped, so tiny hits do not spam heal text.
                if (done >= 0.5f)
                {
                    player.Heal(done, showText: true);
                }
            }
        }
    }

    // The guard oil raises block power.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower),
        new[] { typeof(int), typeof(float) })]
    private static class ItemData_GetBlockPower
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            float guard = Amount(__instance, OilEffect.Guard);
            // An equipped shield of the local player takes the guard of the
            // oil on the held weapon.
            Player player = Player.m_localPlayer;
            // The weapon's own guard wins; the shield lends it only when it has none and belongs
            // to the local player and is equipped.
            if (guard <= 0f && player != null && __instance.m_equipped
                && __instance.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
                && player.GetInventory().ContainsItem(__instance))
            {
                guard = Amount(player.GetCurrentWeapon(), OilEffect.Guard);
            }
            if (guard > 0f)
            {
                // Royal at 0.4 turns block power 50 into 70.
                __result *= 1f + guard;
            }
        }
    }
}
