/*
 * Gives a thing a countdown that only advances while it lies outdoors or in a room with several
 * unroofed cells, and removes the thing once the count reaches its configured total. Each rare
 * tick adds a fixed 250 ticks while exposure holds. The running total is saved with the game, so
 * the countdown survives a reload.
 */
using Verse;

namespace ExtremeHeatCorpseAsh
{
    public class CompProperties_DisappearOpenRoofAfterTicks : CompProperties
    {
        /// <summary>
        /// The default of 60000 takes 240 exposed rare ticks at 250 each before the thing vanishes.
        /// </summary>
        public int ticksToDisappear = 60000;

        public CompProperties_DisappearOpenRoofAfterTicks()
        {
            compClass = typeof(CompDisappearOpenRoofAfterTicks);
        }
    }

    public class CompDisappearOpenRoofAfterTicks : ThingComp
    {
        private const int RareTickInterval = 250;
        private const int MinimumOpenRoofCellsToAge = 3;

        /// <summary>
        /// Never reset when the thing becomes sheltered, so separate stretches of exposure add up.
        /// </summary>
        private int openRoofAgeTicks;

        private CompProperties_DisappearOpenRoofAfterTicks PropsDisappear =>
            (CompProperties_DisappearOpenRoofAfterTicks)props;

        public override void CompTickRare()
        {
            base.CompTickRare();

            if (parent == null || parent.Destroyed || parent.Map == null || !parent.Spawned)
                return;

            if (!ShouldAgeFromRoomExposure(parent))
                return;

            openRoofAgeTicks += RareTickInterval;
            if (openRoofAgeTicks >= PropsDisappear.ticksToDisappear)
                parent.Destroy(DestroyMode.Vanish);
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref openRoofAgeTicks, "openRoofAgeTicks", 0);
        }

        private static bool ShouldAgeFromRoomExposure(Thing thing)
        {
            if (thing == null || thing.Map == null || !thing.Position.InBounds(thing.Map))
                return false;

            var room = thing.Position.GetRoom(thing.Map);
            // No room, an empty room, or a room touching the map edge counts as outdoors and ages
            // the thing.
            if (room == null || room.CellCount <= 0 || room.TouchesMapEdge)
                return true;

            // An enclosed room needs at least 3 open-roof cells; for example, 2 open cells stops
            // aging.
            return room.OpenRoofCount >= MinimumOpenRoofCellsToAge;
        }
    }
}
