/*
 * Finds valuable furniture in a room and turns each item's market value into a space bonus.
 * CalculateLuxuryFurnitureDetails walks the room's cells, scores each non-pawn thing once and
 * keeps items with a positive bonus, sorted largest first. CalculateLuxuryFurnitureBonus sums that
 * list. The bonus is log2 of value divided by threshold, multiplied by a per-doubling setting.
 */
using System.Collections.Generic;
using System.Linq;
using Verse;
using RimWorld;
using UnityEngine;

namespace LANDALIO.RoomSpaceReworked
{
    public static class RoyaltyLuxuryFurnitureUtility
    {
        public static float CalculateLuxuryFurnitureBonus(Room room)
        {
            List<LuxuryFurnitureDetail> details = CalculateLuxuryFurnitureDetails(room);
            float totalBonus = 0f;
            for (int i = 0; i < details.Count; i++)
            {
                totalBonus += details[i].Bonus;
            }

            return totalBonus;
        }

        public static List<LuxuryFurnitureDetail> CalculateLuxuryFurnitureDetails(Room room)
        {
            List<LuxuryFurnitureDetail> details = new List<LuxuryFurnitureDetail>();
            if (room == null || room.Map == null)
            {
                return details;
            }

            // Multi-cell things appear in the thing list of every cell they cover. Without this
            // set, a 2x2 item would be scored four times.
            HashSet<Thing> counted = new HashSet<Thing>();
            Map map = room.Map;

            foreach (IntVec3 cell in room.Cells)
            {
                if (!cell.InBounds(map))
                {
                    continue;
                }

                List<Thing> thingsHere = cell.GetThingList(map);
                for (int i = 0; i < thingsHere.Count; i++)
                {
                    Thing thing = thingsHere[i];
                    if (thing == null || thing.Destroyed || thing.def == null || !counted.Add(thing))
                    {
                        continue;
                    }

                    // The thing is recorded before the pawn check, so each pawn is also visited
                    // only once before being skipped.
                    if (thing is Pawn)
                    {
                        continue;
                    }

                    float bonus = GetLuxuryBonusForThing(thing);
                    if (bonus > 0f)
                    {
                        details.Add(new LuxuryFurnitureDetail
                        {
                            Label = thing.LabelCapNoCount,
                            MarketValue = GetMarketValue(thing),
                            Bonus = bonus
                        });
                    }
                }
            }

            return details.OrderByDescending(d => d.Bonus).ToList();
        }

        public static float GetLuxuryBonusForThing(Thing thing)
        {
            RoomSpaceReworkedSettings settings = RoomSpaceReworkedMod.Settings ?? new RoomSpaceReworkedSettings();
            // The threshold is raised to at least 1, which keeps the division below safe. Items
            // valued under the threshold give 0.
            float threshold = Mathf.Max(1f, settings.royaltyLuxuryValueThreshold);
            float marketValue = GetMarketValue(thing);
            if (marketValue < threshold)
            {
                return 0f;
            }

            float valueRatio = Mathf.Max(1f, marketValue / threshold);
            // Worked example: a threshold of 500 and a value of 2000 give a ratio of 4, log2 of
            // that is 2, and with royaltyLuxuryBonusPerDoubling 1.5 the bonus is 3. An item worth
            // exactly 500 gives log2(1) = 0, so it is left out of the list.
            return Mathf.Log(valueRatio, 2f) * Mathf.Max(0f, settings.royaltyLuxuryBonusPerDoubling);
        }

        private static float GetMarketValue(Thing thing)
        {
            if (thing == null)
            {
                return 0f;
            }

            try
            {
                // If reading MarketValue throws, the market value stat worker is queried directly.
                // If that also fails, the item counts as worthless.
                return thing.MarketValue;
            }
            catch
            {
                try
                {
                    return StatDefOf.MarketValue.Worker.GetValue(thing);
                }
                catch
                {
                    return 0f;
                }
            }
        }
    }
}
