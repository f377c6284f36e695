// Stand-in for the BepInEx loader: the plugin base class and attributes, a config file, and the
// chainloader that loads plugin assemblies in dependency order and wakes each plugin on its own
// object, refusing a plugin whose hard dependency is absent.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();
    }

    public static class Chainloader
    {
        public static readonly Dictionary<string, BaseUnityPlugin> PluginInfos = new Dictionary<string, BaseUnityPlugin>();

        /// <summary>
        /// Loads the plugins of the given assemblies: each plugin after those it depends on, each
        /// awake on an object of its own; a plugin with a hard dependency that is not loaded is
        /// refused with an error.
        /// </summary>
        public static void LoadPlugins(IEnumerable<Assembly> assemblies)
        {
            List<Type> pending = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null).ToList();
            var known = new HashSet<string>(pending.Select(t => t.GetCustomAttribute<BepInPlugin>().GUID).Concat(PluginInfos.Keys));
            bool progress = true;
            while (pending.Count > 0 && progress)
            {
                progress = false;
                foreach (Type type in pending.ToList())
                {
                    BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
                    var hard = type.GetCustomAttributes<BepInDependency>().Where(d => d.Flags == BepInDependency.DependencyFlags.HardDependency).Select(d => d.DependencyGUID).ToList();
                    List<string> missing = hard.Where(g => !known.Contains(g)).ToList();
                    if (missing.Count > 0)
                    {
                        Debug.LogError($"Could not load [{info.Name} {info.Version}] because it has missing dependencies: {string.Join(", ", missing)}");
                        known.Remove(info.GUID);
                        pending.Remove(type);
                        progress = true;
                        continue;
                    }
                    if (!hard.All(PluginInfos.ContainsKey)) continue;
                    pending.Remove(type);
                    progress = true;
                    GameObject holder = new GameObject(info.Name);
                    Debug.Log($"Loading [{info.Name} {info.Version}]");
                    PluginInfos[info.GUID] = (BaseUnityPlugin)holder.AddComponent(type);
                }
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (!entries.TryGetValue(section + "." + key, out object entry)) entries[section + "." + key] = entry = new ConfigEntry<T> { Value = defaultValue };
            return (ConfigEntry<T>)entry;
        }
    }
}
