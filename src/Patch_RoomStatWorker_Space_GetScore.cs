/*
 * Harmony prefix on RoomStatWorker_Space.GetScore that writes the calculator's score into __result
 * and returns false, so the original never runs.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    [HarmonyPatch(typeof(RoomStatWorker_Space), "GetScore")]
    public static class Patch_RoomStatWorker_Space_GetScore
    {
        public static bool Prefix(Room room, ref float __result)
        {
            // Replaces the vanilla cellCount stat with the mod's effective space model.
            __result = RoomSpaceCalculator.CalculateEffectiveSpace(room);
            return false;
        }
    }
}
