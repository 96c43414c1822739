/*
 * Lists thirteen oil effects, numbered from zero in declared order.
 */
namespace WeaponOils
{
    internal enum OilEffect
    {
        /// <summary>
        /// Reordering these changes every member's underlying value.
        /// </summary>
        Fire, Frost, Poison, Lightning, Spirit, Physical,
        StaminaSaving, Durability, LifeSteal, Stagger, Guard, Pure, Gathering
    }
}
