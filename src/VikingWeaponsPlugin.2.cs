/*
 * BepInEx entry point. Awake stores the instance and logger, loads config, applies every Harmony
 * patch in the assembly under the plugin GUID, then registers weapon profiles. OnDestroy removes
 * those patches. Config must load first, because RegisterAll and the patched methods read
 * ModConfig values.
 */
using BepInEx;
using HarmonyLib;
using VikingWeapons.Legacy.Profiles;

namespace VikingWeapons.Legacy
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.vallerex.vikinglib")]
    public class VikingWeaponsPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.vallerex.vikingweapons";
        public const string ModName = "VikingWeapons";
        public const string ModVersion = "0.2.0";

        private Harmony? _harmony;

        /// <summary>Reference to the current plugin instance.</summary>
        public static VikingWeaponsPlugin? Instance { get; private set; }
        /// <summary>
        /// Null until Awake assigns it, so nothing may log earlier.
        /// </summary>
        public static BepInEx.Logging.ManualLogSource Log { get; private set; } = null!;

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Initialize config
            Configuration.ModConfig.Init(Config);

            // Initialize Harmony and apply patches
            _harmony = new Harmony(ModGUID);
            _harmony.PatchAll();

            // Register runtime weapon profiles/overhaul rules
            WeaponProfiles.RegisterAll();

            Log.LogInfo($"{ModName} v{ModVersion} initialized successfully.");
        }

        private void OnDestroy()
        {
            // Removes only the patches made under this Harmony id. The null check covers a plugin
            // whose Awake never ran.
            _harmony?.UnpatchSelf();
        }
    }
}
