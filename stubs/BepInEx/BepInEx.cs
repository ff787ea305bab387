// Stand-in for the mod loader: plugin base class and attributes, folder paths, config files, and the plugin chain loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : MonoBehaviour { }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID;
        /// <summary>
        /// Only the GUID is kept; the name and version are dropped, unlike BepInEx, whose attribute
        /// keeps all three.
        /// </summary>
        public BepInPlugin(string guid, string name, string version) { GUID = guid; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        /// <summary>
        /// Both arguments are ignored, so plugins load in file path order, not after their
        /// dependencies as in BepInEx, which orders loading by these attributes.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths
    {
        static string root = AppContext.BaseDirectory;
        /// <summary>Stand-in: the host's folder; the loader's folders are BepInEx/config and BepInEx/plugins under it.</summary>
        public static void SetRoot(string hostFolder) => root = hostFolder;
        public static string ConfigPath => Path.Combine(root, "BepInEx", "config");
        public static string PluginPath => Path.Combine(root, "BepInEx", "plugins");
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section, Key, Description;
        internal string unreadText; // what the file holds for a value that couldn't be read; written back as it was until the entry is set
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile file; T value;
        internal ConfigEntry(ConfigFile file, string section, string key, T value, string description) { this.file = file; Section = section; Key = key; this.value = value; Description = description; }
        public T Value { get => value; set { this.value = value; unreadText = null; file.Save(); } }
        internal override string Text => value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value is bool b ? (b ? "true" : "false") : value.ToString();
    }

    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> read = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path, bool saveOnInit)
        {
            this.path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (File.Exists(this.path))
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(this.path))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains('='))
                        read[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
                }
            }
            else if (saveOnInit) Save();
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry and writes the key twice,
        /// unlike BepInEx, which returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = defaultValue;
            string unread = null;
            if (read.TryGetValue((section, key), out string text))
                try { value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (SystemException)
                {
                    unread = text;
                    Debug.LogWarning($"Config value \"{text}\" of [{section}] {key} can't be read as {typeof(T).Name}; the default {defaultValue} is used");
                }
            var entry = new ConfigEntry<T>(this, section, key, value, description) { unreadText = unread };
            entries.Add(entry);
            Save();
            return entry;
        }

        internal void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var e in group) sb.Append("## ").Append(e.Description).Append('\n').Append(e.Key).Append(" = ").Append(e.unreadText ?? e.Text).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, sb.ToString());
        }
    }
}

namespace BepInEx.Bootstrap
{
    public class PluginInfo
    {
        public BepInPlugin Metadata; public BaseUnityPlugin Instance;
    }

    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();

        /// <summary>Stand-in: the loader's start. Loads every plugin dll under the folder, registers every plugin's GUID, then adds each plugin to a live object (constructor, then Awake).</summary>
        public static List<BaseUnityPlugin> LoadPlugins(string pluginFolder)
        {
            PluginInfos.Clear();
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string p = Directory.GetFiles(pluginFolder, new AssemblyName(e.Name).Name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
                return p == null ? null : Assembly.LoadFrom(p);
            };
            var found = new List<(Type type, PluginInfo info)>();
            foreach (string file in Directory.GetFiles(pluginFolder, "*.dll", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = AssemblyName.GetAssemblyName(file).Name;
                Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file);
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                {
                    var meta = t.GetCustomAttribute<BepInPlugin>();
                    if (meta == null || t.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(t) || PluginInfos.ContainsKey(meta.GUID)) continue;
                    var info = new PluginInfo { Metadata = meta };
                    PluginInfos[meta.GUID] = info;
                    found.Add((t, info));
                }
            }
            var host = new GameObject("BepInEx_Manager");
            foreach (var (type, info) in found)
                try { info.Instance = (BaseUnityPlugin)host.AddComponent(type); }
                catch (Exception e) { Debug.LogError(info.Metadata.GUID + ": " + e); }
            return found.Where(f => f.info.Instance).Select(f => f.info.Instance).ToList();
        }
    }
}
