/*
 * Starts the mod once for every test, as the game does: a config file holding only some keys,
 * Royalty off at first (to see that the requirement is left alone), then on. Harmony patches and
 * the mod's statics are process-wide, so all tests share this fixture in one collection.
 */
using System;
using System.IO;
using HarmonyLib;
using LANDALIO.RoomSpaceReworked.Example;
using RimWorld;
using Verse;
using Xunit;

namespace LANDALIO.RoomSpaceReworked.Tests
{
    public class ModFixture
    {
        public ModFixture()
        {
            GenFilePaths.ConfigFolderPath = Path.Combine(Path.GetTempPath(), "RoomSpaceReworkedTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
            ModContentPack content = new ModContentPack(Program.FindRoot());
            File.WriteAllText(Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + content.FolderName + "_RoomSpaceReworkedMod.xml"),
                "<ModSettings><freeCellValue>2</freeCellValue><royaltyApplyEffectiveSpace>False</royaltyApplyEffectiveSpace></ModSettings>");

            ModsConfig.RoyaltyActive = false;
            Mod = new RoomSpaceReworkedMod(content);
            RoomSpaceReworkedSettings loaded = RoomSpaceReworkedMod.Settings;
            Loaded = (loaded.freeCellValue, loaded.royaltyApplyEffectiveSpace, loaded.occupiedCellValue, loaded.royaltyMaxReduction);
            MetPatchedWithRoyaltyInactive = Harmony.GetPatchInfo(AccessTools.Method(typeof(RoomRequirement_Area), "Met")) != null;

            ModsConfig.RoyaltyActive = true;
            RoyaltySupport.TryPatch(new Harmony("tests.roomspacereworked"));
        }

        public RoomSpaceReworkedMod Mod { get; }

        /// <summary>
        /// The values loaded at the start, before any test changes the mod's settings object.
        /// </summary>
        public (float FreeCellValue, bool ApplyEffectiveSpace, float OccupiedCellValue, float MaxReduction) Loaded { get; }

        public bool MetPatchedWithRoyaltyInactive { get; }
    }

    [CollectionDefinition("Mod")]
    public class ModCollection : ICollectionFixture<ModFixture>
    {
    }
}
