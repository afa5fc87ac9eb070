// Stand-in for BepInEx, the mod loader (not served by any registry): the plugin attribute, the plugin base class,
// its settings file and its log, with only the members that DryBeehives uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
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

        public string GUID { get; }
        public string Name { get; }
    }

    /// <summary>A plugin: the loader adds it as a component, with a log named after it and the settings file BepInEx/config/GUID.cfg.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>A settings file of [section] headers and "key = value" lines; a setting not in it yet is written with its default.</summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<string[]> _entries = new List<string[]>(); // section, key, value, description

        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                    section = text.Substring(1, text.Length - 2);
                else if (!text.StartsWith("#") && text.Contains('='))
                    _entries.Add(new[] { section, text.Substring(0, text.IndexOf('=')).Trim(), text.Substring(text.IndexOf('=') + 1).Trim(), "" });
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = _entries.Find(e => e[0] == section && e[1] == key);
            if (entry != null)
            {
                entry[3] = description;
                return new ConfigEntry<T> { Value = (T)Convert.ChangeType(entry[2], typeof(T), CultureInfo.InvariantCulture) };
            }

            _entries.Add(new[] { section, key, Convert.ToString(defaultValue, CultureInfo.InvariantCulture), description });
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _entries.GroupBy(e => e[0]).SelectMany(group =>
                new[] { "[" + group.Key + "]", "" }.Concat(group.SelectMany(e => new[] { "## " + e[3], e[1] + " = " + e[2], "" }))));
            return new ConfigEntry<T> { Value = defaultValue };
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    /// <summary>A named log that prints each line to the console with its level.</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(object data) => Console.WriteLine($"[Info   : {_sourceName}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning: {_sourceName}] {data}");
    }
}
