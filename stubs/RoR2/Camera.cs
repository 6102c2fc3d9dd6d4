// Stand-in for the game (Risk of Rain 2): camera, screen and UI-ish pieces (CameraRigController, camera
// overrides and params, fade, indicators, lobby mannequins). They keep their values and do nothing else.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public struct CameraState
    {
        public Vector3 position;
        public Quaternion rotation;
        public float fov;
    }

    public interface ICameraStateProvider
    {
        void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState);

        bool IsUserLookAllowed(CameraRigController cameraRigController);

        bool IsUserControlAllowed(CameraRigController cameraRigController);

        bool IsHudAllowed(CameraRigController cameraRigController);
    }

    public class CameraRigController : MonoBehaviour
    {
        private static readonly List<CameraRigController> instancesList = new List<CameraRigController>();
        public static readonly ReadOnlyCollection<CameraRigController> readOnlyInstancesList = new ReadOnlyCollection<CameraRigController>(instancesList);

        public GameObject target;
        public bool enableFading = true;
        public Camera sceneCam;
        public NetworkUser viewer;
        public CameraState currentCameraState;

        private ICameraStateProvider overrideCam;

        public bool hasOverride => overrideCam != null;

        /// <summary>
        /// lerpDuration is ignored: the stub switches to the new override at once, while the game
        /// blends from the current camera state over that many seconds.
        /// </summary>
        public void SetOverrideCam(ICameraStateProvider newOverrideCam, float lerpDuration = 1f)
        {
            overrideCam = newOverrideCam;
        }

        public bool IsOverrideCam(ICameraStateProvider testOverrideCam)
        {
            return overrideCam == testOverrideCam;
        }

        private void OnEnable()
        {
            instancesList.Add(this);
        }

        private void OnDisable()
        {
            instancesList.Remove(this);
        }
    }

    public struct BlendableFloat
    {
        public float value;
        public float alpha;

        public static implicit operator BlendableFloat(float value) => new BlendableFloat { value = value, alpha = 1f };
    }

    public struct BlendableVector3
    {
        public Vector3 value;
        public float alpha;

        public static implicit operator BlendableVector3(Vector3 value) => new BlendableVector3 { value = value, alpha = 1f };
    }

    public struct CharacterCameraParamsData
    {
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat pivotVerticalOffset;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public struct CameraParamsOverrideRequest
        {
            public CharacterCameraParamsData cameraParamsData;
            public float priority;
        }

        public struct CameraParamsOverrideHandle
        {
            public object target;

            public bool isValid => target != null;
        }

        private class Override
        {
            public CameraParamsOverrideRequest request;
        }

        private readonly List<Override> overrides = new List<Override>();

        /// <summary>
        /// transitionDuration is ignored and nothing blends in this stub; the game fades an added
        /// override in over that time.
        /// </summary>
        public CameraParamsOverrideHandle AddParamsOverride(CameraParamsOverrideRequest request, float transitionDuration = 0.2f)
        {
            var entry = new Override { request = request };
            overrides.Add(entry);
            return new CameraParamsOverrideHandle { target = entry };
        }

        public CameraParamsOverrideHandle RemoveParamsOverride(CameraParamsOverrideHandle handle, float transitionDuration = 0.2f)
        {
            overrides.Remove(handle.target as Override);
            return default;
        }
    }

    public static class FadeToBlackManager
    {
        public static int fadeCount;
    }

    public class Indicator
    {
        // The indicators being shown (the game draws each one's visualizer at its target); a read-back.
        public static readonly List<Indicator> shown = new List<Indicator>();

        public GameObject owner;
        public GameObject visualizerPrefab;
        public Transform targetTransform;
        private bool isActive;

        public bool active
        {
            get => isActive;
            // The game creates an instance of the visualizer prefab when an indicator turns on and
            // removes it when it turns off; this stub only adds the indicator to shown or takes it
            // out.
            set
            {
                if (isActive == value) return;
                isActive = value;
                if (value) shown.Add(this);
                else shown.Remove(this);
            }
        }

        public Indicator(GameObject owner, GameObject visualizerPrefab)
        {
            this.owner = owner;
            this.visualizerPrefab = visualizerPrefab;
        }
    }
}

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour
    {
        public NetworkUser networkUser;
    }
}

// Namespaces the mod imports without using a type from them; each holds one of the game's types.
namespace RoR2.Networking
{
    public class NetworkManagerSystem : MonoBehaviour
    {
    }
}

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
    }
}

namespace RoR2.Stats
{
    public class StatDef
    {
    }
}

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
    }
}
