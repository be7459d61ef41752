using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace LycansNewRoles
{
    /// <summary>
    /// The class BepInEx loads. Awake keeps the logger for the static callers and applies every
    /// Harmony patch class of this assembly.
    /// </summary>
    [BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public new static ManualLogSource Logger;

        /// <summary>The game settings the host chose for the mod's roles, gadgets and potions.</summary>
        public static CustomConfig CustomConfig = new CustomConfig();

        public static MinimapComponent Minimap;

        public static List<Skin> Skins = new List<Skin> { new Skin() };

        public static List<string> PetNames = new List<string> { "Pet" };

        public static bool PlayerIllusionCreated;

        private void Awake()
        {
            Logger = base.Logger;
            new Harmony(PluginInfo.PLUGIN_GUID).PatchAll();
            Logger.LogInfo($"Plugin {PluginInfo.PLUGIN_GUID} is loaded!");
        }
    }
}
