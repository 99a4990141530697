/*
 * Replacement for the parts of the BepInEx mod loader that the plug-in calls: the plug-in
 * attribute, the plug-in base class with its logger, and the folder of the settings files, which
 * the host part sets.
 */
using System;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }

        public string GUID { get; }

        public string Name { get; }

        public Version Version { get; }
    }

    /// <summary>
    /// Its logger is named after the plug-in's attribute, as the loader names it.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));

            Logger = new ManualLogSource(metadata == null ? GetType().Name : metadata.Name);
        }

        protected ManualLogSource Logger { get; }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + SourceName + "] " + data);
        }
    }
}
