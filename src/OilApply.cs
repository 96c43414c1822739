using System;
using System.Globalization;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using Melvorio.Shared;

namespace WeaponOils;

// The oil patches, the use of an oil, and the watch over worn weapons.
internal static class OilApply
{
    private static readonly Regex StaminaLine = new Regex(
        @"(\$item_staminause: <color=orange>)([^<]+)(</color>)", RegexOptions.Compiled);

    // What was held in the hands the last time they were looked at.
    private static ItemDrop.ItemData _watched;
    private static float _next;

    // The oil ids last shown to the other players for each slot and the hands.
    private static readonly string[] SentGlow = new string[OilGlow.PlayerSlots.Length];
    private static string _sentHands;

    private static string Name(ItemDrop.ItemData item) =>
        Localization.instance.Localize(item.m_shared.m_name);

    private static void AddDamage(ref HitData.DamageTypes damage, OilDef oil)
    {
        float scale = Plugin.StrengthScale.Value;
        float phys = damage.GetTotalPhysicalDamage();
        // Elemental and pure shares are taken from the physical total before the physical bonus
        // below scales it, so they do not stack on the bonus. With 40 physical, ember at 0.2 and a
        // scale of 1 add 8 fire.
        damage.m_fire += phys * oil.AmountOf(OilEffect.Fire) * scale;
        damage.m_frost += phys * oil.AmountOf(OilEffect.Frost) * scale;
        damage.m_poison += phys * oil.AmountOf(OilEffect.Poison) * scale;
        damage.m_lightning += phys * oil.AmountOf(OilEffect.Lightning) * scale;
        damage.m_spirit += phys * oil.AmountOf(OilEffect.Spirit) * scale;
        damage.m_damage += phys * oil.AmountOf(OilEffect.Pure) * scale;

        // Physical and gathering are multipliers rather than additions: keen at 0.12 turns 40
        // slash into 44.8.
        float physBonus = 1f + oil.AmountOf(OilEffect.Physical) * scale;
        damage.m_blunt *= physBonus;
        damage.m_slash *= physBonus;
        damage.m_pierce *= physBonus;

        float gatherBonus = 1f + oil.AmountOf(OilEffect.Gathering) * scale;
        damage.m_chop *= gatherBonus;
        damage.m_pickaxe *= gatherBonus;
    }

    // The tooltip speaks in a weapon's own stamina, below the one in the flask.
    private static string LessStamina(string tooltip, float less) =>
        StaminaLine.Replace(tooltip, m =>
        {
            // A number that does not parse in the current culture leaves the line as it was rather
            // than showing a wrong value.
            if (!float.TryParse(m.Groups[2].Value, NumberStyles.Float, CultureInfo.CurrentCulture, out float stamina))
            {
                return m.Value;
            }
            // Stamina 12 with a saving of 0.25 shows as 9; the saving is clamped to 0..1 so the
            // shown cost never goes below zero.
            return m.Groups[1].Value +
                (stamina * (1f - Mathf.Clamp01(less))).ToString("0.#", CultureInfo.CurrentCulture) +
                m.Groups[3].Value;
        });

    // Tells worn off once; holds the glow of each of the holder's hands up to
    // the others.
    public static void Update()
    {
        if (Time.time < _next)
        {
            return;
        }
        // The watch runs at most once a second, so a coating is reported worn off up to a second
        // late and glow keys are written no more often than that.
        _next = Time.time + 1f;

        Player player = Player.m_localPlayer;
        if (player == null)
        {
            _watched = null;
            _sentHands = null;
            Array.Clear(SentGlow, 0, SentGlow.Length);
            return;
        }

        ItemDrop.ItemData weapon = player.GetCurrentWeapon();
        // Bare hands are not watched for wearing off.
        bool holding = weapon != null && !OilHands.IsHands(weapon)
            && OilState.Active(weapon, out _) != null;
        // The message fires only when the same item was held and oiled a second ago and now is
        // not, so putting the weapon away or switching weapons stays silent.
        if (!holding && _watched != null && _watched == weapon)
        {
            player.Message(MessageHud.MessageType.Center,
                Translations.T("melvorio_weaponoils_worn_off", Name(weapon)));
        }
        _watched = holding ? weapon : null;

        TellOthers(player);
    }

    // Each slot and the hands keep their own key; the ZDO carries them to the
    // other players.
    private static void TellOthers(Player player)
    {
        ZNetView view = player.GetComponent<ZNetView>();
        // Only the owner of the player's ZDO writes to it; on any other instance the keys are left
        // alone.
        if (view == null || !view.IsValid() || !view.IsOwner())
        {
            return;
        }

        for (int i = 0; i < OilGlow.PlayerSlots.Length; i++)
        {
            OilGlow.Slot slot = OilGlow.PlayerSlots[i];
            ItemDrop.ItemData item = OilGlow.ItemIn(player, slot);
            OilDef oil = item != null ? OilState.Active(item, out _) : null;
            // No oil is sent as an empty id, so other players can tell a coating has gone from a
            // key never set.
            string id = oil != null ? oil.Id : "";
            // A key is written only when its id differs from the last one sent, so unchanged
            // coatings cause no ZDO traffic.
            if (id == SentGlow[i])
            {
                continue;
            }
            view.GetZDO().Set(OilGlow.KeyOf(slot), id);
            SentGlow[i] = id;
        }

        OilDef hands = OilHands.Active(player, out _);
        string handsId = hands != null ? hands.Id : "";
        if (handsId == _sentHands)
        {
            return;
        }
        view.GetZDO().Set("WeaponOils.glow.hands", handsId);
        _sentHands = handsId;
    }

    // Forgets what was watched and what was shown to the others.
    public static void Reset()
    {
        // Clearing the sent ids forces every key to be written again on the next update.
        _watched = null;
        _sentHands = null;
        Array.Clear(SentGlow, 0, SentGlow.Length);
    }

    // Using an oil puts it on the held weapon, or on the bare hands, instead
    // of eating it.
    [HarmonyPatch(typeof(Player), "ConsumeItem")]
    private static class Player_ConsumeItem
    {
        private static bool Prefix(Player __instance, Inventory inventory,
            ItemDrop.ItemData item, ref bool __result)
        {
            OilDef oil = OilItems.OilOf(item);
            if (oil == null)
            {
                // Anything that is not an oil goes on to the game's own use.
                return true;
            }
            // The game's result is always false and the original is always skipped, so an oil is
            // never eaten, even when applying it fails.
            __result = false;

            try
            {
                ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
                if (weapon == null || !OilState.CanApply(weapon, out _))
                {
                    // CanOil tells a weapon that can never take oil apart from one that is blocked
                    // only because it is already oiled.
                    string why = weapon == null || !OilState.CanOil(weapon)
                        ? "melvorio_weaponoils_not_melee"
                        : "melvorio_weaponoils_already_oiled";
                    __instance.Message(MessageHud.MessageType.Center, Translations.T(why));
                    return false;
                }

                // Read before applying, as afterwards it would always find the new oil.
                bool replacing = OilState.Active(weapon, out _) != null;
                bool handsOiled = OilHands.IsHands(weapon);
                if (handsOiled)
                {
                    OilHands.Apply(__instance, oil, Plugin.DurationMinutes.Value * 60f);
                }
                else
                {
                    OilState.Apply(weapon, oil, Plugin.DurationMinutes.Value * 60f);
                }
                // The flask is taken only after the coating is on; an exception before this point
                // keeps it.
                inventory.RemoveOneItem(item);

                __instance.Message(MessageHud.MessageType.Center,
                    handsOiled
                        ? Translations.T(replacing ? "melvorio_weaponoils_replaced_hands" : "melvorio_weaponoils_applied_hands",
                            Name(item))
                        : Translations.T(replacing ? "melvorio_weaponoils_replaced" : "melvorio_weaponoils_applied",
                            Name(item), Name(weapon)));

                // The hands do not swing a weapon, so they get a palms-down
                // pour rather than the tap against its base.
                if (handsOiled || OilHands.IsFist(weapon))
                {
                    OilAnimation.BeginPalms(__instance);
                }
                else
                {
                    OilAnimation.Begin(__instance, weapon);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Putting oil on a weapon failed: " + ex);
            }
            return false;
        }
    }

    // The cauldron cooks the newest oils only after a later boss falls.
    [HarmonyPatch(typeof(Player), "HaveRequirements", new[] { typeof(Recipe), typeof(bool), typeof(int), typeof(int) })]
    private static class Player_HaveRequirements
    {
        private static void Postfix(Recipe recipe, ref bool __result)
        {
            // Only a recipe the game already allows is checked, and the setting can lift the boss
            // gate entirely.
            if (!__result || !Plugin.NeedBossKill.Value)
            {
                return;
            }
            OilDef oil = OilItems.OilOf(recipe);
            // An oil with no global key, or a recipe that is not an oil, is never gated.
            if (oil == null || string.IsNullOrEmpty(oil.GlobalKey))
            {
                return;
            }
            // With no zone system yet the gated oils stay locked.
            if (ZoneSystem.instance == null || !ZoneSystem.instance.GetGlobalKey(oil.GlobalKey))
            {
                __result = false;
            }
        }
    }

    // The oil's damage rides on every getting of a weapon's damage: the
    // hit, the tooltip, and anything else that asks.
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetDamage", new[] { typeof(int), typeof(float) })]
    private static class ItemData_GetDamage
    {
        private static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
        {
            OilDef oil = OilState.Active(__instance, out _);
            if (oil != null)
            {
                AddDamage(ref __result, oil);
            }
        }
    }

    // The stamina line is the weapon's own: an oil that eases it is shown in
    // the number the player swings with, below the one in the flask.
    [HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", new[]
    {
        typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool)
    })]
    private static class ItemData_GetTooltip
    {
        private static void Postfix(ItemDrop.ItemData item, ref string __result)
        {
            OilDef oil = OilState.Active(item, out float left);
            if (oil == null)
            {
                return;
            }
            string name = Localization.instance.Localize("$melvorio_oil_" + oil.Id);
            // Rounded up and at least one, so 61 seconds shows 2 minutes and 10 seconds shows 1.
            int minutes = Mathf.Max(1, Mathf.CeilToInt(left / 60f));
            if (oil.Has(OilEffect.StaminaSaving))
            {
                __result = LessStamina(__result,
                    oil.AmountOf(OilEffect.StaminaSaving) * Plugin.StrengthScale.Value);
            }
            __result += "\n" + Translations.T("melvorio_weaponoils_tooltip",
                name, Translations.T("melvorio_weaponoils_minutes", minutes));
        }
    }
}
