/*
 * Finds the pawn assigned to a bed or throne, that pawn's noble title and the title's room-area
 * requirement. Most of this works by reflection, probing member names through Harmony's
 * AccessTools and GetFields/GetProperties. GetAssignedPawnInfo chains TryGetAssignedPawn,
 * TryGetBestTitleDef and GetDefLabel. Requirement lookups go through TryFindAreaRequirement, which
 * collects objects from title members whose names suggest rooms. It then reads the first numeric
 * member named like an area that falls between 0 and 10000. Failures are swallowed by SafeGet and
 * empty catch blocks, so a missing member gives null or false instead of an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public static class RoyaltyAssignedPawnUtility
    {
        public static RoyaltyAssignedPawnInfo GetAssignedPawnInfo(Thing thing)
        {
            // Starts from a default struct, so Pawn, TitleDef and TitleLabel stay null whenever an
            // early return happens.
            RoyaltyAssignedPawnInfo info = default(RoyaltyAssignedPawnInfo);
            info.Pawn = TryGetAssignedPawn(thing);

            // Titles are looked up only when there is a pawn and Royalty is active. Otherwise
            // TitleDef stays null, and the report treats that as "no title".
            if (info.Pawn == null || !ModsConfig.RoyaltyActive)
            {
                return info;
            }

            info.TitleDef = TryGetBestTitleDef(info.Pawn);
            info.TitleLabel = GetDefLabel(info.TitleDef);
            return info;
        }

        public static bool TryGetRequirementForThing(Thing sourceThing, object titleDef, out float requiredArea)
        {
            requiredArea = 0f;
            if (sourceThing == null || titleDef == null)
            {
                return false;
            }

            // Anything not bed-like is looked up with the "throne" keyword.
            string keyword = IsBedLike(sourceThing) ? "bed" : "throne";
            return TryFindAreaRequirement(titleDef, keyword, out requiredArea);
        }

        public static bool TryGetRequirementForKind(object titleDef, string keyword, out float requiredArea)
        {
            requiredArea = 0f;
            if (titleDef == null || string.IsNullOrEmpty(keyword))
            {
                return false;
            }

            return TryFindAreaRequirement(titleDef, keyword, out requiredArea);
        }

        public static bool IsThroneLike(Thing thing)
        {
            if (thing == null || thing.def == null)
            {
                return false;
            }

            // Matches "throne" anywhere in the lowercase defName or label. Null parts become empty
            // strings, so a def with neither field simply fails the check.
            string text = ((thing.def.defName ?? string.Empty) + ' ' + (thing.def.label ?? string.Empty)).ToLowerInvariant();
            return text.Contains("throne");
        }

        public static bool IsBedLike(Thing thing)
        {
            if (thing == null)
            {
                return false;
            }

            // Any Building_Bed, including subclasses, qualifies before the name check. Other
            // things qualify if "bed" appears anywhere in their defName or label.
            if (thing is Building_Bed)
            {
                return true;
            }

            string text = (thing.def?.defName ?? string.Empty) + ' ' + (thing.def?.label ?? string.Empty);
            return text.ToLowerInvariant().Contains("bed");
        }

        private static Pawn TryGetAssignedPawn(Thing thing)
        {
            if (thing == null)
            {
                return null;
            }

            Building_Bed bed = thing as Building_Bed;
            if (bed != null)
            {
                try
                {
                    // For beds, the first listed owner is the pawn reported. Exceptions while
                    // reading owners are ignored, and the component scan below runs instead.
                    if (bed.OwnersForReading != null && bed.OwnersForReading.Count > 0)
                    {
                        return bed.OwnersForReading[0];
                    }
                }
                catch
                {
                }
            }

            try
            {
                ThingWithComps thingWithComps = thing as ThingWithComps;
                if (thingWithComps != null)
                {
                    // Scans every component for an AssignedPawnsForReading or AssignedPawns
                    // member. It returns the first element of the first such list whose first
                    // element is not null. An exception anywhere ends the scan with null.
                    foreach (ThingComp comp in thingWithComps.AllComps)
                    {
                        if (comp == null)
                        {
                            continue;
                        }

                        object assignedObject = TryGetMemberValue(comp, "AssignedPawnsForReading") ?? TryGetMemberValue(comp, "AssignedPawns");
                        IEnumerable<Pawn> pawns = assignedObject as IEnumerable<Pawn>;
                        if (pawns != null)
                        {
                            Pawn pawn = pawns.FirstOrDefault();
                            if (pawn != null)
                            {
                                return pawn;
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private static object TryGetBestTitleDef(Pawn pawn)
        {
            // The pawn's "royalty" member is read reflectively. If it is missing or null, the pawn
            // is treated as having no title.
            object royaltyTracker = TryGetMemberValue(pawn, "royalty");
            if (royaltyTracker == null)
            {
                return null;
            }

            // Method names are tried in this order, and only parameterless overloads are found.
            // The first non-null result is used, reduced to its def by ExtractDef.
            string[] methodNames = new string[] { "GetCurrentTitle", "MostSeniorTitle", "GetBestTitle", "HighestTitle" };
            for (int i = 0; i < methodNames.Length; i++)
            {
                object value = TryInvokeNoArg(royaltyTracker, methodNames[i]);
                if (value != null)
                {
                    return ExtractDef(value);
                }
            }

            // Fallback when none of the methods exist or all return null: the last element of the
            // title list is taken. An empty list passes null to ExtractDef, which returns null.
            object titlesObject = TryGetMemberValue(royaltyTracker, "AllTitlesForReading") ?? TryGetMemberValue(royaltyTracker, "titles");
            IEnumerable titles = titlesObject as IEnumerable;
            if (titles != null)
            {
                object last = null;
                foreach (object item in titles)
                {
                    last = item;
                }

                return ExtractDef(last);
            }

            return null;
        }

        private static object ExtractDef(object obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Prefers a "def" member, then "titleDef". If neither exists, the object itself is
            // returned, on the assumption that it already is the def.
            object def = TryGetMemberValue(obj, "def") ?? TryGetMemberValue(obj, "titleDef");
            return def ?? obj;
        }

        /// <summary>
        /// Scans every instance field and property of the title def and gathers candidate objects
        /// from those with fitting names. The first candidate that yields an area wins. Only if
        /// none does is the def itself searched for an area member. Members that throw read as null
        /// and are skipped.
        /// </summary>
        private static bool TryFindAreaRequirement(object titleDef, string keyword, out float requiredArea)
        {
            requiredArea = 0f;
            Type type = titleDef.GetType();
            List<object> candidates = new List<object>();

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                object value = SafeGet(() => field.GetValue(titleDef));
                CollectRequirementCandidates(field.Name, value, keyword, candidates);
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo prop = properties[i];
                // Indexers and properties without a getter can't be read without arguments, so
                // they are skipped.
                if (prop.GetIndexParameters().Length > 0 || prop.GetGetMethod(true) == null)
                {
                    continue;
                }

                object value = SafeGet(() => prop.GetValue(titleDef, null));
                CollectRequirementCandidates(prop.Name, value, keyword, candidates);
            }

            for (int i = 0; i < candidates.Count; i++)
            {
                if (TryReadAreaFromObject(candidates[i], out requiredArea))
                {
                    return true;
                }
            }

            return TryReadAreaFromObject(titleDef, out requiredArea);
        }

        private static void CollectRequirementCandidates(string memberName, object value, string keyword, List<object> output)
        {
            if (value == null || output == null)
            {
                return;
            }

            string name = (memberName ?? string.Empty).ToLowerInvariant();
            // Only names holding the keyword and "room" or "requirement" qualify, so a bed reads
            // the bedroom requirements and a throne the throne-room ones, whatever their order.
            bool nameMatches = name.Contains(keyword) && (name.Contains("room") || name.Contains("requirement"));
            if (!nameMatches)
            {
                return;
            }

            IEnumerable enumerable = value as IEnumerable;
            // Collections are flattened into their non-null items. Strings are IEnumerable too, so
            // they are excluded here and added as a single value.
            if (enumerable != null && !(value is string))
            {
                foreach (object item in enumerable)
                {
                    if (item != null)
                    {
                        output.Add(item);
                    }
                }
            }
            else
            {
                output.Add(value);
            }
        }

        private static bool TryReadAreaFromObject(object obj, out float area)
        {
            area = 0f;
            if (obj == null)
            {
                return false;
            }

            Type type = obj.GetType();
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                // Fields are tried before properties; the first member that passes
                // TryReadAreaMember decides the area.
                if (TryReadAreaMember(field.Name, field.FieldType, () => field.GetValue(obj), out area))
                {
                    return true;
                }
            }

            PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo prop = properties[i];
                if (prop.GetIndexParameters().Length > 0 || prop.GetGetMethod(true) == null)
                {
                    continue;
                }

                if (TryReadAreaMember(prop.Name, prop.PropertyType, () => prop.GetValue(obj, null), out area))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryReadAreaMember(string name, Type valueType, Func<object> getter, out float value)
        {
            value = 0f;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            string lower = name.ToLowerInvariant();
            // The member name must contain one of these substrings, case-insensitively. For
            // example, "minArea" or "roomSize" pass, while "count" alone does not.
            if (!lower.Contains("area") && !lower.Contains("space") && !lower.Contains("size") && !lower.Contains("cellcount") && !lower.Contains("cell_count"))
            {
                return false;
            }

            // Only exact int, float, double, short or long types are accepted. Nullable, byte and
            // decimal members are ignored.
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
                // Only values strictly between 0 and 10000 count. A zero or negative value fails,
                // and the caller moves on to the next member.
                return value > 0f && value < 10000f;
            }
            catch
            {
                return false;
            }
        }

        private static object TryGetMemberValue(object obj, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            Type type = obj.GetType();
            // Fields take precedence over properties with the same name. Properties that need
            // indexer arguments are ignored.
            FieldInfo field = AccessTools.Field(type, name);
            if (field != null)
            {
                return SafeGet(() => field.GetValue(obj));
            }

            PropertyInfo prop = AccessTools.Property(type, name);
            if (prop != null && prop.GetIndexParameters().Length == 0)
            {
                return SafeGet(() => prop.GetValue(obj, null));
            }

            return null;
        }

        private static object TryInvokeNoArg(object obj, string name)
        {
            if (obj == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            // The empty Type array selects the parameterless overload only. Any exception thrown
            // inside the invoked method is caught by SafeGet and returned as null.
            MethodInfo method = AccessTools.Method(obj.GetType(), name, Type.EmptyTypes);
            if (method == null)
            {
                return null;
            }

            return SafeGet(() => method.Invoke(obj, null));
        }

        private static string GetDefLabel(object def)
        {
            if (def == null)
            {
                return string.Empty;
            }

            // Tries LabelCap first, then label with its first letter capitalized, then the raw
            // defName. If none exist, the result is empty, and the report shows "Unknown" instead.
            object labelCap = TryGetMemberValue(def, "LabelCap");
            if (labelCap != null)
            {
                return labelCap.ToString();
            }

            object label = TryGetMemberValue(def, "label");
            if (label != null)
            {
                return label.ToString().CapitalizeFirst();
            }

            object defName = TryGetMemberValue(def, "defName");
            return defName == null ? string.Empty : defName.ToString();
        }

        /// <summary>
        /// Any exception from the getter, including reflection and invocation errors, turns into a
        /// null result.
        /// </summary>
        private static object SafeGet(Func<object> getter)
        {
            try
            {
                return getter();
            }
            catch
            {
                return null;
            }
        }
    }
}
