/*
 * Plain data carriers passed from the room calculator, the luxury scan and the pawn lookup into
 * the report builder. TitleDef is an untyped object because it is found by reflection.
 */
namespace LANDALIO.RoomSpaceReworked
{
    public struct RoomSpaceReport
    {
        public int RawCellCount;
        public int FreeCells;
        public int OccupiedCells;
        public int UsableCells;
        public float FreeRatio;
        public float BaseScore;
        public float PenaltyMultiplier;
        public float EffectiveSpace;
    }

    public struct LuxuryFurnitureDetail
    {
        public string Label;
        public float MarketValue;
        public float Bonus;
    }

    public struct RoyaltyAssignedPawnInfo
    {
        public Verse.Pawn Pawn;
        public object TitleDef;
        public string TitleLabel;
    }
}
