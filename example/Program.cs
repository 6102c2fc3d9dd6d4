// The host example: loads the mod as the loader and the game would, spawns the survivor for the local player and
// the enemies that the arguments name, holds the named inputs for the named frames (60 a second), and prints the
// mod's log, each state as it starts, and at the end each body's health, buffs and states.
//   enemy=x,z | titan=x,z        a Lemurian (or a Titan) with its feet at (x, 0, z)
//   skill1=A-B ... skill4, jump, sprint, form    that input held from frame A to frame B
//   aim=x,y,z                   the aim direction
//   move=x,z                    the movement stick, held all run
//   wall=z                      a wall of world geometry 5 m high, 10 m wide and deep, its face z ahead
//   frames=N                    how long to run (default 600)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RoR2;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Host.StartRun();
        var player = Host.SpawnPlayer(Vector3.zero);
        var bodies = new List<CharacterBody> { player };
        var held = new List<(string input, int from, int to)>();
        int frames = 600;
        foreach (var arg in args)
        {
            var (key, value) = (arg.Split('=')[0], arg.Split('=')[1]);
            float[] n = System.Text.RegularExpressions.Regex.Split(value, @",|(?<=\d)-").Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (key == "enemy" || key == "titan") bodies.Add(Host.SpawnEnemy(key == "enemy" ? "LemurianMaster" : "TitanMaster", new Vector3(n[0], 0f, n[1])));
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
            Host.Step(player, held.Where(h => frame >= h.from && frame <= h.to).Select(h => h.input).ToList());
        }

        foreach (var body in bodies)
        {
            var buffs = Enumerable.Range(0, BuffCatalog.buffCount).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i)).Where(b => body && body.GetBuffCount(b) > 0).Select(b => $"{b.name}×{body.GetBuffCount(b)}");
            var states = body ? body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}") : new string[0];
            Console.WriteLine($"{(body ? body.name : "(gone)")}{(body ? $" feet {body.footPosition}" : "")}: health {(body ? body.healthComponent.health : 0f):0.0}/{(body ? body.healthComponent.fullHealth : 0f):0.0}" +
                $", buffs [{string.Join(", ", buffs)}], states [{string.Join(", ", states)}]");
        }
    }
}
