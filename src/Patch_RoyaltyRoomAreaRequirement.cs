/*
 * Shared Harmony prefix for the Royalty requirement methods that RoyaltySupport finds. It takes
 * the Room from the call's arguments and reads the required area from the requirement object by
 * reflection. It lowers that area by the luxury furniture bonus, up to a capped share. It then
 * compares the result with either the effective space score or the raw cell count. It can only
 * force a pass: when the check fails or an input is missing, the original method runs and decides.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public static class Patch_RoyaltyRoomAreaRequirement
    {
        /// <summary>
        /// Returning false with __result true skips the original. Returning true defers to it, so
        /// this prefix never makes a room fail that the original would pass.
        /// </summary>
        public static bool Prefix(object __instance, object[] __args, ref bool __result)
        {
            RoomSpaceReworkedSettings settings = RoomSpaceReworkedMod.Settings;
            if (settings == null || !ModsConfig.RoyaltyActive)
            {
                return true;
            }

            if (!settings.royaltyApplyEffectiveSpace && !settings.royaltyLuxuryFurnitureReduction)
            {
                return true;
            }

            Room room = FindRoomArgument(__args);
            if (room == null)
            {
                return true;
            }

            // Areas that can't be read, or that are zero or negative, leave the decision to the
            // original check.
            float requiredArea;
            if (!TryGetRequiredArea(__instance, out requiredArea) || requiredArea <= 0f)
            {
                return true;
            }

            float effectiveSpace = RoomSpaceCalculator.CalculateEffectiveSpace(room);
            float adjustedRequiredArea = AdjustRequirement(requiredArea, room, settings, out float actualReduction);

            // With effective space off, only the luxury reduction applies, against the raw cell
            // count. Example: required 24, cap 50% (at most 12), bonus 10 gives an adjusted 14, so
            // a room with effective space 14 passes.
            bool satisfied = settings.royaltyApplyEffectiveSpace ? effectiveSpace >= adjustedRequiredArea : room.CellCount >= adjustedRequiredArea;

            if (satisfied)
            {
                __result = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first Room among the arguments; Harmony fills __args with the patched
        /// method's arguments in order.
        /// </summary>
        private static Room FindRoomArgument(object[] args)
        {
            if (args == null)
            {
                return null;
            }

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is Room room)
                {
                    return room;
                }
            }
            return null;
        }

        /// <summary>
        /// The bonus is capped at requiredArea times the clamped max reduction, so the result never
        /// drops below requiredArea*(1-cap) or 0. Example: required 20, cap 0.5, bonus 15 gives a
        /// reduction of min(15,10)=10 and an adjusted area of 10. actualReduction reports the
        /// amount applied and stays 0 while the feature is off.
        /// </summary>
        public static float AdjustRequirement(float requiredArea, Room room, RoomSpaceReworkedSettings settings, out float actualReduction)
        {
            actualReduction = 0f;
            float adjustedRequiredArea = requiredArea;

            if (settings != null && settings.royaltyLuxuryFurnitureReduction)
            {
                float luxuryBonus = RoyaltyLuxuryFurnitureUtility.CalculateLuxuryFurnitureBonus(room);
                float maxAllowedReduction = requiredArea * Mathf.Clamp01(settings.royaltyMaxReduction);
                actualReduction = Mathf.Min(luxuryBonus, maxAllowedReduction);
                adjustedRequiredArea = Mathf.Max(0f, requiredArea - actualReduction);
            }

            return adjustedRequiredArea;
        }

        /// <summary>
        /// Fields are searched before properties, and the first member TryReadAreaMember accepts
        /// supplies the value; a type with several area-like members yields whichever comes first
        /// in reflection order.
        /// </summary>
        private static bool TryGetRequiredArea(object instance, out float requiredArea)
        {
            requiredArea = 0f;
            if (instance == null)
            {
                return false;
            }

            Type type = instance.GetType();
            FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                // The getter is passed as a lambda, so the value is read only after the name and
                // type checks pass.
                if (TryReadAreaMember(field.Name, field.FieldType, () => field.GetValue(instance), out requiredArea))
                {
                    return true;
                }
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo property = properties[i];
                // Indexers and properties without a getter are skipped, since they can't be read
                // without arguments.
                if (property.GetIndexParameters().Length != 0 || property.GetGetMethod(true) == null)
                {
                    continue;
                }

                if (TryReadAreaMember(property.Name, property.PropertyType, () => property.GetValue(instance, null), out requiredArea))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts only members whose lowercased name contains an area word and whose type is int,
        /// float, double, short or long, then converts the value to float. Null values, values
        /// outside the open range 0 to 10000, and getter exceptions are rejected, so the search
        /// moves on to the next member.
        /// </summary>
        private static bool TryReadAreaMember(string name, Type valueType, Func<object> getter, out float value)
        {
            value = 0f;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            string lower = name.ToLowerInvariant();
            if (!lower.Contains("area") && !lower.Contains("space") && !lower.Contains("size") && !lower.Contains("cellcount") && !lower.Contains("cell_count"))
            {
                return false;
            }

            if (valueType != typeof(int) && valueType != typeof(float) && valueType != typeof(double) && valueType != typeof(short) && valueType != typeof(long))
            {
                return false;
            }

            try
            {
                object raw = getter();
                if (raw == null)
                {
                    return false;
                }
                value = Convert.ToSingle(raw);
                return value > 0f && value < 10000f;
            }
            catch
            {
                return false;
            }
        }
    }
}
