// Stand-in for the game's (Risk of Rain 2) InputBankTest: a body's buttons, move vector and aim. Hosts
// and tests push each button's state once per frame and set the move vector and aim.
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;
            public bool hasPressBeenClaimed;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                hasPressBeenClaimed &= newState;
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;

        public Vector3 moveVector;

        private Vector3 _aimDirection;
        private Vector3 _aimOrigin;
        private bool aimOriginSet;

        // Until an aim is set, the body aims along its facing.
        public Vector3 aimDirection
        {
            get => _aimDirection == Vector3.zero ? transform.forward : _aimDirection;
            set => _aimDirection = value.normalized;
        }

        // The body's aim origin unless one is set.
        public Vector3 aimOrigin
        {
            get
            {
                if (aimOriginSet)
                {
                    return _aimOrigin;
                }
                CharacterBody body = GetComponent<CharacterBody>();
                return body ? body.aimOrigin : transform.position;
            }
            set
            {
                _aimOrigin = value;
                aimOriginSet = true;
            }
        }

        public Ray GetAimRay()
        {
            return new Ray(aimOrigin, aimDirection);
        }
    }
}
