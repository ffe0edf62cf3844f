// Stand-in for the mod loader: the plugin attribute, the plugin base class, its log and its settings file.
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BepInEx
{
    public class BepInPlugin : System.Attribute
    {
        public readonly string GUID, Name;
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; }
    }

    public class BaseUnityPlugin
    {
        protected Logging.ManualLogSource Logger;
        protected Configuration.ConfigFile Config;

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new Logging.ManualLogSource(info.Name);
            Config = new Configuration.ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string name) { _name = name; }
        public void LogInfo(object data) => System.Console.WriteLine($"[Info:{_name}] {data}");
        public void LogWarning(object data) => System.Console.WriteLine($"[Warning:{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// This is a plain property in this stub: setting Value neither raises SettingChanged nor saves
    /// the file, as a BepInEx entry does.
    /// </summary>
    public class ConfigEntry<T> { public T Value { get; set; } }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new();
        private readonly List<(string Section, string Text)> _bound = new();

        public ConfigFile(string path)
        {
            _path = path;
            string section = "";
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : [])
                if (line.StartsWith('[')) section = line.Trim('[', ']');
                else if (!line.StartsWith('#') && line.Split('=', 2) is [var key, var value]) _read[section + key.Trim()] = value.Trim();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var converter = TypeDescriptor.GetConverter(typeof(T));
            var entry = new ConfigEntry<T> { Value = _read.TryGetValue(section + key, out var text) ? (T)converter.ConvertFromInvariantString(text) : defaultValue };
            _bound.Add((section, $"## {description}\n{key} = {converter.ConvertToInvariantString(entry.Value)}\n"));
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllLines(_path, _bound.GroupBy(b => b.Section).Select(g => $"[{g.Key}]\n" + string.Concat(g.Select(b => b.Text))));
            return entry;
        }
    }
}
