// Replacement for the sibling mod KizunaMod (the bond bus between the sibling survivor mods): a small
// working stand-in written from the callers in src/Bonds. Signals, state flags, partners, threads and
// buff visuals.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class Kizuna
    {
        // What a sibling mod sends with a signal.
        public class Signal
        {
            public CharacterBody source;
            public CharacterBody other;
            public Vector3 point;
            public float value;
        }

        private static readonly Dictionary<string, List<Action<Signal>>> handlers = new Dictionary<string, List<Action<Signal>>>();
        private static readonly HashSet<(string flag, CharacterBody body)> flags = new HashSet<(string, CharacterBody)>();

        // Every thread drawn, in order (the visible bond line is not drawn here, only recorded).
        public static readonly List<(CharacterBody a, CharacterBody b)> threads = new List<(CharacterBody, CharacterBody)>();

        public static void On(string signal, Action<Signal> handler)
        {
            if (!handlers.TryGetValue(signal, out var list)) handlers[signal] = list = new List<Action<Signal>>();
            list.Add(handler);
        }

        // The sibling's side of On: raise a named signal.
        public static void Raise(string signal, Signal data)
        {
            if (!handlers.TryGetValue(signal, out var list)) return;
            foreach (var handler in list.ToArray()) handler(data);
        }

        public static bool Check(string flag, CharacterBody body) => body && flags.Contains((flag, body));

        // The sibling's side of Check: set or clear a flag on a body.
        public static void Set(string flag, CharacterBody body, bool on)
        {
            if (on) flags.Add((flag, body));
            else flags.Remove((flag, body));
        }

        // A sibling marks its transformed bodies with the "Transformed" flag.
        public static bool Transformed(CharacterBody body) => Check("Transformed", body);

        // The character id a body goes by between the sibling mods: its body name, except where a
        // mod's body name carries its maker's prefix.
        public static string CharacterOf(CharacterBody body)
        {
            if (!body) return null;
            var name = body.name;
            if (name.EndsWith("(Clone)")) name = name.Substring(0, name.Length - "(Clone)".Length);
            return name == "QuaneniaHashiramaBody" ? "HashiramaBody" : name;
        }

        // Live allies of `body` (not itself) that are the character `characterId`.
        public static List<CharacterBody> Partners(CharacterBody body, string characterId)
        {
            var found = new List<CharacterBody>();
            if (!body) return found;
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (other != body && KizunaKit.Alive(other) && CharacterOf(other) == characterId
                    && other.teamComponent && body.teamComponent
                    && other.teamComponent.teamIndex == body.teamComponent.teamIndex)
                    found.Add(other);
            }
            return found;
        }

        public static void Thread(CharacterBody a, CharacterBody b)
        {
            if (a && b) threads.Add((a, b));
        }

        // A shared effect that a sibling mod publishes under `name`. No sibling mod is loaded here to
        // publish one, so there is none.
        public static GameObject Shared(string name) => null;

        // `dir` laid flat and normalised, or `fallback` when it has no horizontal part.
        public static Vector3 Level(Vector3 dir, Vector3 fallback)
        {
            dir.y = 0f;
            return dir.sqrMagnitude > 1e-6f ? dir.normalized : fallback;
        }

        // --- buff visuals ------------------------------------------------------------------

        private class Shown
        {
            public BuffDef buff;
            public Func<GameObject> visual;
            public string child;
            public readonly Dictionary<CharacterBody, GameObject> on = new Dictionary<CharacterBody, GameObject>();
        }

        private static readonly List<Shown> shown = new List<Shown>();

        // Keeps an instance of `visual` on every body while it holds `buff`, at the model's child
        // `child` (null: the body's core).
        public static void ShowWhile(BuffDef buff, Func<GameObject> visual, string child)
        {
            if (shown.Count == 0) RoR2Application.onFixedUpdate += ShowTick;
            shown.Add(new Shown { buff = buff, visual = visual, child = child });
        }

        private static void ShowTick()
        {
            foreach (var entry in shown)
            {
                foreach (var body in CharacterBody.readOnlyInstancesList)
                {
                    entry.on.TryGetValue(body, out var instance);
                    var holds = body.HasBuff(entry.buff);
                    if (holds && !instance)
                    {
                        var prefab = entry.visual();
                        if (!prefab) continue;
                        var at = Anchor(body, entry.child);
                        entry.on[body] = UnityEngine.Object.Instantiate(prefab, at.position, at.rotation, at);
                    }
                    else if (!holds && instance)
                    {
                        UnityEngine.Object.Destroy(instance);
                        entry.on.Remove(body);
                    }
                }
                // Bodies that are gone take their visual with them.
                foreach (var body in new List<CharacterBody>(entry.on.Keys))
                    if (!body) entry.on.Remove(body);
            }
        }

        private static Transform Anchor(CharacterBody body, string child)
        {
            var model = body.modelLocator ? body.modelLocator.modelTransform : null;
            var locator = model ? model.GetComponent<ChildLocator>() : null;
            var found = child != null && locator ? locator.FindChild(child) : null;
            return found ? found : body.coreTransform ? body.coreTransform : body.transform;
        }
    }
}
