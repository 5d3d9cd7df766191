/*
 * Turns a room into a space score. Each walkable in-bounds cell is classed as free or occupied,
 * and the two counts are weighted by the settings. The total is scaled down when the free share
 * falls below the configured minimum. CalculateReport keeps every intermediate number, while
 * CalculateEffectiveSpace returns only the final score.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public static class RoomSpaceCalculator
    {
        public static float CalculateEffectiveSpace(Room room)
        {
            return CalculateReport(room).EffectiveSpace;
        }

        public static RoomSpaceReport CalculateReport(Room room)
        {
            // PenaltyMultiplier starts at 1, so early returns for a null room, a mapless room or a
            // room with no usable cells report no penalty and a zero score.
            RoomSpaceReport report = default(RoomSpaceReport);
            report.PenaltyMultiplier = 1f;

            if (room == null || room.Map == null)
            {
                return report;
            }

            report.RawCellCount = room.CellCount;
            Map map = room.Map;

            foreach (IntVec3 cell in room.Cells)
            {
                // Unwalkable cells count as neither free nor occupied, so they drop out of
                // UsableCells.
                if (!cell.InBounds(map) || !cell.Walkable(map))
                {
                    continue;
                }

                bool occupied = IsOccupiedForRoomSpace(cell, map);
                // A walkable but non-standable cell counts as occupied even when
                // IsOccupiedForRoomSpace finds nothing on it.
                if (cell.Standable(map) && !occupied)
                {
                    report.FreeCells++;
                }
                else
                {
                    report.OccupiedCells++;
                }
            }

            report.UsableCells = report.FreeCells + report.OccupiedCells;
            if (report.UsableCells <= 0)
            {
                return report;
            }

            // Falls back to a fresh instance with field defaults if the mod has not yet assigned
            // its settings.
            RoomSpaceReworkedSettings settings = RoomSpaceReworkedMod.Settings ?? new RoomSpaceReworkedSettings();
            report.FreeRatio = (float)report.FreeCells / report.UsableCells;
            report.BaseScore = (report.FreeCells * settings.freeCellValue) + (report.OccupiedCells * settings.occupiedCellValue);

            // Example with defaults: 2 free and 8 occupied cells give FreeRatio 0.2 and base
            // 2*1.4+8*1.75 = 16.8. Then t = 0.2/0.35 ≈ 0.571, the multiplier is 0.45+0.55*0.571 ≈
            // 0.764, and the score is ≈ 12.8.
            if (settings.minimumFreeRatio > 0f && report.FreeRatio < settings.minimumFreeRatio)
            {
                float t = Mathf.Clamp01(report.FreeRatio / settings.minimumFreeRatio);
                report.PenaltyMultiplier = Mathf.Lerp(settings.minimumPenaltyMultiplier, 1f, t);
            }

            report.EffectiveSpace = Mathf.Max(0f, report.BaseScore * report.PenaltyMultiplier);
            return report;
        }

        /// <summary>
        /// A cell is occupied if it has an edifice or any building, item or plant thing. Pawns,
        /// filth, motes, destroyed things and things without a def never count.
        /// </summary>
        public static bool IsOccupiedForRoomSpace(IntVec3 cell, Map map)
        {
            Building edifice = cell.GetEdifice(map);
            if (edifice != null)
            {
                return true;
            }

            List<Thing> things = cell.GetThingList(map);
            for (int i = 0; i < things.Count; i++)
            {
                Thing thing = things[i];
                if (thing == null || thing.Destroyed || thing is Pawn)
                {
                    continue;
                }

                if (thing.def == null || thing.def.category == ThingCategory.Filth || thing.def.category == ThingCategory.Mote)
                {
                    continue;
                }

                if (thing.def.category == ThingCategory.Building || thing.def.category == ThingCategory.Item || thing.def.category == ThingCategory.Plant)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
