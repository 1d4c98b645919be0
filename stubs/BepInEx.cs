// Stand-in for BepInEx: the chainloader that loads plug-ins, their config files under
// BepInEx/config in the working folder, and their loggers, which print "[Level: Source] text".
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; } public string Name { get; } public Version Version { get; }
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = new Version(version); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; } public DependencyFlags Flags { get; }
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { DependencyGUID = guid; Flags = flags; }
    }

    public sealed class PluginInfo { public BepInPlugin Metadata { get; internal set; } public BaseUnityPlugin Instance { get; internal set; } }

    public static class Paths { public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"); }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"));
            Logger = new ManualLogSource(meta.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        /// <summary>Forgets the plug-ins of an earlier start.</summary>
        public static void Initialize() => PluginInfos.Clear();
        /// <summary>Adds each plug-in class of the assembly to one manager object, which wakes it.</summary>
        public static void Load(Assembly assembly)
        {
            var manager = new GameObject("BepInEx_Manager");
            // The BepInDependency attributes are neither checked nor used to order the plug-ins
            // here, unlike the BepInEx chainloader, which sorts plug-ins by dependency and skips
            // one whose hard dependency is missing.
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var info = new PluginInfo { Metadata = type.GetCustomAttribute<BepInPlugin>() };
                PluginInfos[info.Metadata.GUID] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDescription { public string Description { get; } public ConfigDescription(string description) { Description = description; } }
    public sealed class ConfigDefinition { public string Section { get; } public string Key { get; } public ConfigDefinition(string section, string key) { Section = section; Key = key; } }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public abstract object BoxedDefault { get; }
        public abstract object BoxedValue { get; set; }
    }
    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here neither saves the file nor raises any change event, unlike BepInEx,
        /// where setting a new value raises SettingChanged and saves the file.
        /// </summary>
        public T Value { get; set; }
        public T DefaultValue { get; }
        public override object BoxedDefault => DefaultValue;
        public override object BoxedValue { get => Value; set => Value = (T)value; }
        internal ConfigEntry(ConfigDefinition definition, T value, ConfigDescription description) { Definition = definition; DefaultValue = Value = value; Description = description; }
    }

    /// <summary>
    /// One plug-in's settings file: "[Section]" headers and "Key = value" lines, each after its
    /// description. A value read from the file wins over the default; the file is written back with
    /// every bound entry.
    /// </summary>
    public sealed class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        public ConfigFile(string path)
        {
            this.path = path; string section = "";
            if (!File.Exists(path)) return;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("=")) { int at = line.IndexOf('='); read[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim(); }
            }
        }
        /// <summary>
        /// Binding the same section and key twice makes a second entry here, which is written again
        /// on save, unlike BepInEx, which returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
            if (read.TryGetValue((section, key), out var text))
                try { entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text); } catch (Exception) { }
            entries.Add(entry); Save();
            return entry;
        }
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Definition.Section))
            {
                lines.Add("[" + group.Key + "]"); lines.Add("");
                foreach (var e in group)
                {
                    lines.Add("## " + e.Description.Description);
                    lines.Add("# Setting type: " + e.BoxedDefault.GetType().Name);
                    lines.Add("# Default value: " + Text(e.BoxedDefault));
                    lines.Add(e.Definition.Key + " = " + Text(e.BoxedValue)); lines.Add("");
                }
            }
            File.WriteAllLines(path, lines);
        }
        static string Text(object v) => v is bool b ? (b ? "true" : "false") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogInfo(object data) => Console.Out.WriteLine("[Info: " + SourceName + "] " + data);
        public void LogWarning(object data) => Console.Out.WriteLine("[Warning: " + SourceName + "] " + data);
    }
}
