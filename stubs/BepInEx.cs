// Stand-in for the BepInEx loader (BepInEx, BepInEx.Configuration, BepInEx.Logging), not the loader:
// the plug-in attribute and base class, the config file and the log. Whoever loads the plug-in adds
// it to a GameObject itself, as the example and the tests do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; private set; }
        public string Name { get; private set; }
    }

    public static class Paths
    {
        /// <summary>
        /// The BepInEx folder under the working directory; tests point it at a folder of their own.
        /// </summary>
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
    }

    /// <summary>
    /// Its config file and log source are named by the plug-in's own BepInPlugin attribute.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; private set; }

        protected ManualLogSource Logger { get; private set; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A settings file of "[Section]" lines, each followed by its settings as "## description" and
    /// "Key = value" lines. Values already in the file are read when it is opened.
    /// </summary>
    public class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> inFile = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;

            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) inFile[section + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// Binding a key again returns the same entry. A value already in the file wins over the
        /// default, and the file is saved with every bound setting.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;

            entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            string text;
            if (inFile.TryGetValue(section + "/" + key, out text)) entry.Value = (T)Parse(typeof(T), text);
            entry.SettingChanged += (sender, args) => Save();
            entries.Add(entry);
            Save();
            return entry;
        }

        private static object Parse(Type type, string text)
        {
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(KeyboardShortcut)) return new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text));
            return text;
        }

        private void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                sb.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (ConfigEntryBase e in section)
                {
                    sb.AppendLine("## " + e.Description);
                    sb.AppendLine(e.Key + " = " + Convert.ToString(e.BoxedValue, CultureInfo.InvariantCulture)).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section;
        internal string Key;
        internal string Description;

        internal abstract object BoxedValue { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry() { }

        /// <summary>
        /// Setting a different value raises SettingChanged.
        /// </summary>
        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                if (SettingChanged != null) SettingChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler SettingChanged;

        internal override object BoxedValue { get { return value; } }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode mainKey;

        public KeyboardShortcut(KeyCode mainKey) { this.mainKey = mainKey; }

        /// <summary>
        /// True in the frame in which the key went down.
        /// </summary>
        public bool IsDown() { return Engine.IsDown(mainKey); }

        public override string ToString() { return mainKey.ToString(); }
    }
}

namespace BepInEx.Logging
{
    /// <summary>
    /// Writes each line, with its level and source name, to the console and to LogOutput.log in the
    /// BepInEx folder.
    /// </summary>
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) { this.sourceName = sourceName; }

        public void LogInfo(object data) { Log("Info", data); }

        public void LogError(object data) { Log("Error", data); }

        private void Log(string level, object data)
        {
            string line = "[" + level.PadRight(7) + ":" + sourceName + "] " + data;
            Console.WriteLine(line);
            Directory.CreateDirectory(Paths.BepInExRootPath);
            File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }
    }
}
