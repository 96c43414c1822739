// Stand-in for BepInEx, the loader that starts the plug-in (not served by a registry here): the
// plug-in attribute, BaseUnityPlugin with its Config, Logger and Info, the Chainloader that creates
// a plug-in at game start as the loader does, and Paths.
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
        public PluginInfo Info { get; }

        // As in the loader, the plug-in's attribute names its settings file and its log source.
        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>()
                ?? throw new InvalidOperationException(GetType() + " has no [BepInPlugin]");
            Info = new PluginInfo { Metadata = meta, Instance = this };
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
        }
    }

    public static class Paths
    {
        private static string _config;

        /// <summary>BepInEx/config under the working folder, unless set (or BEPINEX_CONFIG_PATH names one).</summary>
        public static string ConfigPath
        {
            get => _config ?? Environment.GetEnvironmentVariable("BEPINEX_CONFIG_PATH")
                ?? Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
            set => _config = value;
        }
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Creates plug-ins the way the loader does at game start: one manager object holding each one.</summary>
    public static class Chainloader
    {
        private static GameObject _manager;

        public static BaseUnityPlugin Load(Type type)
        {
            if (_manager == null)
            {
                _manager = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(_manager);
            }
            var plugin = (BaseUnityPlugin)_manager.AddComponent(type);
            Debug.Log($"Loaded plugin {plugin.Info.Metadata.Name} {plugin.Info.Metadata.Version}");
            return plugin;
        }

        /// <summary>Every [BepInPlugin] class of an assembly, as the loader finds them in a plug-in's dll.</summary>
        public static BaseUnityPlugin Load(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
                if (typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() != null)
                    return Load(type);
            return null;
        }

        public static void Unload(BaseUnityPlugin plugin) => UnityEngine.Object.Destroy(plugin);
    }
}
