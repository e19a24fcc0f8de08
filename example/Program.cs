// Does the host's part through the stand-in: loads the mod folder, builds a small map and runs the mod's jobs.
using System;
using System.Linq;
using HarmonyLib;
using StandIn;
using Verse;

// Four levels up from the build output is the mod folder, which LoadMod reads through its
// Assemblies and Defs subfolders.
Host.LoadMod(AppContext.BaseDirectory + "../../../..");
// Harmony's GetPatchInfo gives null for a method with no patches at all, so the fallback prints an
// empty list instead of throwing.
var patches = Harmony.GetPatchInfo(typeof(Corpse).GetMethod("TickRare"))?.Postfixes ?? [];
Console.WriteLine("Corpse.TickRare postfixes: " + string.Join(", ", patches.Select(p => p.PatchMethod.DeclaringType.Name)));

var map = new Map(9);
IntVec3[] cells = [new(1, 1), new(3, 3), new(5, 5), new(7, 7)];
// Cells left unset stay at 0; only (7,7) gets a room, with 2 of its 20 cells open to the sky.
map.temperature[1, 1] = map.temperature[3, 3] = 900;
map.temperature[5, 5] = 21;
map.rooms[7, 7] = new Room { CellCount = 20, OpenRoofCount = 2 };
// Corpses go on the first three cells only, and each lambda sees its own c, so only the corpse at
// (3,3) is a colonist.
foreach (var c in cells[..3]) Host.SpawnArmedCorpse(map, c, p => p.IsColonist = c.x == 3);
void Show(Map m, string title)
{
    Console.WriteLine(title);
    foreach (var c in cells)
        Console.WriteLine($"  ({c.x},{c.z}): " + string.Join(", ", c.GetThingList(m).Select(t => $"{t.def.defName} {Host.ToXml(t).Value}".Trim())));
}
void Tick(Map m)
{
    for (int i = 0; i < 120; i++) m.TickRare();
    Show(m, "After 120 more rare ticks (a residue shows its age):");
}
Show(map, "Corpses of raider at 900 °C, colonist at 900 °C, raider at 21 °C:");
map.TickRare();
GenSpawn.Spawn(Host.Make("BoneAshResidue"), cells[3], map);
Show(map, "One rare tick later; a residue laid in a room with 2 open-roof cells:");
Tick(map);
var save = System.IO.Path.GetTempFileName();
Host.Save(map, save);
var loaded = new Map(9);
// Save writes only things, so the room at (7,7) must be copied by hand or the loaded residue's
// cell would have none.
loaded.rooms[7, 7] = map.rooms[7, 7];
Host.Load(save, loaded);
Show(loaded, "Saved and loaded into a new map:");
Tick(loaded);
