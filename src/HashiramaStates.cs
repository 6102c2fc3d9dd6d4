/*
 * Registers each entity state type of the kit through Content.AddEntityState. This has to run
 * during setup for those types to be usable as states.
 */
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.SkillStates;
using RoR2;
using RoR2.Skills;
using R2API;
using EntityStates;
using UnityEngine;
using HashiramaMod.Survivors.Hashirama.Components;

namespace HashiramaMod.Survivors.Hashirama
{
    public static class HashiramaStates
    {
        public static void Init()
        {
            // Ten types are listed here; any state left out is not registered by this method.
            Content.AddEntityState(typeof(HashiramaMain));
            Content.AddEntityState(typeof(MokutonPrimary));
            Content.AddEntityState(typeof(WoodSwing));
            Content.AddEntityState(typeof(WoodAirSwing));
            Content.AddEntityState(typeof(WoodDragon));
            Content.AddEntityState(typeof(WoodDive));
            Content.AddEntityState(typeof(CatapultTree));
            Content.AddEntityState(typeof(JukaiKotan));
            Content.AddEntityState(typeof(HashiramaIntro));
            Content.AddEntityState(typeof(HashiramaForestIntro));
        }
    }
}
