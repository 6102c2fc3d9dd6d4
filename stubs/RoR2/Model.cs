// Stand-in for the game (Risk of Rain 2): the model side of a body (ModelLocator, CharacterModel, ChildLocator,
// AimAnimator) and skins (SkinDef, ModelSkinController). They keep their values; a skin applies its renderer
// infos and object activations.
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
        public Transform modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
        }

        public enum VisibilityLevel
        {
            Invisible,
            Cloaked,
            Revealed,
            Visible
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public int invisibilityCount;

        public VisibilityLevel visibility => invisibilityCount > 0 ? VisibilityLevel.Invisible : VisibilityLevel.Visible;
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones;
    }

    public class AimAnimator : MonoBehaviour
    {
        public bool enableAimWeight = true;
    }

    public class SkinDef : ScriptableObject
    {
        [Serializable]
        public struct GameObjectActivation
        {
            public GameObject gameObject;
            public bool shouldActivate;
        }

        public string nameToken;
        public Sprite icon;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public GameObjectActivation[] gameObjectActivations = new GameObjectActivation[0];

        // Puts the skin's renderer infos on the model and (de)activates its objects.
        public void Apply(GameObject modelObject)
        {
            // Mesh replacements, which the game's skins also apply, are not handled here.
            var model = modelObject ? modelObject.GetComponent<CharacterModel>() : null;
            if (model && rendererInfos != null)
            {
                model.baseRendererInfos = (CharacterModel.RendererInfo[])rendererInfos.Clone();
            }
            if (gameObjectActivations != null)
            {
                foreach (GameObjectActivation activation in gameObjectActivations)
                {
                    if (activation.gameObject)
                    {
                        activation.gameObject.SetActive(activation.shouldActivate);
                    }
                }
            }
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }
}

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public int FindChildIndex(string childName)
    {
        for (int i = 0; i < transformPairs.Length; i++)
        {
            if (transformPairs[i].name == childName)
            {
                return i;
            }
        }
        return -1;
    }

    public Transform FindChild(string childName)
    {
        int i = FindChildIndex(childName);
        return i < 0 ? null : transformPairs[i].transform;
    }
}
