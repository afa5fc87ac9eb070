/*
 * Plugin entry point. On Awake it stores the instance and logger for static use by the patches,
 * binds four config entries, and applies every Harmony patch in the assembly. The patches read the
 * config values through Plugin.Instance each time they run.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace DryBeehives
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "lethalcompany.drybeehives";
        public const string PluginName = "DryBeehives";
        public const string PluginVersion = "1.0.0";

        private Harmony? _harmony;

        /// <summary>
        /// The SpawnHiveNearEnemy prefix and SpawnHiveClientRpc postfix treat a null Instance as
        /// disabled.
        /// </summary>
        internal static Plugin? Instance { get; private set; }
        internal static ManualLogSource? Log { get; private set; }

        // --- Configuration Entries ---
        public ConfigEntry<bool> ModEnabled { get; private set; } = null!;
        public ConfigEntry<float> ShoreBufferDistance { get; private set; } = null!;
        public ConfigEntry<float> MaxSearchRadius { get; private set; } = null!;
        public ConfigEntry<bool> VerboseLogging { get; private set; } = null!;

        private void Awake()
        {
            // Set before binding and patching, so patches that run after PatchAll can already
            // reach the instance and logger.
            Instance = this;
            Log = Logger;

            ModEnabled = Config.Bind("General", "Enabled", true, "If true, beehives (and their Circuit Bees) that try to spawn inside static water bodies (ponds/lakes) will be moved to the nearest dry shore/ground.");
            ShoreBufferDistance = Config.Bind("Placement", "ShoreBufferDistance", 2.0f, "Minimum distance (in meters) from the edge of a static water collider to place a relocated beehive so it stays safely on dry land.");
            MaxSearchRadius = Config.Bind("Placement", "MaxSearchRadius", 80.0f, "Maximum outward search radius (in meters) when looking for the nearest dry NavMesh position.");
            VerboseLogging = Config.Bind("Debug", "VerboseLogging", true, "Log whenever a beehive or bee swarm is detected in static water and relocated to dry ground.");

            // The plugin GUID doubles as the Harmony id.
            _harmony = new Harmony(PluginGuid);
            
            // Apply all Harmony patches in this assembly
            _harmony.PatchAll(typeof(Plugin).Assembly);

            // This reports the enabled state only at load; the patches read ModEnabled.Value each
            // time they run.
            Log.LogInfo($"{PluginName} v{PluginVersion} loaded! Static pond/lake beehive relocation is {(ModEnabled.Value ? "ENABLED" : "DISABLED")}.");
        }
    }
}
