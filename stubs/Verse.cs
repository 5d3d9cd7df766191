/*
 * Stand-in for the game's core types that the mod uses: the mod base class and its content folder,
 * settings kept in an XML file of a config folder, keyed translations read from the mod's
 * Languages folder, text helpers, messages, windows, the log and the loaded-mod switches. A plain
 * stand-in for the game, not a rebuild of it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public ModContentPack(string rootDir)
        {
            RootDir = Path.GetFullPath(rootDir);
        }

        public string RootDir { get; }

        public string FolderName => new DirectoryInfo(RootDir).Name;
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        /// <summary>
        /// The game loads every mod's keyed translations before it constructs the mods.
        /// </summary>
        protected Mod(ModContentPack content)
        {
            Content = content;
            Translator.LoadKeyed(Path.Combine(content.RootDir, "Languages", "English", "Keyed"));
        }

        public ModContentPack Content { get; }

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(Content.FolderName, GetType().Name);
            }

            return (T)modSettings;
        }

        /// <summary>
        /// Called by the game when the settings window closes.
        /// </summary>
        public virtual void WriteSettings()
        {
            if (modSettings != null)
            {
                LoadedModManager.WriteModSettings(Content.FolderName, GetType().Name, modSettings);
            }
        }

        public virtual string SettingsCategory()
        {
            return string.Empty;
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class GenFilePaths
    {
        /// <summary>
        /// Folder of the settings files; the example points it elsewhere with --config.
        /// </summary>
        public static string ConfigFolderPath = Path.Combine(Path.GetTempPath(), "GameStandIn", "Config");
    }

    public static class LoadedModManager
    {
        public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
        {
            T settings = new T();
            string path = SettingsPath(modIdentifier, modHandleName);
            if (File.Exists(path))
            {
                Scribe.node = XDocument.Load(path).Root;
                Scribe.mode = LoadSaveMode.LoadingVars;
                try
                {
                    settings.ExposeData();
                }
                finally
                {
                    Scribe.mode = LoadSaveMode.Inactive;
                }
            }

            return settings;
        }

        public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings)
        {
            Scribe.node = new XElement("ModSettings");
            Scribe.mode = LoadSaveMode.Saving;
            try
            {
                settings.ExposeData();
            }
            finally
            {
                Scribe.mode = LoadSaveMode.Inactive;
            }

            Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
            Scribe.node.Save(SettingsPath(modIdentifier, modHandleName));
        }

        private static string SettingsPath(string modIdentifier, string modHandleName)
        {
            return Path.Combine(GenFilePaths.ConfigFolderPath, "Mod_" + modIdentifier + "_" + modHandleName + ".xml");
        }
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;

        /// <summary>
        /// The element being written or read.
        /// </summary>
        internal static XElement node;
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// Saving writes the value under label; loading reads it back, or takes defaultValue when
        /// the file lacks the label.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                value = element == null ? defaultValue : (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text)
        {
            this.text = text;
        }

        public static implicit operator string(TaggedString taggedString)
        {
            return taggedString.text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public static class Translator
    {
        private static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        internal static void LoadKeyed(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                foreach (XElement element in XDocument.Load(file).Root.Elements())
                {
                    keyed[element.Name.LocalName] = element.Value;
                }
            }
        }

        /// <summary>
        /// The keyed text with {0}, {1}... filled from args; an unknown key gives the key itself.
        /// </summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            string text;
            if (!keyed.TryGetValue(key, out text))
            {
                text = key;
            }

            for (int i = 0; i < args.Length; i++)
            {
                text = text.Replace("{" + i + "}", Convert.ToString(args[i]));
            }

            return new TaggedString(text);
        }
    }

    public static class GenText
    {
        public static string Colorize(this string text, Color color)
        {
            return "<color=#" + Hex(color.r) + Hex(color.g) + Hex(color.b) + ">" + text + "</color>";
        }

        private static string Hex(float channel)
        {
            return ((int)Math.Round(Mathf.Clamp01(channel) * 255f)).ToString("X2");
        }

        public static string CapitalizeFirst(this string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        public static string ToStringPercent(this float value)
        {
            return (value * 100f).ToString("0") + "%";
        }
    }

    /// <summary>
    /// Prints each row it draws. Input comes from the example: a label in Clicks toggles that
    /// checkbox or presses that button once; a value in SliderValues goes to the slider under the
    /// label that starts with its key.
    /// </summary>
    public class Listing_Standard
    {
        public static readonly List<string> Clicks = new List<string>();
        public static readonly Dictionary<string, float> SliderValues = new Dictionary<string, float>();

        internal static string lastLabel;

        public void Begin(Rect rect)
        {
        }

        public void End()
        {
            lastLabel = null;
        }

        public void Label(string label)
        {
            lastLabel = label;
            Console.WriteLine(label);
        }

        public void GapLine()
        {
            Console.WriteLine("--------");
            Gap();
        }

        public void Gap(float gapHeight = 12f)
        {
        }

        public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
        {
            if (Clicks.Remove(label))
            {
                checkOn = !checkOn;
            }

            Console.WriteLine("[" + (checkOn ? "x" : " ") + "] " + label);
        }

        public bool ButtonText(string label)
        {
            Console.WriteLine("<" + label + ">");
            return Clicks.Remove(label);
        }

        /// <summary>
        /// Nothing is laid out on a screen, so the row's rectangle has only its height.
        /// </summary>
        public Rect GetRect(float height)
        {
            return new Rect(0f, 0f, 0f, height);
        }
    }

    public static class Widgets
    {
        public static float HorizontalSlider(Rect rect, float value, float min, float max, bool middleAlignment = false)
        {
            foreach (KeyValuePair<string, float> input in Listing_Standard.SliderValues)
            {
                if (Listing_Standard.lastLabel != null && Listing_Standard.lastLabel.StartsWith(input.Key, StringComparison.OrdinalIgnoreCase))
                {
                    value = input.Value;
                }
            }

            return Mathf.Clamp(value, min, max);
        }
    }

    /// <summary>
    /// Tooltips show only under the mouse, which the stand-in has not.
    /// </summary>
    public static class TooltipHandler
    {
        public static void TipRegion(Rect rect, string tip)
        {
        }
    }

    public class MessageTypeDef
    {
        public string defName;
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef def, bool historical = true)
        {
            Console.WriteLine("Message (" + def.defName + "): " + text);
        }
    }

    public enum WindowLayer
    {
        Dialog
    }

    public abstract class Window
    {
    }

    public class Dialog_MessageBox : Window
    {
        public string text;

        public Dialog_MessageBox(string text, string buttonAText, Action buttonAAction, string buttonBText, Action buttonBAction, string title, bool buttonADestructive, Action acceptAction, Action cancelAction, WindowLayer layer)
        {
            this.text = text;
        }
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            Windows.Add(window);
        }
    }

    public static class Find
    {
        public static readonly WindowStack WindowStack = new WindowStack();
    }

    public static class ModsConfig
    {
        /// <summary>
        /// Whether the Royalty expansion is active; the example sets it from the map file.
        /// </summary>
        public static bool RoyaltyActive { get; set; }
    }

    public static class Prefs
    {
        public static bool DevMode { get; set; }
    }

    public static class Log
    {
        public static void Warning(string text)
        {
            Console.WriteLine("Warning: " + text);
        }
    }

    public static class GenTypes
    {
        /// <summary>
        /// Every type of the assemblies loaded now.
        /// </summary>
        public static IEnumerable<Type> AllTypes => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(TypesOf);

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
