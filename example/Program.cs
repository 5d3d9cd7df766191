/*
 * Plays the game's part for the mod: reads a map file, sets Royalty, constructs the mod with the
 * repository's root as its content folder, draws and closes its settings window with the given
 * input, then for each building asks its room's score, the title's requirements and the gizmos,
 * and clicks "Evaluate room".
 *
 * dotnet run --project example -- MAPFILE [--config DIR] [--click LABEL]... [--set LABEL=VALUE]...
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using RimWorld;
using UnityEngine;
using Verse;

namespace LANDALIO.RoomSpaceReworked.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: MAPFILE [--config DIR] [--click LABEL]... [--set LABEL=VALUE]...");
                return 2;
            }

            string configFolder = Path.Combine(Path.GetTempPath(), "RoomSpaceReworkedExample");
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--config")
                {
                    configFolder = args[i + 1];
                }
                else if (args[i] == "--click")
                {
                    Listing_Standard.Clicks.Add(args[i + 1]);
                }
                else if (args[i] == "--set")
                {
                    int eq = args[i + 1].LastIndexOf('=');
                    Listing_Standard.SliderValues[args[i + 1].Substring(0, eq)] = float.Parse(args[i + 1].Substring(eq + 1), CultureInfo.InvariantCulture);
                }
            }

            MapFile map = MapFile.Read(args[0]);
            ModsConfig.RoyaltyActive = map.Royalty;
            GenFilePaths.ConfigFolderPath = configFolder;
            Mod mod = new RoomSpaceReworkedMod(new ModContentPack(FindRoot()));

            Console.WriteLine("== Settings: " + mod.SettingsCategory());
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));
            Listing_Standard.Clicks.Clear();
            Listing_Standard.SliderValues.Clear();
            mod.WriteSettings();
            Console.WriteLine("== Settings after closing the window");
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 800f));

            foreach (Building building in map.Buildings)
            {
                if (building.def.passability != Traversability.Impassable)
                {
                    Console.WriteLine();
                    Describe(building, map.Pawn);
                }
            }

            return 0;
        }

        /// <summary>
        /// Prints what the game would show for the building, then clicks its "Evaluate room".
        /// </summary>
        public static void Describe(Building building, Pawn pawn)
        {
            Room room = building.GetRoom();
            Console.WriteLine("== " + building.LabelCapNoCount + " at " + building.Position.x + "," + building.Position.z
                + ": room of " + room.CellCount + " cells, space score " + new RoomStatWorker_Space().GetScore(room).ToString("0.##", CultureInfo.InvariantCulture));
            foreach (RoyalTitle title in pawn?.royalty.AllTitlesForReading ?? new List<RoyalTitle>())
            {
                bool bed = building is Building_Bed;
                foreach (RoomRequirement requirement in bed ? title.def.bedroomRequirements : building.def.defName == "Throne" ? title.def.throneRoomRequirements : new List<RoomRequirement>())
                {
                    Console.WriteLine((bed ? "Bedroom" : "Throne room") + " area " + ((RoomRequirement_Area)requirement).area + " for " + title.def.label + ": "
                        + (requirement.Met(room, pawn) ? "met" : "not met"));
                }
            }

            List<Command_Action> commands = new List<Command_Action>();
            foreach (Command_Action command in building.GetGizmos())
            {
                Console.WriteLine("Gizmo: " + command.defaultLabel);
                commands.Add(command);
            }

            foreach (Command_Action command in commands)
            {
                int windows = Find.WindowStack.Windows.Count;
                command.action();
                if (Find.WindowStack.Windows.Count > windows)
                {
                    Console.WriteLine(((Dialog_MessageBox)Find.WindowStack.Windows[windows]).text);
                }
            }
        }

        /// <summary>
        /// The repository's root, which holds About/ and Languages/ as a mod's content folder does.
        /// </summary>
        public static string FindRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "About", "About.xml")))
            {
                dir = dir.Parent;
            }

            return dir == null ? Directory.GetCurrentDirectory() : dir.FullName;
        }
    }
}
