using System;
using System.IO;
using System.Linq;
using ExtremeHeatCorpseAsh;
using HarmonyLib;
using RimWorld;
using StandIn;
using Verse;
using Xunit;

public class ModTests
{
    readonly Map map = new(5);
    readonly IntVec3 cell = new(2, 2);

    public ModTests()
    {
        Host.LoadMod(AppContext.BaseDirectory + "../../../..");
        map.temperature[2, 2] = 800;
    }

    /// <summary>
    /// The setup runs on the pawn before its corpse spawns, and a single rare tick is all the
    /// conversion gets.
    /// </summary>
    void BurnRaider(Action<Pawn> setup = null)
    {
        Host.SpawnArmedCorpse(map, cell, setup);
        map.TickRare();
    }

    /// <summary>
    /// Sorting makes the checks independent of the order in which things were added.
    /// </summary>
    string[] Names() => map.things.Select(t => t.def.defName).Order().ToArray();

    void Tick(Map m, int times, bool gone)
    {
        for (int i = 0; i < times; i++) m.TickRare();
        // gone true demands an empty map; false demands that something is still there.
        Assert.Equal(gone, !m.things.Any());
    }

    [Fact]
    public void StartPatchesCorpseTickRareAndLogs()
    {
        var postfix = Assert.Single(Harmony.GetPatchInfo(typeof(Corpse).GetMethod("TickRare")).Postfixes);
        Assert.Equal(typeof(CorpseTickRarePatch), postfix.PatchMethod.DeclaringType);
        Assert.Contains("[Extreme Heat Corpse Ash] Loaded.", Log.Messages);
    }

    [Fact]
    public void CorpseAt800TurnsToAshAndDropsWeapons()
    {
        BurnRaider();
        Assert.Equal(["BoneAshResidue", "Knife", "Rifle"], Names());
        Assert.IsType<CompDisappearOpenRoofAfterTicks>(Assert.Single(((ThingWithComps)map.things[2]).comps));
    }

    [Fact]
    public void OthersStayCorpses()
    {
        // Each setup gives one reason to keep the corpse; the last sets 799, one below the 800
        // that converts in the other tests.
        Action<Pawn>[] setups = [p => p.Faction = Faction.OfPlayer, p => p.IsColonist = true, p => p.IsPrisonerOfColony = true,
            p => p.IsSlaveOfColony = true, p => p.RaceProps.IsMechanoid = true, p => p.RaceProps.IsFlesh = false, p => map.temperature[2, 2] = 799];
        foreach (var setup in setups)
        {
            map.things.Clear();
            BurnRaider(setup);
            Assert.Equal(["Corpse"], Names());
        }
    }

    [Fact]
    public void SecondConversionLeavesOneResidueAndMissingDefMakesAsh()
    {
        BurnRaider();
        BurnRaider();
        // Two conversions on one cell drop both sets of weapons but leave one residue.
        Assert.Equal(["BoneAshResidue", "Knife", "Knife", "Rifle", "Rifle"], Names());
        map.things.Clear();
        DefDatabase<ThingDef>.defs.Remove("BoneAshResidue");
        BurnRaider();
        Assert.Equal(["Filth_Ash", "Knife", "Rifle"], Names());
    }

    /// <summary>
    /// Summing the phases shows which ticks count toward 240: 80 with no room, plus 80 with 3 of 9
    /// cells open, plus 80 touching the map edge; the 200 ticks with 2 of 9 cells open must not
    /// count, or the residue would vanish early.
    /// </summary>
    [Fact]
    public void ResidueAgesOnlyWhileExposedAndVanishesAt240RareTicks()
    {
        GenSpawn.Spawn(Host.Make("BoneAshResidue"), cell, map);
        Tick(map, 80, false);
        map.rooms[2, 2] = new Room { CellCount = 9, OpenRoofCount = 2 };
        Tick(map, 200, false);
        map.rooms[2, 2] = new Room { CellCount = 9, OpenRoofCount = 3 };
        Tick(map, 80, false);
        map.rooms[2, 2] = new Room { CellCount = 9, TouchesMapEdge = true };
        Tick(map, 79, false);
        Tick(map, 1, true);
    }

    [Fact]
    public void SavedResidueKeepsItsAge()
    {
        GenSpawn.Spawn(Host.Make("BoneAshResidue"), cell, map);
        Tick(map, 200, false);
        var save = Path.GetTempFileName();
        Host.Save(map, save);
        var loaded = new Map(5);
        // The new map has no rooms, as before the save, so 200 ticks before saving plus 40 after
        // reach 240 only if ExposeData kept the age.
        Host.Load(save, loaded);
        Tick(loaded, 39, false);
        Tick(loaded, 1, true);
    }
}
