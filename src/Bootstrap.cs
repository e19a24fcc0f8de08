/*
 * Applies all Harmony patches in this assembly once at game startup, then logs a load message.
 */
using HarmonyLib;
using Verse;

namespace ExtremeHeatCorpseAsh
{
    [StaticConstructorOnStartup]
    public static class Bootstrap
    {
        static Bootstrap()
        {
            var harmony = new Harmony("extremeheatcorpseash");
            harmony.PatchAll();
            Log.Message("[Extreme Heat Corpse Ash] Loaded.");
        }
    }
}
