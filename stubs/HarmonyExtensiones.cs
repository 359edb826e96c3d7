// Not a stand-in: the UnpatchSelf extension that the plug-in calls, handed on to the real
// Harmony package's UnpatchAll for this instance's id.
namespace HarmonyLib
{
    public static class HarmonyExtensiones
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
