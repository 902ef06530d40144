/*
 * Plugin entry point. When the plugin object wakes, it sets up config, applies every Harmony patch
 * in the assembly, registers the weapon profiles and starts the combat handlers; on destroy it
 * removes its patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using VikingWeapons.Configuration;
using VikingWeapons.Profiles;
using VikingWeapons.Combat;

namespace VikingWeapons
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    [BepInDependency("com.vallerex.vikinglib")]
    public class VikingWeaponsPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "com.vallerex.vikingweapons";
        public const string ModName = "VikingWeapons";
        public const string ModVersion = "0.3.0";

        private Harmony _harmony;

        public static VikingWeaponsPlugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Instance = this;
            Log = Logger;

            // Config is set up before patching and registration, because RegisterAll reads
            // ModConfig values at once and the patches read them on every call.
            ModConfig.Init(Config);

            _harmony = new Harmony(ModGUID);
            _harmony.PatchAll();

            // Register weapon attack profiles with VikingLib registry
            WeaponProfiles.RegisterAll();

            WeaponCombatHandlers.Init();

            Log.LogInfo($"{ModName} v{ModVersion} initialized successfully.");
        }

        private void OnDestroy()
        {
            // UnpatchAll(ModGUID) removes only the patches made under ModGUID.
            _harmony?.UnpatchAll(ModGUID);
        }
    }
}
