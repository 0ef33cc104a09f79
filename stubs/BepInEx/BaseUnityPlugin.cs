// Stand-in for the mod loader's plug-in attribute, plug-in base class and folder paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = System.Version.TryParse(Version, out Version parsed) ? parsed : null;
        }

        public string GUID { get; }

        public string Name { get; }

        // Null when the version string does not parse.
        public Version Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            Type type = GetType();
            if (!(Attribute.GetCustomAttribute(type, typeof(BepInPlugin), false) is BepInPlugin metadata))
            {
                throw new InvalidOperationException($"Plug-in type {type.FullName} has no [BepInPlugin] attribute.");
            }

            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true, metadata);
            Logger = new ManualLogSource(metadata.Name);
        }

        protected ConfigFile Config { get; }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        // The loader's config folder; a host or test may point it elsewhere before plug-ins load.
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}
