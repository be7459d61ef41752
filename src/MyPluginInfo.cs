/*
 * Holds plugin identity constants: the GUID matches PluginInfo's, while the name and version
 * differ.
 */
namespace LycansNewRoles
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "LycansNewRoles";

        public const string PLUGIN_NAME = "My first plugin";

        public const string PLUGIN_VERSION = "1.0.0";
    }
}
