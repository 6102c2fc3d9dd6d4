using RoR2;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Bundle materials moved onto the game's own (Hopoo) shader.
    /// </summary>
    public static class Materials
    {
        private static Shader hopooShader;

        /// <summary>
        /// The bundle's material on the game's shader; null when the bundle lacks it.
        /// </summary>
        public static Material LoadMaterial(AssetBundle assetBundle, string materialName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialName);
            if (!material)
            {
                Log.ErrorAssetBundle(materialName, assetBundle.name);
                return null;
            }
            return ConvertDefaultShaderToHopoo(material);
        }

        /// <summary>
        /// Swaps the shader in place. The main texture and colour carry over under the same names;
        /// the normal map moves from Standard's _BumpMap to the game's _NormalTex.
        /// </summary>
        public static Material ConvertDefaultShaderToHopoo(Material material)
        {
            if (!hopooShader)
                hopooShader = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");

            Texture normalMap = material.GetTexture("_BumpMap");
            material.shader = hopooShader;
            if (normalMap)
                material.SetTexture("_NormalTex", normalMap);
            return material;
        }

        public static Material SetEmission(Material material, float strength, Color color)
        {
            material.SetFloat("_EmPower", strength);
            material.SetColor("_EmColor", color);
            return material;
        }
    }
}
