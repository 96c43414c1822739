/*
 * Stores which oil coats a weapon and when it runs out as two string entries in the item's custom
 * data, with the end as an absolute world-clock time. Apply writes both entries and Carry copies
 * them to another item. Active reads them back and clears them once the end has passed or cannot
 * be read. CanApply runs CanOil first, then asks Active whether a live coating exists. Bare hands
 * are passed on to OilHands for the local player.
 */
using System.Globalization;

namespace WeaponOils
{
    // Which oil coats a weapon and until when, kept in the item's custom data. Times are the
    // world's clock in seconds.
    internal static class OilState
    {
        private const string IdKey = "WeaponOils.oil";
        private const string UntilKey = "WeaponOils.until";

        /// <summary>
        /// Falls back to 0 when there is no network instance, so a coating applied then ends at its
        /// bare duration.
        /// </summary>
        private static double Now => ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0d;

        public static void Apply(ItemDrop.ItemData weapon, OilDef oil, float seconds)
        {
            weapon.m_customData[IdKey] = oil.Id;
            // Written with round-trip formatting under the invariant culture so Active parses back
            // the same double. For example, Now 1000 and 300 seconds give an end of 1300. Any
            // earlier coating is overwritten.
            weapon.m_customData[UntilKey] = (Now + seconds).ToString("R", CultureInfo.InvariantCulture);
        }

        public static bool HasOil(ItemDrop.ItemData item)
        {
            // Only the oil entry is checked, so an expired coating still counts here until Active
            // clears it.
            return item != null && item.m_customData != null && item.m_customData.ContainsKey(IdKey);
        }

        // Copies the coating from one item to another.
        public static void Carry(ItemDrop.ItemData from, ItemDrop.ItemData to)
        {
            if (from == null || to == null || from.m_customData == null || to.m_customData == null)
                return;
            // Keys missing on the source are left unchanged on the target.
            foreach (string key in new[] { IdKey, UntilKey })
            {
                if (from.m_customData.TryGetValue(key, out string value))
                    to.m_customData[key] = value;
            }
        }

        public static void Clear(ItemDrop.ItemData weapon)
        {
            weapon.m_customData.Remove(IdKey);
            weapon.m_customData.Remove(UntilKey);
        }

        public static bool CanApply(ItemDrop.ItemData weapon, out string refusal)
        {
            refusal = null;
            if (!CanOil(weapon))
            {
                refusal = "$melvorio_weaponoils_not_melee";
                return false;
            }
            // Calling Active here also clears an expired coating as a side effect.
            if (Active(weapon, out _) != null && !Plugin.AllowReplace.Value)
            {
                refusal = "$melvorio_weaponoils_already_oiled";
                return false;
            }
            return true;
        }

        // The oil on a weapon, or null; an expired coating is cleared. Bare hands keep theirs on the player.
        public static OilDef Active(ItemDrop.ItemData weapon, out float secondsLeft)
        {
            secondsLeft = 0f;
            if (OilHands.IsHands(weapon))
            {
                // A coating written into the hands item is dropped, because the hands' oil is kept
                // on the player.
                if (weapon.m_customData.ContainsKey(IdKey))
                    Clear(weapon);
                return OilHands.Active(Player.m_localPlayer, out secondsLeft);
            }

            if (weapon == null || !weapon.m_customData.TryGetValue(IdKey, out string id))
                return null;

            if (!weapon.m_customData.TryGetValue(UntilKey, out string until)
                || !double.TryParse(until, NumberStyles.Float, CultureInfo.InvariantCulture, out double end)
                || end <= Now)
            {
                Clear(weapon);
                return null;
            }
            // For example, an end of 1300 read at Now 1000 leaves 300 seconds.
            secondsLeft = (float)(end - Now);
            return OilDefs.Get(id);
        }

        // Melee weapons that deal damage, and bare hands; no bows, crossbows, staffs or thrown weapons.
        public static bool CanOil(ItemDrop.ItemData item)
        {
            // The damage test runs before the hands test, so even bare hands are refused when
            // their total damage is zero.
            if (item == null || item.m_shared.m_damages.GetTotalDamage() <= 0f)
                return false;
            if (OilHands.IsHands(item))
                return true;

            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    break;
                default:
                    return false;
            }

            Skills.SkillType skill = item.m_shared.m_skillType;
            if (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows
                || skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic)
                return false;

            Attack attack = item.m_shared.m_attack;
            // A weapon with no attack set is accepted, while projectile and trigger-projectile
            // attacks are refused.
            return attack == null
                || attack.m_attackType != Attack.AttackType.Projectile && attack.m_attackType != Attack.AttackType.TriggerProjectile;
        }
    }
}
