/*
 * Stand-in for the game's map: a grid of cells with the things on each, rooms found as the groups
 * of walkable cells joined side by side, and the things the mod looks at (defs, buildings, pawns,
 * comps, gizmos). A plain stand-in for the game, not a rebuild of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;

namespace Verse
{
    public struct IntVec3
    {
        public int x;
        public int y;
        public int z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public enum RegionType
    {
        Set_Passable,
        Set_All
    }

    public enum Traversability
    {
        Standable,
        PassThroughOnly,
        Impassable
    }

    public enum ThingCategory
    {
        Pawn,
        Item,
        Building,
        Plant,
        Filth,
        Mote
    }

    public class ThingDef
    {
        public string defName;
        public string label;
        public ThingCategory category;
        public Traversability passability;

        public float BaseMarketValue { get; set; }
    }

    public class Thing
    {
        public ThingDef def;

        public IntVec3 Position { get; internal set; }

        public Map Map { get; internal set; }

        public bool Spawned => Map != null;

        public bool Destroyed { get; set; }

        public string LabelCapNoCount => def.label.CapitalizeFirst();

        public float MarketValue => StatDefOf.MarketValue.Worker.GetValue(this);

        /// <summary>
        /// The commands shown while the thing is selected; declared here so that a patch on it
        /// reaches every thing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<Gizmo> GetGizmos()
        {
            return Enumerable.Empty<Gizmo>();
        }

        /// <summary>
        /// The room on the thing's cell; null while the thing is not spawned or stands in a wall.
        /// </summary>
        public Room GetRoom(RegionType allowedRegionTypes = RegionType.Set_Passable)
        {
            // The allowedRegionTypes argument is ignored in this stub, whereas the game uses it to
            // choose which regions may yield the room.
            return Spawned ? Map.RoomAt(Position) : null;
        }

        public void DeSpawn()
        {
            Map.Remove(this);
            Map = null;
        }
    }

    public class ThingComp
    {
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> AllComps { get; } = new List<ThingComp>();
    }

    public class Building : ThingWithComps
    {
    }

    public class Pawn : ThingWithComps
    {
        public Pawn_RoyaltyTracker royalty;

        public string LabelShortCap => LabelCapNoCount;
    }

    public abstract class Gizmo
    {
    }

    public class Command_Action : Gizmo
    {
        public string defaultLabel;
        public Action action;
    }

    public class Room
    {
        public Room(Map map, List<IntVec3> cells)
        {
            Map = map;
            Cells = cells;
        }

        public Map Map { get; }

        public List<IntVec3> Cells { get; }

        public int CellCount => Cells.Count;

        public bool TouchesMapEdge => Cells.Any(c => c.x == 0 || c.z == 0 || c.x == Map.Size.x - 1 || c.z == Map.Size.z - 1);
    }

    public class Map
    {
        private readonly List<Thing>[] things;
        private Room[] rooms;

        public Map(int width, int height)
        {
            Size = new IntVec3(width, 1, height);
            things = new List<Thing>[width * height];
            for (int i = 0; i < things.Length; i++)
            {
                things[i] = new List<Thing>();
            }
        }

        public IntVec3 Size { get; }

        private int CellIndex(IntVec3 c)
        {
            return (c.z * Size.x) + c.x;
        }

        internal List<Thing> ThingsAt(IntVec3 c)
        {
            return things[CellIndex(c)];
        }

        internal void Add(Thing thing)
        {
            ThingsAt(thing.Position).Add(thing);
            rooms = null;
        }

        internal void Remove(Thing thing)
        {
            ThingsAt(thing.Position).Remove(thing);
            rooms = null;
        }

        /// <summary>
        /// Rooms are found again after a thing is spawned or removed: each group of walkable cells
        /// joined side by side is one room.
        /// </summary>
        internal Room RoomAt(IntVec3 c)
        {
            if (rooms == null)
            {
                rooms = new Room[things.Length];
                for (int z = 0; z < Size.z; z++)
                {
                    for (int x = 0; x < Size.x; x++)
                    {
                        IntVec3 start = new IntVec3(x, 0, z);
                        // Here every side-joined group of cells without an impassable thing forms
                        // one room. The game builds rooms from regions, where a door forms a room
                        // of its own.
                        if (rooms[CellIndex(start)] == null && start.Walkable(this))
                        {
                            FloodFill(start);
                        }
                    }
                }
            }

            return c.InBounds(this) ? rooms[CellIndex(c)] : null;
        }

        private void FloodFill(IntVec3 start)
        {
            List<IntVec3> cells = new List<IntVec3>();
            Room room = new Room(this, cells);
            Stack<IntVec3> open = new Stack<IntVec3>();
            open.Push(start);
            rooms[CellIndex(start)] = room;
            while (open.Count > 0)
            {
                IntVec3 c = open.Pop();
                cells.Add(c);
                foreach (IntVec3 n in new[] { new IntVec3(c.x + 1, 0, c.z), new IntVec3(c.x - 1, 0, c.z), new IntVec3(c.x, 0, c.z + 1), new IntVec3(c.x, 0, c.z - 1) })
                {
                    if (n.InBounds(this) && rooms[CellIndex(n)] == null && n.Walkable(this))
                    {
                        rooms[CellIndex(n)] = room;
                        open.Push(n);
                    }
                }
            }
        }
    }

    public static class GridsUtility
    {
        public static List<Thing> GetThingList(this IntVec3 c, Map map)
        {
            return map.ThingsAt(c);
        }

        /// <summary>
        /// The building that fills the cell, if any.
        /// </summary>
        public static Building GetEdifice(this IntVec3 c, Map map)
        {
            // This stub takes the first Building on the cell. The game reads its edifice grid,
            // which holds only buildings whose def marks them as edifices.
            return map.ThingsAt(c).OfType<Building>().FirstOrDefault();
        }

        public static bool InBounds(this IntVec3 c, Map map)
        {
            return c.x >= 0 && c.z >= 0 && c.x < map.Size.x && c.z < map.Size.z;
        }

        public static bool Walkable(this IntVec3 c, Map map)
        {
            return map.ThingsAt(c).All(t => t.def.passability != Traversability.Impassable);
        }

        public static bool Standable(this IntVec3 c, Map map)
        {
            return map.ThingsAt(c).All(t => t.def.passability == Traversability.Standable);
        }
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing newThing, IntVec3 loc, Map map)
        {
            newThing.Position = loc;
            newThing.Map = map;
            map.Add(newThing);
            return newThing;
        }
    }
}
