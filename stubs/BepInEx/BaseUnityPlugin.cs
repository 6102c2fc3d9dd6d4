// Stand-in for BepInEx (the plugin loader): the plugin base class and its attributes.
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        private ConfigFile config;
        private ManualLogSource logger;

        /// <summary>
        /// The stub keeps config only in memory, while BepInEx backs Config with a .cfg file named
        /// after the plugin's GUID.
        /// </summary>
        public ConfigFile Config => config ??= new ConfigFile();

        public ManualLogSource Logger => logger ??= new ManualLogSource(PluginName());

        private string PluginName()
        {
            var meta = (BepInPlugin)System.Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            return meta != null ? meta.Name : GetType().Name;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class BepInPlugin : System.Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new System.Version(Version);
        }

        public string GUID { get; }

        public string Name { get; }

        public System.Version Version { get; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : System.Attribute
    {
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }

        public string DependencyGUID { get; }

        public DependencyFlags Flags { get; }
    }
}
