// Stand-in for the game (Risk of Rain 2): the application's load/fixed-update events, the run (difficulty,
// game over, end), masters and their bodies, players (NetworkUser, LocalUser) and the AI as far as its skill drivers go.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class RoR2Application
    {
        public static Action onLoad;

        // Forwarded to the engine's frame loop.
        public static event Action onFixedUpdate
        {
            add { Frame.onFixedUpdate += value; }
            remove { Frame.onFixedUpdate -= value; }
        }
    }

    public enum DifficultyIndex
    {
        Invalid = -1,
        Easy = 0,
        Normal = 1,
        Hard = 2,
        Count = 3
    }

    public class DifficultyDef
    {
        public float scalingValue;
        public string nameToken;
        public bool countsAsHardMode;

        public DifficultyDef(float scalingValue, string nameToken, bool countsAsHardMode)
        {
            this.scalingValue = scalingValue;
            this.nameToken = nameToken;
            this.countsAsHardMode = countsAsHardMode;
        }
    }

    public static class DifficultyCatalog
    {
        private static readonly DifficultyDef[] difficultyDefs =
        {
            new DifficultyDef(1f, "DIFFICULTY_EASY_NAME", false),
            new DifficultyDef(2f, "DIFFICULTY_NORMAL_NAME", false),
            new DifficultyDef(3f, "DIFFICULTY_HARD_NAME", true)
        };

        public static DifficultyDef GetDifficultyDef(DifficultyIndex difficultyIndex)
        {
            int i = (int)difficultyIndex;
            return i >= 0 && i < difficultyDefs.Length ? difficultyDefs[i] : null;
        }
    }

    public class GameEndingDef : ScriptableObject
    {
        public string cachedName;
        public bool isWin;
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
        public DifficultyIndex difficultyIndex;
    }

    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;
        public static event Action<Run, RunReport> onClientGameOverGlobal;

        public DifficultyIndex selectedDifficulty { get; set; }
        public bool isGameOverServer { get; private set; }

        // Creates the run object; the local user's achievements are installed for it.
        public static Run Begin(DifficultyIndex difficultyIndex)
        {
            if (instance)
            {
                DestroyImmediate(instance.gameObject);
            }
            var run = new GameObject("Run").AddComponent<Run>();
            run.selectedDifficulty = difficultyIndex;
            instance = run;
            AchievementManager.OnRunStart(run);
            onRunStartGlobal?.Invoke(run);
            return run;
        }

        public void BeginGameOver(GameEndingDef gameEndingDef)
        {
            if (isGameOverServer)
            {
                return;
            }
            isGameOverServer = true;
            onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEndingDef, difficultyIndex = selectedDifficulty });
            Destroy(gameObject);
        }

        private void FixedUpdate()
        {
            AchievementManager.Update();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
            AchievementManager.OnRunEnd();
            onRunDestroyGlobal?.Invoke(this);
        }
    }

    public class CharacterMaster : NetworkBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool isBoss;

        private CharacterBody body;

        public CharacterBody GetBody() => body;

        // The body's feet stand at the given position.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (!bodyPrefab)
            {
                return null;
            }
            var prefabMotor = bodyPrefab.GetComponent<CharacterMotor>();
            if (prefabMotor)
            {
                position.y += prefabMotor.capsuleHeight * 0.5f;
            }
            GameObject bodyObject = Instantiate(bodyPrefab, position, rotation);
            body = bodyObject.GetComponent<CharacterBody>();
            if (body)
            {
                body.master = this;
                if (body.teamComponent)
                {
                    body.teamComponent.teamIndex = teamIndex;
                }
                var direction = bodyObject.GetComponent<CharacterDirection>();
                if (direction)
                {
                    direction.forward = rotation * Vector3.forward;
                }
                body.RecalculateStats();
            }
            return body;
        }
    }

    public class PlayerCharacterMasterController : NetworkBehaviour
    {
        public NetworkUser networkUser;

        public CharacterMaster master => GetComponent<CharacterMaster>();
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instancesList = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = new ReadOnlyCollection<NetworkUser>(instancesList);

        public CharacterMaster master;

        public CharacterBody GetCurrentBody()
        {
            CharacterMaster m = master ? master : GetComponent<CharacterMaster>();
            return m ? m.GetBody() : null;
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

    public class LocalUser
    {
        public UserProfile userProfile = new UserProfile();

        // The first local NetworkUser is this user's.
        public NetworkUser currentNetworkUser
        {
            get
            {
                foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
                {
                    if (user && user.isLocalPlayer)
                    {
                        return user;
                    }
                }
                return null;
            }
        }

        public CharacterBody cachedBody
        {
            get
            {
                NetworkUser user = currentNetworkUser;
                return user ? user.GetCurrentBody() : null;
            }
        }
    }

    public static class LocalUserManager
    {
        /// <summary>
        /// This stub always holds one local user, so GetFirstLocalUser never gives null. In the
        /// game the list is empty until a user signs in, and GetFirstLocalUser gives null until
        /// then.
        /// </summary>
        private static readonly List<LocalUser> localUsersList = new List<LocalUser> { new LocalUser() };
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = new ReadOnlyCollection<LocalUser>(localUsersList);

        public static LocalUser GetFirstLocalUser() => localUsersList[0];
    }
}

namespace RoR2.CharacterAI
{
    // The game's AI, only as far as a master's skill drivers go: each fixed step on the server, for a master with a
    // living body, the nearest living body of another team is the enemy, and the first driver (in component order)
    // whose range holds the distance and whose skill is ready (when it must be) aims at it, chases it and holds its
    // skill's input.
    public class BaseAI : MonoBehaviour
    {
        public EntityStateMachine stateMachine;

        public CharacterMaster master => GetComponent<CharacterMaster>();

        private void FixedUpdate()
        {
            CharacterBody body = master.GetBody();
            AISkillDriver[] drivers = GetComponents<AISkillDriver>();
            if (!NetworkServer.active || drivers.Length == 0 || !body || !body.healthComponent.alive)
            {
                return;
            }
            var search = new BullseyeSearch { viewer = body, teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex), filterByLoS = false, searchOrigin = body.corePosition };
            search.RefreshCandidates();
            HurtBox target = search.GetResults().FirstOrDefault();
            CharacterBody enemy = target ? target.healthComponent.body : null;
            AISkillDriver chosen = null;
            if (enemy)
            {
                float distance = Vector3.Distance(enemy.corePosition, body.corePosition);
                foreach (AISkillDriver driver in drivers)
                {
                    GenericSkill skill = Skill(body.skillLocator, driver.skillSlot);
                    if (distance >= driver.minDistance && distance <= driver.maxDistance && (!driver.requireSkillReady || (skill && skill.IsReady())))
                    {
                        chosen = driver;
                        break;
                    }
                }
            }
            InputBankTest input = body.inputBank;
            // Only AtCurrentEnemy sets an aim in this stub. Every other aim type leaves the aim
            // direction as it was, unlike the game's AI, which also aims at the move target or
            // along the move direction.
            if (chosen && chosen.aimType == AISkillDriver.AimType.AtCurrentEnemy)
            {
                input.aimDirection = enemy.corePosition - input.aimOrigin;
            }
            Vector3 toEnemy = enemy ? enemy.corePosition - body.corePosition : Vector3.zero;
            // Only ChaseMoveTarget moves the body in this stub, straight at the enemy. Stop,
            // Strafe and Flee all give a zero move vector, and moveTargetType is never read. The
            // game's AI strafes and flees for those movement types.
            input.moveVector = chosen && chosen.movementType == AISkillDriver.MovementType.ChaseMoveTarget ? new Vector3(toEnemy.x, 0f, toEnemy.z).normalized : Vector3.zero;
            SkillSlot slot = chosen ? chosen.skillSlot : SkillSlot.None;
            input.skill1.PushState(slot == SkillSlot.Primary);
            input.skill2.PushState(slot == SkillSlot.Secondary);
            input.skill3.PushState(slot == SkillSlot.Utility);
            input.skill4.PushState(slot == SkillSlot.Special);
        }

        private static GenericSkill Skill(SkillLocator skills, SkillSlot slot)
        {
            return slot == SkillSlot.Primary ? skills.primary : slot == SkillSlot.Secondary ? skills.secondary
                : slot == SkillSlot.Utility ? skills.utility : slot == SkillSlot.Special ? skills.special : null;
        }
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType
        {
            CurrentEnemy,
            NearestFriendlyInSkillRange,
            CurrentLeader,
            Custom
        }

        public enum MovementType
        {
            Stop,
            ChaseMoveTarget,
            StrafeMovetarget,
            FleeMoveTarget
        }

        public enum AimType
        {
            None,
            AtMoveTarget,
            AtCurrentEnemy,
            AtCurrentLeader,
            MoveDirection
        }

        public string customName;
        public SkillSlot skillSlot;
        public bool requireSkillReady;
        public float minDistance;
        public float maxDistance = float.PositiveInfinity;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType;
    }
}
