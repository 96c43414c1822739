namespace WeaponOils;

/// <summary>Called at unload with the other Forget calls.</summary>
internal static class OilMark
{
    public static void Forget()
    {
        // Nothing is kept here, so there is nothing to drop.
    }
}
