// Stand-in for the one HarmonyX member (the Harmony that BepInEx ships) that the plug-in calls on
// top of Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
