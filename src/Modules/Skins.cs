using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HashiramaMod.Modules
{
    /// <summary>
    /// Skin definitions and their icons.
    /// </summary>
    public static class Skins
    {
        /// <summary>
        /// A skin over the model's renderers that shows the parts in shown and hides those in
        /// hidden. The skin's name is also its name token.
        /// </summary>
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos,
            GameObject root, GameObject[] shown, GameObject[] hidden, UnlockableDef unlockableDef = null)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.unlockableDef = unlockableDef;

            // A copy, so later changes to the model's infos do not reach the skin.
            skinDef.rendererInfos = new CharacterModel.RendererInfo[defaultRendererInfos.Length];
            defaultRendererInfos.CopyTo(skinDef.rendererInfos, 0);

            List<SkinDef.GameObjectActivation> activations = new List<SkinDef.GameObjectActivation>();
            foreach (GameObject part in shown)
                activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = true });
            foreach (GameObject part in hidden)
                activations.Add(new SkinDef.GameObjectActivation { gameObject = part, shouldActivate = false });
            skinDef.gameObjectActivations = activations.ToArray();

            return skinDef;
        }

        /// <summary>
        /// A square icon in four triangles meeting at its centre: top, right, bottom and left.
        /// </summary>
        public static Sprite CreateSkinIcon(Color top, Color right, Color bottom, Color left)
        {
            const int size = 128;
            Color[] pixels = new Color[size * size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Which side of the two diagonals the pixel lies on picks its triangle.
                    bool aboveRising = y > x;
                    bool aboveFalling = y > size - 1 - x;
                    Color color;
                    if (aboveRising && aboveFalling) color = top;
                    else if (!aboveRising && !aboveFalling) color = bottom;
                    else if (aboveFalling) color = right;
                    else color = left;
                    pixels[y * size + x] = color;
                }
            }

            Texture2D texture = new Texture2D(size, size);
            texture.SetPixels(pixels);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }
    }
}
