using BepInEx.Configuration;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Settings in the plugin's config file.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Binds a setting. A setting that needs a restart says so in its description.
        /// </summary>
        public static ConfigEntry<T> BindAndOptions<T>(string section, string name, T defaultValue, string description, bool restartRequired = false)
        {
            if (restartRequired)
                description += " (restart required)";
            return HashiramaPlugin.instance.Config.Bind(section, name, defaultValue, description);
        }
    }
}
