/*
 * One short test per job of the mod, through its own code as the game joins it, then the rules
 * those jobs rest on: free and occupied cells, the crowding penalty, the requirement's branches,
 * the button's conditions and the report's sections.
 */
using System;
using System.IO;
using System.Linq;
using LANDALIO.RoomSpaceReworked.Example;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace LANDALIO.RoomSpaceReworked.Tests
{
    [Collection("Mod")]
    public class RoomSpaceReworkedTests : IDisposable
    {
        private readonly ModFixture fixture;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console = Console.Out;
        private readonly MapFile map = MapFile.Read(Path.Combine(Program.FindRoot(), "example", "bedroom.txt"));

        /// <summary>
        /// xUnit builds a new instance for every test, so this constructor resets the shared
        /// statics each time: a fresh default settings object, Royalty on, and no open windows. A
        /// test that changes settings, turns Royalty off or opens a dialog therefore leaves nothing
        /// behind for the next one.
        /// </summary>
        public RoomSpaceReworkedTests(ModFixture fixture)
        {
            this.fixture = fixture;
            RoomSpaceReworkedMod.Settings = new RoomSpaceReworkedSettings();
            ModsConfig.RoyaltyActive = true;
            Find.WindowStack.Windows.Clear();
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
        }

        /// <summary>
        /// The x position tells apart buildings with the same def, such as the beds at x 1 and x
        /// 13. First throws if no building matches.
        /// </summary>
        private Building BuildingAt(string defName, int x)
        {
            return map.Buildings.First(b => b.def.defName == defName && b.Position.x == x);
        }

        /// <summary>
        /// Builds a room from an inline grid and finds it through the grid's Table building, so
        /// every grid passed here must hold a table.
        /// </summary>
        private static Room RoomOf(params string[] grid)
        {
            return MapFile.Parse(grid).Buildings.First(b => b.def.defName == "Table").GetRoom();
        }

        /// <summary>
        /// Checks the area requirement directly on the building's room, passing null as the second
        /// argument, so the patched Met is the one being tested.
        /// </summary>
        private static bool Met(Building building, int area)
        {
            return new RoomRequirement_Area { area = area }.Met(building.GetRoom(), null);
        }

        /// <summary>
        /// Clears the captured console output first, so the string returned holds only this draw of
        /// the settings window.
        /// </summary>
        private string DrawWindow()
        {
            output.GetStringBuilder().Clear();
            fixture.Mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));
            return output.ToString();
        }

        /// <summary>
        /// Expects exactly one Command_Action gizmo and exactly one open window, a
        /// Dialog_MessageBox, afterwards; Single throws otherwise.
        /// </summary>
        private string ClickEvaluate(Building building)
        {
            building.GetGizmos().OfType<Command_Action>().Single().action();
            return ((Dialog_MessageBox)Find.WindowStack.Windows.Single()).text;
        }

        [Fact]
        public void LoadingReadsSavedKeysWithDefaultsAndAnswersGetScore()
        {
            // The keys missing from the fixture's config file come back as the class defaults,
            // while the saved free cell value of 2 and the False switch are kept.
            Assert.Equal((2f, false, RoomSpaceReworkedSettings.DefaultOccupiedCellValue, RoomSpaceReworkedSettings.DefaultRoyaltyMaxReduction), fixture.Loaded);

            // The constructor has replaced the loaded settings with defaults, so the score counts
            // 1.4 per free cell, not 2. Two free cells and the table's one occupied cell give 2 ×
            // 1.4 + 1.75 = 4.55.
            Room room = RoomOf("#####", "#.t.#", "#####");
            Assert.Equal((2 * 1.4f) + 1.75f, new RoomStatWorker_Space().GetScore(room), 3);
        }

        [Fact]
        public void PawnAndFilthLeaveCellsFreeWhileBuildingsItemsAndPlantsOccupyThem()
        {
            RoomSpaceReport report = RoomSpaceCalculator.CalculateReport(BuildingAt("Bed", 1).GetRoom());

            Assert.Equal(5, report.FreeCells);
            Assert.Equal(4, report.OccupiedCells);
            Assert.Equal(9, report.UsableCells);
            // 5 free × 1.4 + 4 occupied × 1.75 = 7 + 7 = 14.
            Assert.Equal(14f, report.EffectiveSpace, 3);
        }

        [Fact]
        public void CrowdingPenaltyBelowMinimumFreeRatioAndNoneAtZero()
        {
            // Ten interior cells with 8 occupied and 2 free give a raw 2 × 1.4 + 8 × 1.75 = 16.8.
            // The free ratio of 0.2 is below the default minimum of 0.35, so the score drops to
            // 12.8.
            Room room = RoomOf("############", "#tiiiiiii..#", "############");
            Assert.Equal(12.8f, new RoomStatWorker_Space().GetScore(room), 1);

            // A minimum free ratio of zero leaves the multiplier at exactly 1, so the raw 16.8
            // stands.
            RoomSpaceReworkedMod.Settings.minimumFreeRatio = 0f;
            RoomSpaceReport report = RoomSpaceCalculator.CalculateReport(room);
            Assert.Equal(1f, report.PenaltyMultiplier);
            Assert.Equal(16.8f, report.EffectiveSpace, 3);
        }

        [Fact]
        public void WindowRowsFollowRoyaltyAndTheLuxurySwitch()
        {
            Assert.Equal("Room Space Reworked", fixture.Mod.SettingsCategory());
            Assert.Contains("Maximum reduction: 50%", DrawWindow());

            // A queued click is used up by the next draw. The second draw then shows the switch
            // turned off and the threshold row hidden.
            Listing_Standard.Clicks.Add("Luxury furniture reduction");
            DrawWindow();
            string hidden = DrawWindow();
            Assert.Contains("[ ] Luxury furniture reduction", hidden);
            Assert.DoesNotContain("Luxury value threshold", hidden);

            // With Royalty off, the whole Royalty section is left out, but the reset buttons are
            // still drawn.
            ModsConfig.RoyaltyActive = false;
            string withoutRoyalty = DrawWindow();
            Assert.DoesNotContain("Royalty title requirements", withoutRoyalty);
            Assert.Contains("<Reset to vanilla>", withoutRoyalty);
        }

        [Fact]
        public void ResetButtonsGiveTheVanillaPresetAndTheModDefaults()
        {
            // The asserts read this same reference after the clicks, so both reset buttons must
            // change the settings object in place rather than replace it.
            RoomSpaceReworkedSettings settings = RoomSpaceReworkedMod.Settings;
            Listing_Standard.Clicks.Add("Reset to vanilla");
            DrawWindow();
            Assert.Equal(0.5f, settings.occupiedCellValue);
            Assert.Equal(0f, settings.minimumFreeRatio);
            Assert.False(settings.royaltyApplyEffectiveSpace);
            Assert.False(settings.royaltyLuxuryFurnitureReduction);

            Listing_Standard.Clicks.Add("Reset to mod defaults");
            DrawWindow();
            Assert.Equal(1.75f, settings.occupiedCellValue);
            Assert.Equal(0.35f, settings.minimumFreeRatio);
            Assert.True(settings.royaltyApplyEffectiveSpace);
            Assert.True(settings.royaltyLuxuryFurnitureReduction);
        }

        [Fact]
        public void SaveThenLoadGivesBackEveryValue()
        {
            // The object from GetSettings is made current, so the window edits and WriteSettings
            // both act on the instance that gets written.
            RoomSpaceReworkedSettings saved = fixture.Mod.GetSettings<RoomSpaceReworkedSettings>();
            RoomSpaceReworkedMod.Settings = saved;
            saved.royaltyLuxuryFurnitureReduction = true;
            // These slider values are applied on the next draw and then cleared. This keeps the
            // second draw from applying them again.
            Listing_Standard.SliderValues["Minimum penalty"] = 0.2f;
            Listing_Standard.SliderValues["Maximum reduction"] = 3f;
            Listing_Standard.SliderValues["Luxury value"] = 500f;
            DrawWindow();
            Listing_Standard.SliderValues.Clear();
            // The second click turns off the luxury switch that was set to true above, which is
            // why false is expected after loading.
            Listing_Standard.Clicks.Add("Luxury furniture reduction");
            DrawWindow();
            saved.freeCellValue = 0.7f;
            saved.occupiedCellValue = 1.1f;
            saved.minimumFreeRatio = 0.6f;
            saved.royaltyApplyEffectiveSpace = true;
            saved.royaltyLuxuryBonusPerDoubling = 4f;
            fixture.Mod.WriteSettings();

            // Reads the file back from the fixture's temporary config folder. The maximum
            // reduction, dragged to 3, is expected back as 0.95.
            RoomSpaceReworkedSettings loaded = LoadedModManager.ReadModSettings<RoomSpaceReworkedSettings>(fixture.Mod.Content.FolderName, "RoomSpaceReworkedMod");
            Assert.Equal(
                new object[] { 0.7f, 1.1f, 0.6f, 0.2f, true, false, 0.95f, 500f, 4f },
                new object[] { loaded.freeCellValue, loaded.occupiedCellValue, loaded.minimumFreeRatio, loaded.minimumPenaltyMultiplier, loaded.royaltyApplyEffectiveSpace, loaded.royaltyLuxuryFurnitureReduction, loaded.royaltyMaxReduction, loaded.royaltyLuxuryValueThreshold, loaded.royaltyLuxuryBonusPerDoubling });
        }

        [Fact]
        public void RequirementPassesByEffectiveSpace()
        {
            // The bed's room has an effective space of 14, so 12 passes and 15 fails.
            Assert.True(Met(BuildingAt("Bed", 1), 12));
            Assert.False(Met(BuildingAt("Bed", 1), 15));
        }

        [Fact]
        public void RequirementPassesByTheLuxuryReductionUpToItsCap()
        {
            // The throne room scores 21.7 against 26 and still passes, because luxury lowers the
            // requirement by 5.72 to 20.28. A cap of 0.1 allows at most a 2.6 reduction, so the
            // requirement becomes 23.4 and the room fails.
            Assert.True(Met(BuildingAt("Throne", 5), 26));

            RoomSpaceReworkedMod.Settings.royaltyMaxReduction = 0.1f;
            Assert.False(Met(BuildingAt("Throne", 5), 26));
        }

        [Fact]
        public void RawCellCountIsComparedWithTheLoweredAreaWhenEffectiveSpaceIsOff()
        {
            // With effective space off, the bed room's 9 raw cells fail an area of 12.
            RoomSpaceReworkedMod.Settings.royaltyApplyEffectiveSpace = false;
            Assert.False(Met(BuildingAt("Bed", 1), 12));
            Assert.True(Met(BuildingAt("Throne", 5), 20));
        }

        [Fact]
        public void BothRoyaltySwitchesOffDeferToTheOriginal()
        {
            // With both switches off, the raw 9 cells fail 12 but pass at exactly 9.
            RoomSpaceReworkedMod.Settings.royaltyApplyEffectiveSpace = false;
            RoomSpaceReworkedMod.Settings.royaltyLuxuryFurnitureReduction = false;
            Assert.False(Met(BuildingAt("Bed", 1), 12));
            Assert.True(Met(BuildingAt("Bed", 1), 9));
        }

        [Fact]
        public void RoyaltyInactiveLeavesMetUnpatched()
        {
            // This flag was recorded in the fixture before Royalty was turned on and the patch was
            // applied.
            Assert.False(fixture.MetPatchedWithRoyaltyInactive);
        }

        [Fact]
        public void EvaluateButtonOnlyOnEnclosedBedsAndThrones()
        {
            Assert.Single(BuildingAt("Bed", 1).GetGizmos());
            Assert.Single(BuildingAt("Throne", 5).GetGizmos());
            Assert.Empty(BuildingAt("Table", 2).GetGizmos());
            Assert.Empty(BuildingAt("Sculpture", 9).GetGizmos());
            Assert.Empty(BuildingAt("Bed", 13).GetGizmos());
        }

        [Fact]
        public void BedReportHoldsEverySection()
        {
            string report = ClickEvaluate(BuildingAt("Bed", 1));
            foreach (string part in new[] { "Owner: <color=#FF9E38>Alice</color>", "Title: <color=#C794FF>Count</color>", "Bedroom effective space: 14 (base 14)", "Crowding penalty: -0%", "Occupied cells: 4", "Free cells: 5 (56%)", "Bedroom requirement: room 14 / required 12 (base 12): <color=#59FF59>Pass</color>", "Luxury bonus</color>: 0", "No luxury furnishings" })
            {
                Assert.Contains(part, report);
            }

            // The first dialog must be closed, because ClickEvaluate expects exactly one window.
            Find.WindowStack.Windows.Clear();
            ModsConfig.RoyaltyActive = false;
            report = ClickEvaluate(BuildingAt("Bed", 1));
            Assert.Contains("Royalty is disabled", report);
            Assert.DoesNotContain("requirement", report);
        }

        [Fact]
        public void ThroneReportReadsTheThroneRoomAreaAndListsLuxuryLargestFirst()
        {
            string report = ClickEvaluate(BuildingAt("Throne", 5));
            Assert.Contains("Assigned: <color=#FF9E38>Alice</color>", report);
            // 26 − (3.97 + 1.75) = 20.28.
            Assert.Contains("Throne room requirement: room 21.7 / required 20.28 (base 26)", report);
            Assert.Contains("-5.72", report);
            // Comparing ordinal positions checks that the sculpture, with the higher value, is
            // listed before the throne.
            Assert.True(report.IndexOf("Sculpture (value 2500): <color=#73FF73>+3.97", StringComparison.Ordinal) < report.IndexOf("Throne (value 1500): <color=#73FF73>+1.75", StringComparison.Ordinal));
        }

        [Fact]
        public void NoRoomAtClickTimeGivesARejectMessageAndNoDialog()
        {
            Building bed = BuildingAt("Bed", 1);
            // The command is taken while the bed is spawned, and then run after DeSpawn, so its
            // action finds no room at click time.
            Command_Action command = bed.GetGizmos().OfType<Command_Action>().Single();
            bed.DeSpawn();
            command.action();

            Assert.Empty(Find.WindowStack.Windows);
            // The reject message reaches the captured console output instead of opening a window.
            Assert.Contains("Message (RejectInput): There is no room to evaluate here.", output.ToString());
        }
    }
}
