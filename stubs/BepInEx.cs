// Stand-in do BepInEx (o carregador de plugins): BaseUnityPlugin, BepInPlugin, o arquivo de
// configuração em BepInEx/config/ na pasta de trabalho e o log no console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID, Name, Version;

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// O arquivo .cfg: Bind devolve o valor salvo no arquivo (ou o padrão, e grava o arquivo),
    /// mudar Value grava, Reload relê. Chaves do arquivo que ninguém ligou continuam nele.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        Dictionary<(string, string), string> saved;

        public ConfigFile(string configPath)
        {
            path = configPath;
            saved = Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            entries.Add(entry);
            if (saved.TryGetValue((section, key), out var text)) entry.Load(text);
            else Save();
            return entry;
        }

        public void Reload()
        {
            saved = Read();
            foreach (var e in entries)
                if (saved.TryGetValue((e.Section, e.Key), out var text)) e.Load(text);
        }

        public void Save()
        {
            foreach (var e in entries) saved[(e.Section, e.Key)] = e.Serialized;
            // Real BepInEx also writes a header naming the plugin and, for each setting, its type
            // and default value as # lines; this stub writes only the ## description line and key
            // = value.
            var sb = new StringBuilder();
            foreach (var section in saved.GroupBy(kv => kv.Key.Item1))
            {
                sb.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var kv in section)
                {
                    var entry = entries.FirstOrDefault(e => e.Section == section.Key && e.Key == kv.Key.Item2);
                    if (entry != null) sb.Append("## ").Append(entry.Description.Description).Append('\n');
                    sb.Append(kv.Key.Item2).Append(" = ").Append(kv.Value).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, sb.ToString());
        }

        Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            if (!File.Exists(path)) return values;
            string section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0)
                    values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return values;
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        internal abstract string Serialized { get; }
        internal abstract void Load(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file;
        T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            Section = section;
            Key = key;
            Description = description;
            value = defaultValue;
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; file.Save(); }
        }

        internal override string Serialized =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>Um texto que não se lê como T deixa o valor que já estava.</summary>
        internal override void Load(string text)
        {
            try
            {
                value = typeof(T) == typeof(KeyboardShortcut)
                    ? (T)(object)new KeyboardShortcut((KeyCode)Enum.Parse(typeof(KeyCode), text, true))
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
        }
    }

    public class ConfigDescription
    {
        public string Description { get; }

        /// <summary>O stand-in não confere os valores aceitos.</summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
        }
    }

    public abstract class AcceptableValueBase { }

    public sealed class AcceptableValueList<T> : AcceptableValueBase
    {
        public AcceptableValueList(params T[] acceptableValues) { }
    }

    /// <summary>
    /// Holds only a main key: the real KeyboardShortcut also keeps modifier keys, requires them in
    /// IsDown and writes them into the cfg text, which Load here could not read.
    /// </summary>
    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }

        public KeyboardShortcut(KeyCode mainKey)
        {
            MainKey = mainKey;
        }

        public bool IsDown()
        {
            return MainKey != KeyCode.None && Input.GetKeyDown(MainKey);
        }

        public override string ToString()
        {
            return MainKey.ToString();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :{0}] {1}", SourceName, data);
        }

        public void LogWarning(object data)
        {
            Console.WriteLine("[Warning:{0}] {1}", SourceName, data);
        }
    }
}
