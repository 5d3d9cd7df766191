/*
 * The example's map file: key=value lines (royalty, owner, title, bedroom, throneroom), then an
 * ASCII grid that is spawned on a stand-in map. The pawn owns every bed, is assigned to every
 * throne and holds the title, whose requirements are the given areas.
 */
using System.Collections.Generic;
using System.IO;
using RimWorld;
using Verse;

namespace LANDALIO.RoomSpaceReworked.Example
{
    public class MapFile
    {
        public bool Royalty = true;
        public Map Map;
        public Pawn Pawn;
        public readonly List<Building> Buildings = new List<Building>();

        public static MapFile Read(string path)
        {
            return Parse(File.ReadAllLines(path));
        }

        /// <summary>
        /// Key lines come first; the grid starts at the first line without '='.
        /// </summary>
        public static MapFile Parse(string[] lines)
        {
            MapFile file = new MapFile();
            Dictionary<string, string> keys = new Dictionary<string, string>();
            List<string> grid = new List<string>();
            foreach (string line in lines)
            {
                int eq = line.IndexOf('=');
                // A line is a key only while no grid row has been read and its '=' is not the
                // first character. For example, "bedroom=12" gives key "bedroom" and value "12".
                // After the first grid row, every later line goes to the grid, even one containing
                // '='.
                if (grid.Count == 0 && eq > 0)
                {
                    keys[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
                else if (line.Trim().Length > 0)
                {
                    // Only the right end is trimmed, so leading spaces keep each character in its
                    // column. Blank lines are dropped wherever they appear, so they never count as
                    // rows.
                    grid.Add(line.TrimEnd());
                }
            }

            string value;
            // Royalty stays on unless the key is present with exactly "off". The comparison is
            // case-sensitive, so "Off" leaves it on.
            file.Royalty = !keys.TryGetValue("royalty", out value) || value != "off";
            // Without an owner key there is no pawn. The title, bedroom and throneroom keys are
            // then never read, and beds and thrones get no owner.
            if (keys.TryGetValue("owner", out value))
            {
                file.Pawn = new Pawn { def = new ThingDef { defName = "Human", label = value, category = ThingCategory.Pawn }, royalty = new Pawn_RoyaltyTracker() };
                if (keys.TryGetValue("title", out value))
                {
                    RoyalTitleDef title = new RoyalTitleDef { label = value };
                    if (keys.TryGetValue("bedroom", out value))
                    {
                        // int.Parse throws on a value that is not a whole number, so a bad area
                        // stops the whole read.
                        title.bedroomRequirements.Add(new RoomRequirement_Area { area = int.Parse(value) });
                    }

                    if (keys.TryGetValue("throneroom", out value))
                    {
                        title.throneRoomRequirements.Add(new RoomRequirement_Area { area = int.Parse(value) });
                    }

                    file.Pawn.royalty.AllTitlesForReading.Add(new RoyalTitle { def = title });
                }
            }

            // The map is as wide as the longest row. Shorter rows leave the cells to their right
            // empty, and empty cells are walkable.
            int width = 0;
            foreach (string row in grid)
            {
                width = System.Math.Max(width, row.Length);
            }

            // Row index becomes z, so the first grid line is z = 0. For a grid of three rows whose
            // longest is 5 characters, the map is 5 by 3.
            file.Map = new Map(width, grid.Count);
            for (int z = 0; z < grid.Count; z++)
            {
                for (int x = 0; x < grid[z].Length; x++)
                {
                    // '@' places the owner pawn itself. With no owner key the pawn is null, so
                    // nothing is spawned for '@'.
                    Thing thing = grid[z][x] == '@' ? file.Pawn : MakeThing(grid[z][x], file.Pawn);
                    if (thing != null)
                    {
                        GenSpawn.Spawn(thing, new IntVec3(x, 0, z), file.Map);
                        // Only Building instances are collected, in row-by-row order. Walls are
                        // included, while the pawn, items, plants and filth are not. Program skips
                        // the impassable ones when describing.
                        if (thing is Building building)
                        {
                            file.Buildings.Add(building);
                        }
                    }
                }
            }

            return file;
        }

        /// <summary>
        /// Any character not listed, such as a space or '.', gives null and leaves the cell empty.
        /// </summary>
        private static Thing MakeThing(char c, Pawn pawn)
        {
            switch (c)
            {
                case '#':
                    // Walls are the only impassable thing here, so they alone split the map into
                    // separate rooms.
                    return new Building { def = Def("Wall", ThingCategory.Building, Traversability.Impassable, 0f) };
                case 'B':
                    Building_Bed bed = new Building_Bed { def = Def("Bed", ThingCategory.Building, Traversability.Standable, 300f) };
                    if (pawn != null)
                    {
                        bed.OwnersForReading.Add(pawn);
                    }

                    return bed;
                case 'T':
                    CompAssignableToPawn comp = new CompAssignableToPawn();
                    if (pawn != null)
                    {
                        comp.AssignedPawnsForReading.Add(pawn);
                    }

                    // The throne is pass-through rather than impassable, so its cell stays inside
                    // the surrounding room.
                    Building throne = new Building { def = Def("Throne", ThingCategory.Building, Traversability.PassThroughOnly, 1500f) };
                    throne.AllComps.Add(comp);
                    return throne;
                case 't':
                    return new Building { def = Def("Table", ThingCategory.Building, Traversability.PassThroughOnly, 150f) };
                case 's':
                    return new Building { def = Def("Sculpture", ThingCategory.Building, Traversability.PassThroughOnly, 2500f) };
                case 'i':
                    return new Thing { def = Def("Item", ThingCategory.Item, Traversability.Standable, 50f) };
                case 'p':
                    return new Thing { def = Def("Plant", ThingCategory.Plant, Traversability.Standable, 0f) };
                case '~':
                    return new Thing { def = Def("Filth", ThingCategory.Filth, Traversability.Standable, 0f) };
                default:
                    return null;
            }
        }

        private static ThingDef Def(string defName, ThingCategory category, Traversability passability, float value)
        {
            // The label is the lowercased defName, for example "Throne" becomes "throne".
            // LabelCapNoCount turns it back into "Throne" when printed.
            return new ThingDef { defName = defName, label = defName.ToLowerInvariant(), category = category, passability = passability, BaseMarketValue = value };
        }
    }
}
