// Stand-in for the one HarmonyX member the plug-in calls that Lib.Harmony lacks: UnpatchSelf takes
// off every patch made under this instance's own id.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
