/*
 * After each rare tick of a corpse, checks whether the dead pawn is a flesh, non-mechanoid
 * outsider and whether the corpse's cell has reached 800 °C. When both hold, weapons from the
 * pawn's equipment and inventory are dropped at that cell, the corpse vanishes, and one ash
 * residue is spawned in its place. The position and map are captured before Destroy, because the
 * corpse is despawned afterwards. If the residue def does not exist, ordinary ash filth is made
 * instead.
 */
using System.Collections.Generic;
using RimWorld;
using HarmonyLib;
using Verse;

namespace ExtremeHeatCorpseAsh
{
    [HarmonyPatch(typeof(Corpse), "TickRare")]
    public static class CorpseTickRarePatch
    {
        private const float TemperatureThresholdCelsius = 800f;
        private const string BoneAshResidueDefName = "BoneAshResidue";

        public static void Postfix(Corpse __instance)
        {
            if (__instance == null || __instance.Destroyed || __instance.Map == null)
                return;

            if (!__instance.Spawned || !__instance.Position.InBounds(__instance.Map))
                return;

            var pawn = __instance.InnerPawn;
            if (!ShouldConvertCorpse(pawn))
                return;

            float temperature = __instance.Position.GetTemperature(__instance.Map);
            // Anything strictly below 800 keeps the corpse, and exactly 800 converts it.
            if (temperature < TemperatureThresholdCelsius)
                return;

            IntVec3 pos = __instance.Position;
            Map map = __instance.Map;

            // The drops come before Destroy so the weapons are placed while the inner pawn still
            // holds them.
            DropHeatSurvivingWeapons(pawn, pos, map);
            __instance.Destroy(DestroyMode.Vanish);
            SpawnAshResidue(pos, map);
        }

        private static bool ShouldConvertCorpse(Pawn pawn)
        {
            if (pawn == null || pawn.RaceProps == null)
                return false;

            if (!pawn.RaceProps.IsFlesh || pawn.RaceProps.IsMechanoid)
                return false;

            // Player-faction pawns are excluded here. The next line also excludes colony prisoners
            // and slaves, whose faction can differ from the player's.
            if (pawn.Faction == Faction.OfPlayer)
                return false;

            return !pawn.IsColonist && !pawn.IsPrisonerOfColony && !pawn.IsSlaveOfColony;
        }

        private static void SpawnAshResidue(IntVec3 pos, Map map)
        {
            if (map == null || !pos.InBounds(map))
                return;

            ThingDef residueDef = DefDatabase<ThingDef>.GetNamedSilentFail(BoneAshResidueDefName);
            if (residueDef == null)
            {
                FilthMaker.TryMakeFilth(pos, map, ThingDefOf.Filth_Ash);
                return;
            }

            // If the cell already holds this residue, nothing more is spawned, so repeated
            // conversions on one cell leave a single pile.
            var things = pos.GetThingList(map);
            for (int i = 0; i < things.Count; i++)
            {
                var thing = things[i];
                if (thing != null && thing.def == residueDef)
                    return;
            }

            Thing residue = ThingMaker.MakeThing(residueDef);
            GenSpawn.Spawn(residue, pos, map);
        }

        private static void DropHeatSurvivingWeapons(Pawn pawn, IntVec3 pos, Map map)
        {
            if (pawn == null || map == null)
                return;

            if (pawn.equipment != null)
            {
                // This works on a copy because dropping removes items from the list being
                // iterated.
                var equippedItems = new List<ThingWithComps>(pawn.equipment.AllEquipmentListForReading);
                for (int i = 0; i < equippedItems.Count; i++)
                {
                    var equipped = equippedItems[i];
                    if (!ShouldKeepAfterExtremeHeat(equipped))
                        continue;

                    // The weapon is placed at the corpse's cell and is not forbidden.
                    pawn.equipment.TryDropEquipment(equipped, out _, pos, false);
                }
            }

            if (pawn.inventory != null && pawn.inventory.innerContainer != null)
            {
                // This also works on a copy, because each drop shrinks the container's list.
                var carriedItems = new List<Thing>(pawn.inventory.innerContainer.InnerListForReading);
                for (int i = 0; i < carriedItems.Count; i++)
                {
                    var carried = carriedItems[i];
                    if (!ShouldKeepAfterExtremeHeat(carried))
                        continue;

                    // The whole stack is dropped with Near placement, so it may land on a
                    // neighbouring cell.
                    pawn.inventory.innerContainer.TryDrop(carried, pos, map, ThingPlaceMode.Near, carried.stackCount, out _);
                }
            }
        }

        private static bool ShouldKeepAfterExtremeHeat(Thing item)
        {
            // Only things whose def counts as a weapon are dropped, and other carried items stay
            // with the pawn.
            return item != null && item.def != null && item.def.IsWeapon;
        }
    }
}
