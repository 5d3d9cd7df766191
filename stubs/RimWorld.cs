/*
 * Stand-in for the game's RimWorld types that the mod uses or looks up by reflection: beds and
 * their owners, a throne comp with its assigned pawns, the space room stat without the mod, the
 * market value stat, message types and the Royalty titles with their room-area requirements. A
 * plain stand-in for the game, not a rebuild of it.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
    public class Building_Bed : Building
    {
        public List<Pawn> OwnersForReading { get; } = new List<Pawn>();
    }

    /// <summary>
    /// The comp that keeps the pawns assigned to a throne.
    /// </summary>
    public class CompAssignableToPawn : ThingComp
    {
        public List<Pawn> AssignedPawnsForReading { get; } = new List<Pawn>();
    }

    public class RoomStatWorker_Space
    {
        /// <summary>
        /// The game's own score without the mod: the room's cell count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual float GetScore(Room room)
        {
            return room.CellCount;
        }
    }

    public class StatWorker
    {
        /// <summary>
        /// The thing's market value as its def gives it.
        /// </summary>
        public float GetValue(Thing thing)
        {
            return thing.def.BaseMarketValue;
        }
    }

    public class StatDef
    {
        public StatWorker Worker { get; } = new StatWorker();
    }

    public static class StatDefOf
    {
        public static readonly StatDef MarketValue = new StatDef();
    }

    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }

    public abstract class RoomRequirement
    {
        public abstract bool Met(Room r, Pawn p = null);
    }

    public class RoomRequirement_Area : RoomRequirement
    {
        public int area;

        /// <summary>
        /// The game's own check: the room's cell count reaches the area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Met(Room r, Pawn p = null)
        {
            return r.CellCount >= area;
        }
    }

    public class RoyalTitleDef
    {
        public string label;
        public List<RoomRequirement> bedroomRequirements = new List<RoomRequirement>();
        public List<RoomRequirement> throneRoomRequirements = new List<RoomRequirement>();
    }

    public class RoyalTitle
    {
        public RoyalTitleDef def;
    }

    public class Pawn_RoyaltyTracker
    {
        public List<RoyalTitle> AllTitlesForReading { get; } = new List<RoyalTitle>();
    }
}
