/*
 * Sends the mod's messages, one method per level, to the BepInEx log source that
 * HashiramaPlugin.Awake passes to Init at startup.
 */
using BepInEx.Logging;

namespace HashiramaMod
{
    /// <summary>
    /// The mod's log, written through the plugin's logger.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Null until Init runs. Each writer calls it through ?., so messages sent before then are
        /// dropped instead of throwing.
        /// </summary>
        private static ManualLogSource logSource;

        public static void Init(ManualLogSource source)
        {
            logSource = source;
        }

        public static void Error(string message)
        {
            logSource?.LogError(message);
        }

        public static void Warning(string message)
        {
            logSource?.LogWarning(message);
        }

        public static void Info(string message)
        {
            logSource?.LogInfo(message);
        }

        public static void Debug(string message)
        {
            logSource?.LogDebug(message);
        }

        public static void ErrorAssetBundle(string assetName, string bundleName)
        {
            Error("asset " + assetName + " is missing from the asset bundle " + bundleName);
        }
    }
}
