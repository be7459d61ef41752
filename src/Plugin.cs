using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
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

        /// <summary>Where the end-of-game stats and tournament points are posted.</summary>
        public static ConfigEntry<string> StatsServerAddress;

        private void Awake()
        {
            Logger = base.Logger;
            StatsServerAddress = Config.Bind("Stats", "ServerAddress", "https://stats-collector.example/",
                "Address of the server the end-of-game stats and tournament points are posted to");
            LoadAssets();
            Minimap = gameObject.AddComponent<MinimapComponent>();
            new Harmony(PluginInfo.PLUGIN_GUID).PatchAll();
            Logger.LogInfo($"Plugin {PluginInfo.PLUGIN_GUID} is loaded!");
        }

        /// <summary>
        /// The mod's art (particle systems, colliders, minimap blips, shaders) comes from its asset
        /// bundle, which is not part of this repository: each static prefab and shader that is still
        /// unset gets a blank placeholder, a particle system for particle prefabs and the declaring
        /// component for a component's own prefab.
        /// </summary>
        private static void LoadAssets()
        {
            foreach (FieldInfo field in typeof(Plugin).Assembly.GetTypes()
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public))
                .Where(f => f.GetValue(null) == null))
            {
                if (field.FieldType == typeof(UnityEngine.Shader))
                    field.SetValue(null, UnityEngine.Shader.Find(field.Name));
                else if (field.FieldType == typeof(UnityEngine.GameObject) && field.Name.EndsWith("Prefab"))
                {
                    var prefab = new UnityEngine.GameObject(field.Name);
                    if (field.Name.Contains("ParticleSystem"))
                        prefab.AddComponent<UnityEngine.ParticleSystem>();
                    else if (typeof(UnityEngine.MonoBehaviour).IsAssignableFrom(field.DeclaringType) && !typeof(Fusion.NetworkBehaviour).IsAssignableFrom(field.DeclaringType))
                        prefab.AddComponent(field.DeclaringType);
                    prefab.SetActive(false);
                    field.SetValue(null, prefab);
                }
            }
        }
    }
}
