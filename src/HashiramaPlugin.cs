using BepInEx;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama;
using RoR2.ContentManagement;

namespace HashiramaMod
{
    /// <summary>
    /// The plugin the loader starts. It builds the survivor and hands its content pack to the game.
    /// </summary>
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.damagetype")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency(KizunaGUID)]
    [BepInPlugin(GUID, NAME, VERSION)]
    public class HashiramaPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.Quanenia.HashiramaMod";
        public const string NAME = "HashiramaMod";
        public const string VERSION = "1.0.0";

        // The sibling mod that the bonds (Bonds/*) call directly.
        public const string KizunaGUID = "com.Quanenia.KizunaMod";

        public static HashiramaPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);

            new HashiramaSurvivor().Initialize();

            ContentManager.collectContentPackProviders += add => add(new ContentPacks());
        }
    }
}
