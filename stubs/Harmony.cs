// Stand-in for the two HarmonyX calls (what BepInEx ships) that the plug-in makes, handed on to
// the real Lib.Harmony.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
