// A stand-in for RimWorld's RimWorld namespace, not the game: the members the mod calls.
using Verse;

namespace RimWorld;

public class Faction { public static Faction OfPlayer = new(); }
public static class ThingDefOf { public static ThingDef Filth_Ash = new() { defName = "Filth_Ash", thingClass = typeof(Thing) }; }
public static class FilthMaker
{
    public static bool TryMakeFilth(IntVec3 pos, Map map, ThingDef def) => GenSpawn.Spawn(ThingMaker.MakeThing(def), pos, map) != null;
}
