/*
 * Holds the plugin's GUID, display name and version as compile-time constants.
 */
namespace LycansNewRoles
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "LycansNewRoles";
        public const string PLUGIN_NAME = "Lycans New Roles";
        public const string PLUGIN_VERSION = "0.362";
    }
}
