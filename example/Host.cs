// The host: plays the loader's part (the plugin component on its GameObject, so Awake runs) and the game's part
// (content loaded from the mod's pack, a run on the flat stage, bodies spawned, inputs pressed frame by frame).
using System.Collections.Generic;
using HashiramaMod;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

public static class Host
{
    private static bool loaded;

    // Loads the plugin and the content once per process, then starts a fresh run.
    public static void StartRun(DifficultyIndex difficulty = DifficultyIndex.Normal)
    {
        if (Run.instance) Run.instance.BeginGameOver(RoR2Content.GameEndings.MainEnding);
        Frame.Reset();
        if (!loaded)
        {
            new GameObject("BepInEx_Manager").AddComponent<HashiramaPlugin>();
            ContentManager.LoadContent();
            loaded = true;
        }
        Run.Begin(difficulty);
    }

    // The survivor for the local player, feet at the given point, facing +z.
    public static CharacterBody SpawnPlayer(Vector3 feet)
    {
        var master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>();
        master.bodyPrefab = BodyCatalog.FindBodyPrefab("QuaneniaHashiramaBody");
        master.teamIndex = TeamIndex.Player;
        var user = master.gameObject.AddComponent<NetworkUser>();
        user.isLocalPlayer = true;
        user.master = master;
        master.gameObject.AddComponent<PlayerCharacterMasterController>().networkUser = user;
        return master.SpawnBody(feet, Quaternion.identity);
    }

    // An enemy of the game's, by master name ("LemurianMaster", "TitanMaster").
    public static CharacterBody SpawnEnemy(string masterName, Vector3 feet)
    {
        var master = Object.Instantiate(MasterCatalog.FindMasterPrefab(masterName)).GetComponent<CharacterMaster>();
        return master.SpawnBody(feet, Quaternion.LookRotation(Vector3.back));
    }

    // One frame with the named inputs held ("skill1".."skill4", "jump", "sprint", "form").
    public static void Step(CharacterBody body, ICollection<string> held)
    {
        var input = body ? body.inputBank : null;
        if (input)
        {
            input.skill1.PushState(held.Contains("skill1"));
            input.skill2.PushState(held.Contains("skill2"));
            input.skill3.PushState(held.Contains("skill3"));
            input.skill4.PushState(held.Contains("skill4"));
            input.jump.PushState(held.Contains("jump"));
            input.sprint.PushState(held.Contains("sprint"));
        }
        Input.SetKey(KeyCode.X, held.Contains("form"));
        Frame.Step();
    }
}
