// Stand-in for the game (Risk of Rain 2): achievements. Registered achievement classes are found by their
// attribute when content loads, installed for the local user while a run lasts, follow the local body's
// index for their body requirement, and on Grant put their unlockable in the user's profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Achievements;

namespace RoR2
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAchievementAttribute : Attribute
    {
        public readonly string identifier;
        public readonly string unlockableRewardIdentifier;
        public readonly string prerequisiteAchievementIdentifier;
        public readonly uint lunarCoinReward;
        public readonly Type serverTrackerType;

        public RegisterAchievementAttribute(string identifier, string unlockableRewardIdentifier, string prerequisiteAchievementIdentifier, uint lunarCoinReward, Type serverTrackerType = null)
        {
            this.identifier = identifier;
            this.unlockableRewardIdentifier = unlockableRewardIdentifier;
            this.prerequisiteAchievementIdentifier = prerequisiteAchievementIdentifier;
            this.lunarCoinReward = lunarCoinReward;
            this.serverTrackerType = serverTrackerType;
        }
    }

    public class AchievementDef
    {
        public string identifier;
        public string unlockableRewardIdentifier;
        public Type type;
        public Type serverTrackerType;
    }

    public class UserProfile
    {
        public readonly List<string> achievements = new List<string>();
        public readonly List<UnlockableDef> unlockables = new List<UnlockableDef>();

        public bool HasAchievement(string achievementName) => achievements.Contains(achievementName);

        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockableDef && unlockables.Contains(unlockableDef);

        public bool HasUnlockable(string unlockableName) => unlockables.Any(u => u && u.cachedName == unlockableName);

        public void AddAchievement(string achievementName)
        {
            if (!achievements.Contains(achievementName))
            {
                achievements.Add(achievementName);
            }
        }

        public void GrantUnlockable(UnlockableDef unlockableDef)
        {
            if (unlockableDef && !unlockables.Contains(unlockableDef))
            {
                unlockables.Add(unlockableDef);
            }
        }
    }

    public static class AchievementManager
    {
        private static readonly List<AchievementDef> achievementDefs = new List<AchievementDef>();
        private static readonly List<BaseAchievement> installed = new List<BaseAchievement>();

        // Every loaded class that carries RegisterAchievement.
        public static void CollectAchievementDefs()
        {
            achievementDefs.Clear();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    var attribute = type.GetCustomAttribute<RegisterAchievementAttribute>();
                    if (attribute != null && typeof(BaseAchievement).IsAssignableFrom(type))
                    {
                        achievementDefs.Add(new AchievementDef
                        {
                            identifier = attribute.identifier,
                            unlockableRewardIdentifier = attribute.unlockableRewardIdentifier,
                            type = type,
                            serverTrackerType = attribute.serverTrackerType
                        });
                    }
                }
            }
        }

        public static AchievementDef GetAchievementDef(string identifier) => achievementDefs.Find(d => d.identifier == identifier);

        internal static void OnRunStart(Run run)
        {
            LocalUser localUser = LocalUserManager.GetFirstLocalUser();
            foreach (AchievementDef def in achievementDefs)
            {
                if (localUser.userProfile.HasAchievement(def.identifier) || installed.Any(a => a.achievementDef == def))
                {
                    continue;
                }
                var achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.achievementDef = def;
                achievement.localUser = localUser;
                installed.Add(achievement);
                achievement.OnInstall();
            }
            Update();
        }

        internal static void OnRunEnd()
        {
            foreach (BaseAchievement achievement in installed.ToArray())
            {
                Uninstall(achievement);
            }
        }

        // The body requirement follows the local user's current body.
        internal static void Update()
        {
            foreach (BaseAchievement achievement in installed.ToArray())
            {
                achievement.UpdateBodyRequirement();
            }
        }

        internal static void Grant(BaseAchievement achievement)
        {
            if (!installed.Contains(achievement))
            {
                return;
            }
            UserProfile profile = achievement.userProfile;
            profile.AddAchievement(achievement.achievementDef.identifier);
            profile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(achievement.achievementDef.unlockableRewardIdentifier));
            Uninstall(achievement);
        }

        private static void Uninstall(BaseAchievement achievement)
        {
            if (installed.Remove(achievement))
            {
                achievement.OnUninstall();
            }
        }
    }
}

namespace RoR2.Achievements
{
    public abstract class BaseAchievement
    {
        public AchievementDef achievementDef;
        public LocalUser localUser;
        public BaseServerAchievement serverAchievement;

        public BodyIndex requiredBodyIndex { get; private set; } = BodyIndex.None;
        public bool meetsBodyRequirement { get; private set; }

        public UserProfile userProfile => localUser?.userProfile;

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            meetsBodyRequirement = false;
            UpdateBodyRequirement();
        }

        public virtual void OnUninstall()
        {
            if (meetsBodyRequirement)
            {
                meetsBodyRequirement = false;
                OnBodyRequirementBroken();
            }
            SetServerTracked(false);
        }

        public virtual BodyIndex LookUpRequiredBodyIndex()
        {
            return BodyIndex.None;
        }

        public virtual void OnBodyRequirementMet()
        {
        }

        public virtual void OnBodyRequirementBroken()
        {
        }

        internal void UpdateBodyRequirement()
        {
            bool meets;
            if (requiredBodyIndex == BodyIndex.None)
            {
                meets = true;
            }
            else
            {
                CharacterBody body = localUser?.cachedBody;
                meets = body && body.bodyIndex == requiredBodyIndex;
            }
            if (meets != meetsBodyRequirement)
            {
                meetsBodyRequirement = meets;
                if (meets)
                {
                    OnBodyRequirementMet();
                }
                else
                {
                    OnBodyRequirementBroken();
                }
            }
        }

        public void SetServerTracked(bool shouldTrack)
        {
            if (shouldTrack && serverAchievement == null && achievementDef?.serverTrackerType != null)
            {
                serverAchievement = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType, true);
                serverAchievement.achievement = this;
                serverAchievement.OnInstall();
            }
            else if (!shouldTrack && serverAchievement != null)
            {
                BaseServerAchievement old = serverAchievement;
                serverAchievement = null;
                old.OnUninstall();
            }
        }

        public void Grant()
        {
            AchievementManager.Grant(this);
        }
    }

    public abstract class BaseServerAchievement
    {
        public BaseAchievement achievement;

        public AchievementDef achievementDef => achievement?.achievementDef;

        public virtual void OnInstall()
        {
        }

        public virtual void OnUninstall()
        {
        }

        public CharacterBody GetCurrentBody()
        {
            return achievement?.localUser?.cachedBody;
        }

        public void Grant()
        {
            achievement?.Grant();
        }
    }
}
