// The host example: loads the mod as the loader and the game would, spawns the survivor for the local player and
// the enemies that the arguments name, holds the named inputs for the named frames (60 a second), and prints the
// mod's log, his survivor's name and subtitle (en, es-419, es-ES), each state as it starts, and at the end each body's
// health, buffs and states, then his armour, sprint, facing and skills (with their cooldowns), the local profile's
// unlockables and the sounds played.
//   enemy=x,z | titan=x,z | beetle=x,z    a Lemurian (a Titan, a Beetle) with its feet at (x, 0, z)
//   ai=x,z                      his own AI master, spawned as an enemy there
//   ally=Name,x,z | bond=Name,x,z    one of the game's bodies named as a sibling mod's character, on his team
//                               (bond: also bonded to him, the sibling's KizunaGifts.Bond)
//   skill1=A-B ... skill4, jump, sprint, form    that input held from frame A to frame B
//   aim=x,y,z                   the aim direction
//   move=x,z                    the movement stick, held all run
//   wall=z                      a wall of world geometry 5 m high, 10 m wide and deep, its face z ahead
//   level=N | level=N@F         his level from the start, or from frame F (the golem's mastery is level 20)
//   difficulty=Easy|Normal|Hard the run's difficulty (Hard is Monsoon)
//   falseson=x,z                a Lemurian there whose death state is the False Son's (SkyJumpDeathState)
//   lobby=F                     his display prefab in the local player's character-select slot, hidden at frame F
// One-shots at frame F:
//   hit=D@F | hit=D,i@F         the nearest enemy of body i (0 = him, then in argument order) hits it for D
//                               (with no living enemy left, no attacker)
//   signal=Name@F               the last ally raises the sibling signal Name about its nearest enemy (Kizuna.Raise)
//   fire=x,z@F                  the last ally raises its fire on his forest at (x, 0, z) (KizunaReactions.Raise)
//   end=Ending@F                the run ends (Run.BeginGameOver) with RoR2Content.GameEndings.Ending
//   frames=N                    how long to run (default 600)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using KizunaMod;
using RoR2;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.StartRun(args.Where(a => a.StartsWith("difficulty=")).Select(a => Enum.Parse<DifficultyIndex>(a.Substring(11))).DefaultIfEmpty(DifficultyIndex.Normal).Last());
        var player = Host.SpawnPlayer(Vector3.zero);
        var survivor = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab("QuaneniaHashiramaBody"));
        Console.WriteLine("his survivor: " + string.Join(" | ", new[] { "en", "es-419", "es-ES" }.Select(l =>
            $"{l} {R2API.LanguageAPI.GetString(survivor.displayNameToken, l)}, {R2API.LanguageAPI.GetString(player.subtitleNameToken, l)}")));
        var bodies = new List<CharacterBody> { player };
        var held = new List<(string input, int from, int to)>();
        var once = new List<(int frame, Action act)>();
        var masters = new Dictionary<string, string> { ["enemy"] = "LemurianMaster", ["titan"] = "TitanMaster", ["beetle"] = "BeetleMaster", ["ai"] = "QuaneniaHashiramaMonsterMaster" };
        CharacterBody ally = null;
        CharacterBody Nearest(CharacterBody to) => bodies.Where(b => b && b.healthComponent.alive && b.teamComponent.teamIndex != to.teamComponent.teamIndex)
            .OrderBy(b => (b.corePosition - to.corePosition).sqrMagnitude).FirstOrDefault();
        int frames = 600;
        foreach (var arg in args)
        {
            var (key, value) = (arg.Split('=')[0], arg.Split('=')[1]);
            int at = value.Contains('@') ? int.Parse(value.Split('@')[1]) : 0;
            var words = value.Split('@')[0].Split(',');
            string name = char.IsLetter(words[0][0]) ? words[0] : null;
            float[] n = System.Text.RegularExpressions.Regex.Split(string.Join(",", words.Skip(name == null ? 0 : 1)), @",|(?<=\d)-").Where(s => s != "")
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (masters.ContainsKey(key)) bodies.Add(Host.SpawnEnemy(masters[key], new Vector3(n[0], 0f, n[1])));
            else if (key == "ally" || key == "bond")
            {
                bodies.Add(ally = Host.SpawnEnemy("CommandoMonsterMaster", new Vector3(n[0], 0f, n[1])));
                ally.gameObject.name = name;
                ally.teamComponent.teamIndex = TeamIndex.Player;
                if (key == "bond") KizunaGifts.Bond(player, ally);
            }
            else if (key == "falseson")
            {
                bodies.Add(Host.SpawnEnemy("LemurianMaster", new Vector3(n[0], 0f, n[1])));
                bodies.Last().GetComponent<CharacterDeathBehavior>().deathState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.FalseSonBoss.SkyJumpDeathState));
            }
            else if (key == "lobby")
            {
                var slot = new GameObject("Slot").AddComponent<RoR2.SurvivorMannequins.SurvivorMannequinSlotController>();
                slot.networkUser = player.master.GetComponent<NetworkUser>();
                var display = UnityEngine.Object.Instantiate(survivor.displayPrefab, slot.transform);
                once.Add(((int)n[0], () => display.SetActive(false)));
            }
            else if (key == "level") once.Add((at, () => player.level = n[0]));
            else if (key == "difficulty") { } // read above, before the run begins
            else if (key == "hit")
            {
                var victim = bodies[n.Length > 1 ? (int)n[1] : 0];
                once.Add((at, () => { var by = Nearest(victim)?.gameObject; victim.healthComponent.TakeDamage(new DamageInfo { attacker = by, inflictor = by,
                    damage = n[0], procCoefficient = 1f, position = victim.corePosition }); }));
            }
            else if (key == "signal")
            {
                var source = ally;
                once.Add((at, () => { var other = Nearest(source);
                    Kizuna.Raise(name, new Kizuna.Signal { source = source, other = other, point = other ? other.corePosition : source.corePosition }); }));
            }
            else if (key == "fire")
            {
                var source = ally;
                once.Add((at, () => KizunaReactions.Raise("TeamUp.ForestFire", "Hashirama.Forest", new Vector3(n[0], 0f, n[1]), source)));
            }
            else if (key == "end") once.Add((at, () => Run.instance.BeginGameOver((GameEndingDef)typeof(RoR2Content.GameEndings).GetField(name).GetValue(null))));
            else if (key == "aim") player.inputBank.aimDirection = new Vector3(n[0], n[1], n[2]);
            else if (key == "frames") frames = (int)n[0];
            else if (key == "move") player.inputBank.moveVector = new Vector3(n[0], 0f, n[1]);
            else if (key == "wall")
            {
                var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
                wall.transform.position = new Vector3(0f, 2.5f, n[0] + 5f);
                wall.AddComponent<BoxCollider>().size = new Vector3(10f, 5f, 10f);
            }
            else held.Add((key, (int)n[0], (int)n[1]));
        }

        var shown = new Dictionary<EntityStateMachine, EntityStates.EntityState>();
        for (int frame = 0; frame <= frames; frame++)
        {
            foreach (var machine in player ? player.GetComponents<EntityStateMachine>() : new EntityStateMachine[0])
            {
                if (machine.state != null && (!shown.TryGetValue(machine, out var last) || last != machine.state))
                    Console.WriteLine($"[{Time.fixedTime:0.00}s] {machine.customName}: {machine.state.GetType().Name}");
                shown[machine] = machine.state;
            }
            foreach (var (_, act) in once.Where(o => o.frame == frame)) act();
            Host.Step(player, held.Where(h => frame >= h.from && frame <= h.to).Select(h => h.input).ToList());
        }

        foreach (var body in bodies)
        {
            var buffs = Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Where(b => body && body.GetBuffCount(b) > 0).Select(b => $"{b.name}×{body.GetBuffCount(b)}");
            var states = body ? body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}") : new string[0];
            Console.WriteLine($"{(body ? body.name : "(gone)")}{(body ? $" feet {body.footPosition}" : "")}: health {(body ? body.healthComponent.health : 0f):0.0}/{(body ? body.healthComponent.fullHealth : 0f):0.0}" +
                $", buffs [{string.Join(", ", buffs)}], states [{string.Join(", ", states)}]");
        }
        Console.WriteLine($"his armor {(player ? player.armor : 0f)}, sprinting {(player && player.isSprinting)}, facing {(player ? player.GetComponent<CharacterDirection>().forward : Vector3.zero)}, skills [{(player ? string.Join(", ", player.skillLocator.allSkills.Select(k => $"{k.skillDef.skillName} {k.cooldownRemaining:0.0}s")) : "")}]" +
            $", profile unlockables [{string.Join(", ", LocalUserManager.readOnlyLocalUsersList[0].userProfile.unlockables.Select(u => u.cachedName))}]" +
            $", sounds [{string.Join(", ", Util.playedSounds.GroupBy(s => s).Select(g => $"{g.Key}×{g.Count()}"))}]");
    }
}
