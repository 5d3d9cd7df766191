/*
 * Scans all loaded types at runtime and keeps those whose name contains RoomRequirement and that
 * look area-related by their own name or their numeric member names. It attaches the shared
 * Patch_RoyaltyRoomAreaRequirement prefix to their instance bool methods that take a Room and are
 * named like Met, Satisfied or Valid. It also holds a postfix that appends a room evaluation gizmo
 * when RoomEvaluationUtility allows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public static class RoyaltySupport
    {
        /// <summary>
        /// Set before the scan, so a second call never repeats it, even if the first found nothing
        /// or the prefix lookup failed.
        /// </summary>
        private static bool patched;

        public static void TryPatch(Harmony harmony)
        {
            if (patched || !ModsConfig.RoyaltyActive)
            {
                return;
            }

            patched = true;
            MethodInfo prefix = AccessTools.Method(typeof(Patch_RoyaltyRoomAreaRequirement), "Prefix");
            if (prefix == null)
            {
                return;
            }

            foreach (Type type in GenTypes.AllTypes)
            {
                // Skips this assembly so the mod's own types are never patched.
                if (type == null || type.Assembly == Assembly.GetExecutingAssembly())
                {
                    continue;
                }

                string typeName = type.FullName ?? type.Name;
                // Case-insensitive substring test, so any namespace or naming variant containing
                // RoomRequirement qualifies.
                if (typeName.IndexOf("RoomRequirement", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                if (!LooksLikeAreaRequirementType(type))
                {
                    continue;
                }

                foreach (MethodInfo method in AccessTools.GetDeclaredMethods(type))
                {
                    // Only instance methods returning bool qualify, because the prefix reads
                    // __instance and writes a bool __result.
                    if (method == null || method.IsStatic || method.IsAbstract || method.ReturnType != typeof(bool))
                    {
                        continue;
                    }

                    bool takesRoom = method.GetParameters().Any(p => p.ParameterType == typeof(Room));
                    if (!takesRoom)
                    {
                        continue;
                    }

                    string methodName = method.Name ?? string.Empty;
                    // Matched by case-insensitive substring, so any method name containing Met,
                    // Satisfied or Valid passes.
                    if (methodName.IndexOf("Met", StringComparison.OrdinalIgnoreCase) < 0
                        && methodName.IndexOf("Satisfied", StringComparison.OrdinalIgnoreCase) < 0
                        && methodName.IndexOf("Valid", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        continue;
                    }

                    // Exceptions are caught per method so one failure doesn't stop the remaining
                    // patches; the warning appears only in dev mode.
                    try
                    {
                        harmony.Patch(method, prefix: new HarmonyMethod(prefix));
                    }
                    catch (Exception ex)
                    {
                        if (Prefs.DevMode)
                        {
                            Log.Warning("[LANDALIO] Room Space Reworked: failed to patch Royalty requirement " + type.FullName + "." + method.Name + ": " + ex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True if the type name, or the name of any numeric instance field or non-indexed
        /// property, contains an area word. These are the same name and type tests
        /// TryReadAreaMember applies when reading the value.
        /// </summary>
        private static bool LooksLikeAreaRequirementType(Type type)
        {
            string typeName = type.FullName ?? type.Name;
            if (ContainsAreaWord(typeName))
            {
                return true;
            }

            foreach (MemberInfo member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                FieldInfo field = member as FieldInfo;
                if (field != null && IsNumericType(field.FieldType) && ContainsAreaWord(field.Name))
                {
                    return true;
                }

                PropertyInfo prop = member as PropertyInfo;
                if (prop != null && prop.GetIndexParameters().Length == 0 && IsNumericType(prop.PropertyType) && ContainsAreaWord(prop.Name))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool ContainsAreaWord(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            string lower = text.ToLowerInvariant();
            // Matching runs on lowercased text, e.g. "MinAreaSize" and "cellCount" both match.
            return lower.Contains("area") || lower.Contains("space") || lower.Contains("size") || lower.Contains("cellcount") || lower.Contains("cell_count");
        }

        private static bool IsNumericType(Type type)
        {
            return type == typeof(int) || type == typeof(float) || type == typeof(double) || type == typeof(short) || type == typeof(long);
        }
    }

    [HarmonyPatch(typeof(Thing), "GetGizmos")]
    public static class Patch_Thing_GetGizmos_RoomEvaluation
    {
        /// <summary>
        /// Leaves the gizmos untouched unless the utility approves the thing. Otherwise it appends
        /// the evaluation gizmo sequence after the originals, using an empty sequence when the
        /// original result is null.
        /// </summary>
        public static void Postfix(Thing __instance, ref IEnumerable<Gizmo> __result)
        {
            if (!RoomEvaluationUtility.ShouldShowRoomEvaluationGizmo(__instance))
            {
                return;
            }

            IEnumerable<Gizmo> original = __result ?? Enumerable.Empty<Gizmo>();
            __result = original.Concat(RoomEvaluationUtility.MakeRoomEvaluationGizmo(__instance));
        }
    }
}
