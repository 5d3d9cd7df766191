/*
 * Mod entry point: loads the saved settings into a static field, applies every Harmony patch
 * attribute in this assembly, then attempts the reflection-based Royalty requirement patches, and
 * hands the settings window to the settings object.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public class RoomSpaceReworkedMod : Mod
    {
        private static readonly Harmony Harmony = new Harmony("modauthor.landalio.roomspacereworked");

        public static RoomSpaceReworkedSettings Settings;

        public RoomSpaceReworkedMod(ModContentPack content) : base(content)
        {
            // Assigned before any patching, so patched code reads the configured values rather
            // than falling back to defaults.
            Settings = GetSettings<RoomSpaceReworkedSettings>();
            Harmony.PatchAll(Assembly.GetExecutingAssembly());
            RoyaltySupport.TryPatch(Harmony);
        }

        public override string SettingsCategory()
        {
            return "RoomSpaceReworked_SettingsCategory".Translate();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Settings.DoWindowContents(inRect);
        }
    }
}
