/*
 * Applies every Harmony patch in this assembly once, when the game starts up.
 */
using HarmonyLib;
using Verse;

namespace TailGrab
{
    [StaticConstructorOnStartup]
    public static class HarmonyBootstrap
    {
        static HarmonyBootstrap()
        {
            new Harmony(TailGrabUtility.HarmonyId).PatchAll();
        }
    }
}
