/*
 * Holds the tunable numbers for the space score and the Royalty requirement changes, saves and
 * loads them, and draws the settings window. Three value sets sit side by side: the live public
 * fields, the Default constants, and the Vanilla constants. The Default constants serve both as
 * save fallbacks and as the mod-defaults preset. The Vanilla constants form the vanilla preset.
 * The window writes straight into the live fields through ref sliders and checkboxes, so the next
 * calculation that reads them sees the change.
 */
using UnityEngine;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public class RoomSpaceReworkedSettings : ModSettings
    {
        /// <summary>
        /// Weight per free cell; the calculator multiplies the free cell count by this.
        /// </summary>
        public float freeCellValue = DefaultFreeCellValue;
        /// <summary>
        /// Weight per occupied cell. Its default is higher than the free weight, so without the
        /// crowding penalty a furnished cell adds more to the base score than an empty one.
        /// </summary>
        public float occupiedCellValue = DefaultOccupiedCellValue;
        /// <summary>
        /// Free-cell share below which the score is scaled down; 0 disables the penalty.
        /// </summary>
        public float minimumFreeRatio = DefaultMinimumFreeRatio;
        /// <summary>
        /// Multiplier for a room with no free cells at all; it rises linearly to 1 as the free
        /// share reaches minimumFreeRatio.
        /// </summary>
        public float minimumPenaltyMultiplier = DefaultMinimumPenaltyMultiplier;

        public bool royaltyApplyEffectiveSpace = DefaultRoyaltyApplyEffectiveSpace;
        public bool royaltyLuxuryFurnitureReduction = DefaultRoyaltyLuxuryFurnitureReduction;
        /// <summary>
        /// Cap on the luxury reduction as a fraction of the required area; AdjustRequirement clamps
        /// it to 0..1.
        /// </summary>
        public float royaltyMaxReduction = DefaultRoyaltyMaxReduction;
        /// <summary>
        /// Inputs to the luxury furniture bonus; the window shows them only while the luxury
        /// reduction is switched on.
        /// </summary>
        public float royaltyLuxuryValueThreshold = DefaultRoyaltyLuxuryValueThreshold;
        public float royaltyLuxuryBonusPerDoubling = DefaultRoyaltyLuxuryBonusPerDoubling;

        public const float DefaultFreeCellValue = 1.4f;
        public const float DefaultOccupiedCellValue = 1.75f;
        public const float DefaultMinimumFreeRatio = 0.35f;
        public const float DefaultMinimumPenaltyMultiplier = 0.45f;
        public const bool DefaultRoyaltyApplyEffectiveSpace = true;
        public const bool DefaultRoyaltyLuxuryFurnitureReduction = true;
        public const float DefaultRoyaltyMaxReduction = 0.50f;
        public const float DefaultRoyaltyLuxuryValueThreshold = 1000f;
        public const float DefaultRoyaltyLuxuryBonusPerDoubling = 3f;

        /// <summary>
        /// Preset used by ResetToVanilla. A ratio of 0 disables the crowding penalty. Both Royalty
        /// switches off make the requirement prefix defer to the original method every time.
        /// </summary>
        public const float VanillaFreeCellValue = 1.4f;
        public const float VanillaOccupiedCellValue = 0.5f;
        public const float VanillaMinimumFreeRatio = 0f;
        public const float VanillaMinimumPenaltyMultiplier = 1f;
        public const bool VanillaRoyaltyApplyEffectiveSpace = false;
        public const bool VanillaRoyaltyLuxuryFurnitureReduction = false;

        /// <summary>
        /// Each key is paired with its Default constant, so a key absent from the saved config
        /// loads the mod default. Renaming a key loses the player's saved value for it.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref freeCellValue, "freeCellValue", DefaultFreeCellValue);
            Scribe_Values.Look(ref occupiedCellValue, "occupiedCellValue", DefaultOccupiedCellValue);
            Scribe_Values.Look(ref minimumFreeRatio, "minimumFreeRatio", DefaultMinimumFreeRatio);
            Scribe_Values.Look(ref minimumPenaltyMultiplier, "minimumPenaltyMultiplier", DefaultMinimumPenaltyMultiplier);
            Scribe_Values.Look(ref royaltyApplyEffectiveSpace, "royaltyApplyEffectiveSpace", DefaultRoyaltyApplyEffectiveSpace);
            Scribe_Values.Look(ref royaltyLuxuryFurnitureReduction, "royaltyLuxuryFurnitureReduction", DefaultRoyaltyLuxuryFurnitureReduction);
            Scribe_Values.Look(ref royaltyMaxReduction, "royaltyMaxReduction", DefaultRoyaltyMaxReduction);
            Scribe_Values.Look(ref royaltyLuxuryValueThreshold, "royaltyLuxuryValueThreshold", DefaultRoyaltyLuxuryValueThreshold);
            Scribe_Values.Look(ref royaltyLuxuryBonusPerDoubling, "royaltyLuxuryBonusPerDoubling", DefaultRoyaltyLuxuryBonusPerDoubling);
            base.ExposeData();
        }

        /// <summary>
        /// Lays the window out top to bottom in one Listing_Standard. The Royalty block appears
        /// only when Royalty is active, and its three sliders only while the luxury reduction is
        /// checked. Hidden values are still saved.
        /// </summary>
        public void DoWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.Label("RoomSpaceReworked_CoreSettings".Translate());
            DrawSlider(listing, "RoomSpaceReworked_FreeCellValue".Translate(), "RoomSpaceReworked_FreeCellValueDesc".Translate(), ref freeCellValue, 0f, 5f, "0.00");
            DrawSlider(listing, "RoomSpaceReworked_OccupiedCellValue".Translate(), "RoomSpaceReworked_OccupiedCellValueDesc".Translate(), ref occupiedCellValue, 0f, 5f, "0.00");
            // "P0" makes DrawSlider show a percentage, e.g. 0.35 as 35%.
            DrawSlider(listing, "RoomSpaceReworked_MinimumFreeRatio".Translate(), "RoomSpaceReworked_MinimumFreeRatioDesc".Translate(), ref minimumFreeRatio, 0f, 1f, "P0");
            DrawSlider(listing, "RoomSpaceReworked_MinimumPenaltyMultiplier".Translate(), "RoomSpaceReworked_MinimumPenaltyMultiplierDesc".Translate(), ref minimumPenaltyMultiplier, 0f, 1f, "P0");

            if (ModsConfig.RoyaltyActive)
            {
                listing.GapLine();
                listing.Label("RoomSpaceReworked_RoyaltySettings".Translate());
                listing.CheckboxLabeled("RoomSpaceReworked_RoyaltyApplyEffectiveSpace".Translate(), ref royaltyApplyEffectiveSpace, "RoomSpaceReworked_RoyaltyApplyEffectiveSpaceDesc".Translate());
                listing.CheckboxLabeled("RoomSpaceReworked_RoyaltyLuxuryFurnitureReduction".Translate(), ref royaltyLuxuryFurnitureReduction, "RoomSpaceReworked_RoyaltyLuxuryFurnitureReductionDesc".Translate());

                if (royaltyLuxuryFurnitureReduction)
                {
                    DrawSlider(listing, "RoomSpaceReworked_RoyaltyLuxuryValueThreshold".Translate(), "RoomSpaceReworked_RoyaltyLuxuryValueThresholdDesc".Translate(), ref royaltyLuxuryValueThreshold, 1f, 10000f, "0");
                    DrawSlider(listing, "RoomSpaceReworked_RoyaltyLuxuryBonusPerDoubling".Translate(), "RoomSpaceReworked_RoyaltyLuxuryBonusPerDoublingDesc".Translate(), ref royaltyLuxuryBonusPerDoubling, 0f, 25f, "0.00");
                    // The slider stops at 95%, so from the window the requirement can be cut by at
                    // most that share, though AdjustRequirement would accept up to 100%.
                    DrawSlider(listing, "RoomSpaceReworked_RoyaltyMaxReduction".Translate(), "RoomSpaceReworked_RoyaltyMaxReductionDesc".Translate(), ref royaltyMaxReduction, 0f, 0.95f, "P0");
                }
            }

            listing.Gap();
            // The buttons overwrite the live fields at once, so the sliders show the new values on
            // the next draw.
            if (listing.ButtonText("RoomSpaceReworked_ResetModDefaults".Translate()))
            {
                ResetToModDefaults();
            }

            if (listing.ButtonText("RoomSpaceReworked_ResetVanilla".Translate()))
            {
                ResetToVanilla();
            }

            listing.End();
        }

        private void ResetToModDefaults()
        {
            freeCellValue = DefaultFreeCellValue;
            occupiedCellValue = DefaultOccupiedCellValue;
            minimumFreeRatio = DefaultMinimumFreeRatio;
            minimumPenaltyMultiplier = DefaultMinimumPenaltyMultiplier;
            royaltyApplyEffectiveSpace = DefaultRoyaltyApplyEffectiveSpace;
            royaltyLuxuryFurnitureReduction = DefaultRoyaltyLuxuryFurnitureReduction;
            royaltyMaxReduction = DefaultRoyaltyMaxReduction;
            royaltyLuxuryValueThreshold = DefaultRoyaltyLuxuryValueThreshold;
            royaltyLuxuryBonusPerDoubling = DefaultRoyaltyLuxuryBonusPerDoubling;
        }

        /// <summary>
        /// Restores the vanilla preset for the core and switch values. The three Royalty tuning
        /// numbers have no vanilla constants and return to mod defaults; they have no effect while
        /// the luxury reduction is off.
        /// </summary>
        private void ResetToVanilla()
        {
            freeCellValue = VanillaFreeCellValue;
            occupiedCellValue = VanillaOccupiedCellValue;
            minimumFreeRatio = VanillaMinimumFreeRatio;
            minimumPenaltyMultiplier = VanillaMinimumPenaltyMultiplier;
            royaltyApplyEffectiveSpace = VanillaRoyaltyApplyEffectiveSpace;
            royaltyLuxuryFurnitureReduction = VanillaRoyaltyLuxuryFurnitureReduction;
            royaltyMaxReduction = DefaultRoyaltyMaxReduction;
            royaltyLuxuryValueThreshold = DefaultRoyaltyLuxuryValueThreshold;
            royaltyLuxuryBonusPerDoubling = DefaultRoyaltyLuxuryBonusPerDoubling;
        }

        /// <summary>
        /// Shows the label with the current value, then a 24-pixel slider whose tooltip holds the
        /// description, and writes the slider result back through value. "P0" is special-cased to
        /// ToStringPercent; any other format goes to float.ToString. The 8-pixel gap separates
        /// rows.
        /// </summary>
        private static void DrawSlider(Listing_Standard listing, string label, string description, ref float value, float min, float max, string format)
        {
            string valueText = format == "P0" ? value.ToStringPercent() : value.ToString(format);
            listing.Label(label + ": " + valueText);
            Rect rect = listing.GetRect(24f);
            TooltipHandler.TipRegion(rect, description);
            value = Widgets.HorizontalSlider(rect, value, min, max, true);
            listing.Gap(8f);
        }
    }
}
