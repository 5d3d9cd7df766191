/*
 * Builds the in-game room report for beds and thrones. ShouldShowRoomEvaluationGizmo decides
 * whether the button appears, and MakeRoomEvaluationGizmo yields a command whose click opens a
 * message box. On click, ShowRoomEvaluationDialog gathers three inputs: a space report from
 * RoomSpaceCalculator, luxury furniture details when that setting is on, and the assigned pawn
 * with their title. BuildReportText then joins sections of localized lines, separated by blank
 * lines. The sections are owner and title, space and penalty, the title requirement verdict when
 * Royalty is active, and the luxury bonus with its item list. Colorize wraps text segments in
 * Verse color tags.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace LANDALIO.RoomSpaceReworked
{
    public static class RoomEvaluationUtility
    {
        /// <summary>
        /// Tints used only through Colorize in the report text: names, titles, pass/fail verdicts,
        /// unset or unknown values, the crowding penalty and luxury bonuses.
        /// </summary>
        private static readonly Color PawnNameColor = new Color(1.00f, 0.62f, 0.22f);
        private static readonly Color TitleColor = new Color(0.78f, 0.58f, 1.00f);
        private static readonly Color PassColor = new Color(0.35f, 1.00f, 0.35f);
        private static readonly Color FailColor = new Color(1.00f, 0.25f, 0.25f);
        private static readonly Color UnsetColor = new Color(0.65f, 0.65f, 0.65f);
        private static readonly Color PenaltyColor = new Color(1.00f, 0.35f, 0.25f);
        private static readonly Color LuxuryHeaderColor = new Color(1.00f, 0.85f, 0.25f);
        private static readonly Color BonusColor = new Color(0.45f, 1.00f, 0.45f);

        public static bool ShouldShowRoomEvaluationGizmo(Thing thing)
        {
            // Unspawned or destroyed things have no map to look a room up on, so the button is
            // withheld before any room query.
            if (thing == null || thing.Destroyed || !thing.Spawned || thing.Map == null || thing.def == null)
            {
                return false;
            }

            Room room = thing.GetRoom(RegionType.Set_All);
            // A room that touches the map edge is rejected, so the button only shows for rooms
            // that are enclosed on every side.
            if (room == null || room.TouchesMapEdge)
            {
                return false;
            }

            // Both checks match by name as well as by type, so a bed, a bedroll or anything
            // labelled "throne" qualifies.
            return RoyaltyAssignedPawnUtility.IsBedLike(thing) || RoyaltyAssignedPawnUtility.IsThroneLike(thing);
        }

        public static IEnumerable<Gizmo> MakeRoomEvaluationGizmo(Thing thing)
        {
            // Exactly one command is yielded. Its lambda captures the thing, not the room, so the
            // room is resolved again when the button is clicked.
            yield return new Command_Action
            {
                defaultLabel = "RoomSpaceReworked_EvaluateRoom".Translate(),
                action = () => ShowRoomEvaluationDialog(thing)
            };
        }

        private static void ShowRoomEvaluationDialog(Thing thing)
        {
            // The room is looked up again at click time. Unlike the gizmo check, the map-edge
            // condition is not repeated here; only a null room aborts, with a reject-input message
            // and no dialog.
            Room room = thing == null ? null : thing.GetRoom(RegionType.Set_All);
            if (room == null)
            {
                Messages.Message("RoomSpaceReworked_NoRoomForReport".Translate(), MessageTypeDefOf.RejectInput, false);
                return;
            }

            // If the mod's settings object is null, a default-constructed instance supplies every
            // setting, so the report still renders.
            RoomSpaceReworkedSettings settings = RoomSpaceReworkedMod.Settings ?? new RoomSpaceReworkedSettings();
            RoomSpaceReport report = RoomSpaceCalculator.CalculateReport(room);
            // With the luxury reduction disabled, the list is empty. The total bonus is then 0,
            // and the luxury section shows only the "no luxury furnishings" line.
            List<LuxuryFurnitureDetail> luxuryDetails = settings.royaltyLuxuryFurnitureReduction
                ? RoyaltyLuxuryFurnitureUtility.CalculateLuxuryFurnitureDetails(room)
                : new List<LuxuryFurnitureDetail>();
            RoyaltyAssignedPawnInfo pawnInfo = RoyaltyAssignedPawnUtility.GetAssignedPawnInfo(thing);

            string reportText = BuildReportText(thing, room, report, luxuryDetails, settings, pawnInfo);
            // The message box has a single, untranslated "OK" button and no other buttons or
            // callbacks.
            Dialog_MessageBox dialog = new Dialog_MessageBox(
                reportText,
                "OK",
                null,
                null,
                null,
                null,
                false,
                null,
                null,
                WindowLayer.Dialog);

            Find.WindowStack.Add(dialog);
        }

        private static string BuildReportText(
            Thing sourceThing,
            Room room,
            RoomSpaceReport report,
            List<LuxuryFurnitureDetail> luxuryDetails,
            RoomSpaceReworkedSettings settings,
            RoyaltyAssignedPawnInfo pawnInfo)
        {
            // This sums every detail, not just the 12 that get listed. The cap against the title
            // requirement is applied later, in BuildRequirementLine.
            float luxuryBonus = TotalLuxuryBonus(luxuryDetails);
            // Anything not bed-like is labelled a throne room. A thing that matches both checks is
            // therefore reported as a bedroom.
            string roomTypeLabel = RoyaltyAssignedPawnUtility.IsBedLike(sourceThing)
                ? "RoomSpaceReworked_Bedroom".Translate().ToString()
                : "RoomSpaceReworked_ThroneRoom".Translate().ToString();

            // Turns the multiplier into a percent reduction: 0.85 gives 15, which is later shown
            // as "-15%". A multiplier above 1 clamps to 0.
            float penaltyPercent = Mathf.Max(0f, (1f - report.PenaltyMultiplier) * 100f);
            List<string> parts = new List<string>();
            parts.AddRange(BuildAssignedPawnLines(sourceThing, room, report, luxuryBonus, settings, pawnInfo));
            // The separating blank line is added only when the pawn section produced text. That
            // section is empty when there is no pawn and the thing is neither bed- nor
            // throne-like.
            if (parts.Count > 0) parts.Add(string.Empty);
            parts.Add("RoomSpaceReworked_ReportEffectiveSpaceNamed".Translate(
                roomTypeLabel,
                report.EffectiveSpace.ToString("0.##"),
                report.BaseScore.ToString("0.##")).ToString());
            string penaltyText = "-" + penaltyPercent.ToString("0.#") + "%";
            // The 0.001 tolerance keeps a zero or rounding-level penalty uncoloured, so "-0%" is
            // not shown in red.
            if (penaltyPercent > 0.001f)
            {
                penaltyText = Colorize(penaltyText, PenaltyColor);
            }
            parts.Add("RoomSpaceReworked_ReportPenaltyPercent".Translate(
                penaltyText).ToString());
            parts.Add("RoomSpaceReworked_ReportOccupiedCells".Translate(report.OccupiedCells).ToString());
            parts.Add("RoomSpaceReworked_ReportFreeCellsWithRatio".Translate(
                report.FreeCells,
                report.FreeRatio.ToStringPercent()).ToString());

            // Title requirements exist only with Royalty, so the whole requirement block,
            // including its leading blank line, is skipped without it.
            if (ModsConfig.RoyaltyActive)
            {
                parts.Add(string.Empty);
                parts.AddRange(BuildRequirementLines(sourceThing, room, report, luxuryBonus, settings, pawnInfo));
            }

            parts.Add(string.Empty);
            // The bonus is shown negated because it lowers the required area. A total of 3.5
            // displays as a green "-3.5"; no bonus displays as a plain "0".
            string luxuryBonusText = luxuryBonus > 0.001f ? Colorize((-luxuryBonus).ToString("0.##"), BonusColor) : "0";
            parts.Add(Colorize("RoomSpaceReworked_ReportLuxuryBonusLabel".Translate().ToString(), LuxuryHeaderColor) + ": " + luxuryBonusText);
            parts.AddRange(BuildLuxuryDetailLines(luxuryDetails));

            return string.Join(System.Environment.NewLine, parts.ToArray());
        }

        private static IEnumerable<string> BuildAssignedPawnLines(
            Thing sourceThing,
            Room room,
            RoomSpaceReport report,
            float luxuryBonus,
            RoomSpaceReworkedSettings settings,
            RoyaltyAssignedPawnInfo pawnInfo)
        {
            bool isBed = RoyaltyAssignedPawnUtility.IsBedLike(sourceThing);
            bool isThrone = RoyaltyAssignedPawnUtility.IsThroneLike(sourceThing);
            // With no pawn, beds and thrones get different wording. A thing that is neither yields
            // no line at all.
            if (pawnInfo.Pawn == null)
            {
                if (isBed)
                    yield return Colorize("RoomSpaceReworked_ReportNoOwner".Translate().ToString(), UnsetColor);
                else if (isThrone)
                    yield return Colorize("RoomSpaceReworked_ReportNoAssignedPawn".Translate().ToString(), UnsetColor);
                yield break;
            }

            string pawnName = Colorize(pawnInfo.Pawn.LabelShortCap, PawnNameColor);
            // Only bed-like things use the "owner" wording; every other thing with a pawn gets the
            // "assigned pawn" wording.
            yield return isBed
                ? "RoomSpaceReworked_ReportOwner".Translate(pawnName).ToString()
                : "RoomSpaceReworked_ReportAssignedPawn".Translate(pawnName).ToString();

            // The Royalty check comes before the title check. Without Royalty, GetAssignedPawnInfo
            // never fills TitleDef, so this branch shows "Royalty disabled" rather than "no
            // title".
            if (!ModsConfig.RoyaltyActive)
            {
                yield return Colorize("RoomSpaceReworked_ReportRoyaltyDisabled".Translate().ToString(), UnsetColor);
                yield break;
            }

            if (pawnInfo.TitleDef == null)
            {
                yield return Colorize("RoomSpaceReworked_ReportNoTitle".Translate().ToString(), UnsetColor);
                yield break;
            }

            // A title def without any readable label still produces a line, using the translated
            // "Unknown" text.
            string title = string.IsNullOrEmpty(pawnInfo.TitleLabel)
                ? "RoomSpaceReworked_Unknown".Translate().ToString()
                : pawnInfo.TitleLabel;
            yield return "RoomSpaceReworked_ReportTitle".Translate(Colorize(title, TitleColor)).ToString();
        }

        private static IEnumerable<string> BuildRequirementLines(
            Thing sourceThing,
            Room room,
            RoomSpaceReport report,
            float luxuryBonus,
            RoomSpaceReworkedSettings settings,
            RoyaltyAssignedPawnInfo pawnInfo)
        {
            // Both a pawn and a title are required; otherwise the requirement section is empty
            // apart from its blank separator line.
            if (pawnInfo.Pawn == null || pawnInfo.TitleDef == null)
            {
                yield break;
            }

            // At most one line is produced. The bed check runs first, so a thing matching both
            // kinds is judged against the bedroom requirement.
            if (RoyaltyAssignedPawnUtility.IsBedLike(sourceThing))
            {
                yield return BuildRequirementLine(
                    sourceThing,
                    report,
                    luxuryBonus,
                    settings,
                    pawnInfo.TitleDef,
                    "bed",
                    "RoomSpaceReworked_BedroomRequirement".Translate().ToString());
            }
            else if (RoyaltyAssignedPawnUtility.IsThroneLike(sourceThing))
            {
                yield return BuildRequirementLine(
                    sourceThing,
                    report,
                    luxuryBonus,
                    settings,
                    pawnInfo.TitleDef,
                    "throne",
                    "RoomSpaceReworked_ThroneRoomRequirement".Translate().ToString());
            }
        }

        private static string BuildRequirementLine(
            Thing sourceThing,
            RoomSpaceReport report,
            float luxuryBonus,
            RoomSpaceReworkedSettings settings,
            object titleDef,
            string keyword,
            string label)
        {
            // If no requirement is found, or the area found is not positive, all three numbers
            // print as "-" with an "Unknown" verdict.
            if (!RoyaltyAssignedPawnUtility.TryGetRequirementForKind(titleDef, keyword, out float requiredArea) || requiredArea <= 0f)
                return "RoomSpaceReworked_ReportRequirementCompact".Translate(
                    label,
                    "-",
                    "-",
                    "-",
                    Colorize("RoomSpaceReworked_Unknown".Translate().ToString(), UnsetColor)).ToString();

            // Caps the luxury reduction at a fraction of the requirement. For example, a
            // requirement of 24 with royaltyMaxReduction 0.25 gives a cap of 6; a luxury bonus of
            // 8 is cut to 6, leaving an adjusted requirement of 18. Clamp01 keeps out-of-range
            // setting values between 0 and 1.
            float maxReduction = requiredArea * Mathf.Clamp01(settings.royaltyMaxReduction);
            float luxuryReduction = settings.royaltyLuxuryFurnitureReduction
                ? Mathf.Min(luxuryBonus, maxReduction)
                : 0f;
            float adjustedRequirement = Mathf.Max(0f, requiredArea - luxuryReduction);

            // Cross-checks the keyword against the thing's kind. On a mismatch, the room area
            // prints as "-" and the verdict reads "Unset", but the requirement numbers are still
            // shown.
            bool isApplicableRequirement =
                (keyword == "bed" &&
                    RoyaltyAssignedPawnUtility.IsBedLike(sourceThing)) ||
                (keyword == "throne" &&
                    RoyaltyAssignedPawnUtility.IsThroneLike(sourceThing));

            if (!isApplicableRequirement)
                return "RoomSpaceReworked_ReportRequirementCompact".Translate(
                    label,
                    "-",
                    adjustedRequirement.ToString("0.##"),
                    requiredArea.ToString("0.##"),
                    Colorize("RoomSpaceReworked_Unset".Translate().ToString(), UnsetColor)).ToString();

            // The room is measured by either the crowding-adjusted effective space or the raw cell
            // count, depending on royaltyApplyEffectiveSpace.
            float roomArea = settings.royaltyApplyEffectiveSpace
                ? report.EffectiveSpace
                : report.RawCellCount;
            // An equal value passes: an area of exactly 18 against an adjusted requirement of 18
            // is a pass.
            string verdict = roomArea >= adjustedRequirement
                ? Colorize("RoomSpaceReworked_Pass".Translate().ToString(), PassColor)
                : Colorize("RoomSpaceReworked_Fail".Translate().ToString(), FailColor);

            // Format arguments, in order: label, measured area, adjusted requirement, base
            // requirement, verdict.
            return "RoomSpaceReworked_ReportRequirementCompact".Translate(
                label,
                roomArea.ToString("0.##"),
                adjustedRequirement.ToString("0.##"),
                requiredArea.ToString("0.##"),
                verdict).ToString();
        }

        private static IEnumerable<string> BuildLuxuryDetailLines(List<LuxuryFurnitureDetail> details)
        {
            if (details == null || details.Count == 0)
            {
                yield return Colorize("RoomSpaceReworked_ReportNoLuxuryFurnishings".Translate().ToString(), UnsetColor);
                yield break;
            }

            // At most 12 lines are listed. Because CalculateLuxuryFurnitureDetails sorts by bonus,
            // largest first, these are the 12 biggest bonuses.
            int max = Mathf.Min(details.Count, 12);
            for (int i = 0; i < max; i++)
            {
                LuxuryFurnitureDetail detail = details[i];
                // The custom format always shows a sign: 1.5 becomes "+1.5", and an exact zero
                // becomes "0".
                string bonus = Colorize(detail.Bonus.ToString("+0.##;-0.##;0"), BonusColor);
                yield return "RoomSpaceReworked_ReportLuxuryLine".Translate(
                    detail.Label,
                    detail.MarketValue.ToString("0"),
                    bonus).ToString();
            }
        }

        private static float TotalLuxuryBonus(List<LuxuryFurnitureDetail> luxuryDetails)
        {
            float total = 0f;
            // A null list counts as no bonus instead of throwing.
            if (luxuryDetails == null) return 0f;
            for (int i = 0; i < luxuryDetails.Count; i++) total += luxuryDetails[i].Bonus;
            return total;
        }

        private static string Colorize(string text, Color color)
        {
            // A null string is replaced with an empty one before Verse's Colorize extension wraps
            // it in a color tag.
            return (text ?? string.Empty).Colorize(color);
        }
    }
}
