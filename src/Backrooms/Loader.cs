/*
 * BepInEx plugin entry point. Awake binds two host-side config values, loads the "backrooms" asset
 * bundle from the plugin DLL's folder, applies the Hook patches, then invokes tagged
 * initialisation methods by hand. The bundle is loaded before patching because the patched menu
 * and round start read Loader.AssetBundle.
 */
using UnityEngine;
using System.Reflection;
using HarmonyLib;
using BepInEx;
using System.IO;
using BepInEx.Configuration;

namespace Backrooms
{
    [BepInPlugin("Daldarex.Backrooms", "Backrooms", "0.1.3")]
    public class Loader : BaseUnityPlugin
    {

        /// <summary>
        /// Stays null until Awake runs.
        /// </summary>
        public static AssetBundle AssetBundle { get; private set; } = null;
        public static ConfigEntry<float> TeleportationOdds { get; private set; }
        public static ConfigEntry<int> NumberOfSmilers { get; private set; }

        private void Awake()
        {
            // The default of 3 means a 3 percent chance per kill or damage roll.
            TeleportationOdds = Config.Bind("General", "Teleportation odds", 3f, "Odds to be teleported (in %) - This settings has to be changed by the host");
            NumberOfSmilers = Config.Bind("General", "Number of smilers", 1, "Number of smilers to spawn in the Backrooms - This settings has to be changed by the host");
            AssetBundle = AssetBundle.LoadFromFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "backrooms"));
            // Only the patches declared in Hook are applied.
            new Harmony("Daldarex.Backrooms").CreateClassProcessor(typeof(Hook)).Patch();
            Logger.LogInfo("Plugin Backrooms is loaded!");
            // Find and run our methods tagged with RuntimeInitializeOnLoadMethod, needed to use our Assets
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes())
            {
                // Public methods are not searched, so a public method with the attribute is never
                // run. Each method found is invoked with no target and no arguments.
                foreach (var method in type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    if (method.GetCustomAttributes(typeof(RuntimeInitializeOnLoadMethodAttribute), false).Length > 0)
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }

    }
}
