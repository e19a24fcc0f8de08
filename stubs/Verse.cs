// A stand-in for RimWorld's Verse namespace, not the game: the members the mod calls and a plain map.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;

namespace Verse;

public class StaticConstructorOnStartup : Attribute { }
public static class Log
{
    public static List<string> Messages = new();
    public static void Message(string text) { Messages.Add(text); Console.WriteLine(text); }
}
public enum TickerType { Never, Rare }
public enum DestroyMode { Vanish }
public enum ThingPlaceMode { Near }
public class Def { public string defName; }
public class ThingDef : Def { public Type thingClass; public TickerType tickerType; public List<CompProperties> comps = new(); public bool IsWeapon; }
public static class DefDatabase<T> where T : Def
{
    public static Dictionary<string, T> defs = new();
    public static T GetNamedSilentFail(string name) => defs.TryGetValue(name, out var d) ? d : null;
}
public class CompProperties { public Type compClass; }
public class ThingComp
{
    public ThingWithComps parent;
    public CompProperties props;
    public virtual void CompTickRare() { }
    public virtual void PostExposeData() { }
}
public class Thing
{
    public ThingDef def;
    public Map Map;
    public IntVec3 Position;
    public bool Destroyed;
    public int stackCount = 1;
    public bool Spawned => Map != null;
    public void Destroy(DestroyMode mode) { Map?.things.Remove(this); Map = null; Destroyed = true; }
    public virtual void TickRare() { }
    public virtual void ExposeData() { }
}
public class ThingWithComps : Thing
{
    public List<ThingComp> comps = new();
    public override void TickRare() => comps.ForEach(c => c.CompTickRare());
    public override void ExposeData() => comps.ForEach(c => c.PostExposeData());
}
public class Corpse : ThingWithComps
{
    public Pawn InnerPawn;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void TickRare() => base.TickRare();
}
public class RaceProperties { public bool IsFlesh = true, IsMechanoid; }
public class Pawn : ThingWithComps
{
    public Corpse corpse;
    public RaceProperties RaceProps = new();
    public Faction Faction;
    public bool IsColonist, IsPrisonerOfColony, IsSlaveOfColony;
    public EquipmentTracker equipment;
    public InventoryTracker inventory = new();
    public Pawn() => equipment = new() { pawn = this };
}
public class EquipmentTracker
{
    public Pawn pawn;
    public List<ThingWithComps> AllEquipmentListForReading = new();
    /// <summary>
    /// forbid is ignored here; the game forbids the dropped item when it is true.
    /// </summary>
    public bool TryDropEquipment(ThingWithComps eq, out ThingWithComps result, IntVec3 pos, bool forbid)
        { AllEquipmentListForReading.Remove(eq); GenSpawn.Spawn(result = eq, pos, pawn.corpse.Map); return true; }
}
public class InventoryTracker { public ThingOwner innerContainer = new(); }
public class ThingOwner
{
    public List<Thing> InnerListForReading = new();
    /// <summary>
    /// mode and count are ignored: the whole thing lands on pos, where the game places it near pos
    /// and can split the stack.
    /// </summary>
    public bool TryDrop(Thing thing, IntVec3 pos, Map map, ThingPlaceMode mode, int count, out Thing result)
        { InnerListForReading.Remove(thing); GenSpawn.Spawn(result = thing, pos, map); return true; }
}
/// <summary>
/// Only x and z, unlike the game's IntVec3, which also has y.
/// </summary>
public record struct IntVec3(int x, int z)
{
    public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.size && z < map.size;
    public Room GetRoom(Map map) => map.rooms[x, z];
    public float GetTemperature(Map map) => map.temperature[x, z];
    public List<Thing> GetThingList(Map map) { var c = this; return map.things.FindAll(t => t.Position == c); }
}
public class Room { public int CellCount, OpenRoofCount; public bool TouchesMapEdge; }
public class Map(int size)
{
    public int size = size;
    public float[,] temperature = new float[size, size];
    public Room[,] rooms = new Room[size, size];
    public List<Thing> things = new();
    public void TickRare() { foreach (var t in things.ToArray()) if (t.Spawned && t.def.tickerType == TickerType.Rare) t.TickRare(); }
}
public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        var thing = (Thing)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        foreach (var p in def.comps)
        {
            var comp = (ThingComp)Activator.CreateInstance(p.compClass);
            comp.parent = (ThingWithComps)thing; comp.props = p; comp.parent.comps.Add(comp);
        }
        return thing;
    }
}
public static class GenSpawn
{
    /// <summary>
    /// No bounds check here; the game logs an error and returns null for an out-of-bounds cell.
    /// </summary>
    public static Thing Spawn(Thing thing, IntVec3 pos, Map map) { thing.Position = pos; thing.Map = map; map.things.Add(thing); return thing; }
}
public static class Scribe_Values
{
    public static XElement node;
    public static bool loading;
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        // Saving writes even a value equal to defaultValue; the game skips those unless forced.
        if (!loading) node.Add(new XElement(label, value));
        else value = node.Element(label) is { } e ? (T)Convert.ChangeType(e.Value, typeof(T)) : defaultValue;
    }
}
