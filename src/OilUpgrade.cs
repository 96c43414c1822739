using HarmonyLib;
using UnityEngine;

namespace WeaponOils
{
    /// <summary>
    /// Carries an item's oil over to the upgraded item when it is upgraded
    /// at a crafting station.
    /// </summary>
    internal static class OilUpgrade
    {
        private static ItemDrop.ItemData _from;
        private static Vector2i _slot;

        /// <summary>
        /// Remembers the oiled item being upgraded and its grid slot, then hands
        /// its oil to the item found in that slot afterwards.
        /// </summary>
        [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
        private static class InventoryGui_DoCrafting
        {
            private static void Prefix(ItemDrop.ItemData ___m_craftUpgradeItem)
            {
                // Only oiled items are remembered; when the slot is read, _from is the marker that
                // decides whether the postfix acts.
                _from = ___m_craftUpgradeItem != null && OilState.HasOil(___m_craftUpgradeItem)
                    ? ___m_craftUpgradeItem : null;
                if (_from != null) _slot = _from.m_gridPos;
            }

            private static void Postfix(Player player)
            {
                var from = _from;
                // Cleared before any check, so a failed craft can't carry stale state into the
                // next DoCrafting.
                _from = null;
                if (from == null || player == null) return;

                // The upgraded item takes the source's old slot.
                var to = player.GetInventory().GetItemAt(_slot.x, _slot.y);
                // The same object means the slot still holds the source item, so nothing was
                // replaced; a different name means some other item sits there.
                if (to == null || to == from || to.m_shared.m_name != from.m_shared.m_name) return;

                OilState.Carry(from, to);
            }
        }
    }
}
