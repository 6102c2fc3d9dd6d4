// Replacement for the sibling mod KizunaMod: reactions between marked things of the sibling mods
// (an ally's fire meeting a marked tree), written from the callers in src/Bonds.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KizunaMod
{
    public static class KizunaReactions
    {
        public class Reaction
        {
            // The owner tag of the marked thing that reacted.
            public uint tagB;
            public Vector3 point;
            // Who raised the reaction, and the marked thing's owner.
            public CharacterBody a;
            public CharacterBody b;
        }

        private class Mark
        {
            public string thing;
            public Func<GameObject> owner;
            public Transform where;
            public float radius;
            public uint tag;
            public float until;
        }

        private static readonly Dictionary<string, List<Action<Reaction>>> handlers = new Dictionary<string, List<Action<Reaction>>>();
        private static readonly List<Mark> marks = new List<Mark>();

        public static void On(string reaction, Action<Reaction> handler)
        {
            if (!handlers.TryGetValue(reaction, out var list)) handlers[reaction] = list = new List<Action<Reaction>>();
            list.Add(handler);
        }

        // Marks `where` as a `thing` for `seconds`, reacting within `radius` of it.
        public static void MarkThing(string thing, Func<GameObject> owner, Transform where, float radius, uint tag, float seconds)
        {
            marks.Add(new Mark { thing = thing, owner = owner, where = where, radius = radius, tag = tag, until = Time.fixedTime + seconds });
        }

        // The sibling's side of On: `by` raises `reaction` at `point`; every owner whose `thing` is marked
        // within its radius of the point reacts once.
        public static void Raise(string reaction, string thing, Vector3 point, CharacterBody by)
        {
            marks.RemoveAll(mark => !mark.where || Time.fixedTime > mark.until);
            if (!handlers.TryGetValue(reaction, out var list)) return;
            var tags = new HashSet<uint>();
            foreach (var mark in marks.ToArray())
            {
                if (mark.thing != thing || (mark.where.position - point).sqrMagnitude > mark.radius * mark.radius
                    || !tags.Add(mark.tag)) continue;
                var owner = mark.owner != null ? mark.owner() : null;
                var data = new Reaction { tagB = mark.tag, point = point, a = by, b = owner ? owner.GetComponent<CharacterBody>() : null };
                foreach (var handler in list.ToArray()) handler(data);
            }
        }
    }
}
