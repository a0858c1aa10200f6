// Replacement for the plug-in loader's library (BepInEx), which no registry here serves: the plug-in
// attribute, the plug-in base and a config file that reads the plug-in's <GUID>.cfg. Nothing is
// written back to the file.
using BepInEx.Configuration;
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        // Only the GUID is read, to name the config file; the name and version are for the loader's log.
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
        }

        public string GUID { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // The loader names the config file after the GUID in the plug-in's own attribute.
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), guid + ".cfg"));
        }

        protected ConfigFile Config { get; }
    }
}
