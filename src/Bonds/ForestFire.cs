using System.Collections.Generic;
using HashiramaMod.Survivors.Hashirama.Components;
using KizunaMod;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Survivors.Hashirama.Bonds
{
    /// <summary>
    /// When an ally's fire meets Hashirama's forest, his trees catch: the fire races out from where it took
    /// hold to every standing tree of his, and they burn for a while, burning whatever stands in them.
    /// Kizuna registers the fire (KizunaMod.KizunaReactions); this file registers only the thing, the reaction and
    /// the damage.
    /// </summary>
    internal static class ForestFire
    {
        // Every planted tree, tagged with its owner - the fire spreads through all of an owner's trees.
        private static readonly List<Tree> trees = new();

        private class Tree
        {
            public GrowOut grow;
            public uint owner;
        }

        /// <summary>How long a tree burns, once the fire reaches it.</summary>
        public const float burnTime = 5f;
        /// <summary>
        /// The first tick comes at 0.25 s, then one every 0.5 s until the object goes at 5.6 s: 11
        /// ticks, each worth 0.6 × damage at proc 0.35.
        /// </summary>
        private const float tick = 0.5f;
        private const float tickDamage = 0.6f;
        private const float tickProc = 0.35f;
        // How far from a trunk the fire burns: across, and up or down.
        private const float treeReach = 6f;
        private const float treeHeight = 7f;
        /// <summary>A bit bigger than the trunks themselves, for the test beside one.</summary>
        private const float markRadius = 2.5f;
        /// <summary>How fast the fire spreads through a forest, in metres per second.</summary>
        private const float spreadSpeed = 22f;
        private const int maxFlames = 28;   // only the nearest trees get flames, the rest just char and glow

        public static void Init()
        {
            // This name must match the reaction Kizuna raises. Otherwise this handler never runs.
            KizunaReactions.On("TeamUp.ForestFire", OnForestFire);
            // The list is static, so it is cleared when a run ends.
            Run.onRunDestroyGlobal += _ =>
            {
                trees.Clear();
            };
        }

        /// <summary>Called when a tree rises, tagged with its owner.</summary>
        public static void Planted(GrowOut grow, uint owner)
        {
            // Destroyed growers compare as null under Unity's equality and are pruned before each
            // add.
            trees.RemoveAll(tree => !tree.grow);   // last round's and the recalled are dead ends - never drive a dead grower
            trees.Add(new Tree { grow = grow, owner = owner });
            // The tree is marked for the reaction until it sinks; its owner is looked up when first needed.
            GameObject found = null;
            // The owner's object is looked up the first time the mark needs it, then cached in
            // this closure. The mark lasts only for the rise and hold times.
            KizunaReactions.MarkThing("Hashirama.Forest", () => found ? found :
                found = Util.FindNetworkObject(new NetworkInstanceId(owner)), grow.transform, markRadius, owner,
                grow.riseTime + grow.holdTime);
        }

        // The fire takes hold: every standing tree of the owner catches, nearest first.
        private static void OnForestFire(KizunaReactions.Reaction reaction)
        {
            trees.RemoveAll(tree => !tree.grow);
            var owned = new List<GrowOut>();
            foreach (var tree in trees)
            {
                // Only trees whose owner equals reaction.tagB, and which still stand, catch fire.
                if (tree.owner == reaction.tagB && tree.grow.Standing)
                {
                    owned.Add(tree.grow);
                }
            }
            if (owned.Count == 0)
            {
                return;
            }
            Vector3 from = reaction.point;
            owned.Sort((x, y) => (x.transform.position - from).sqrMagnitude
                .CompareTo((y.transform.position - from).sqrMagnitude));   // nearest first: the fire reaches them in order
            for (int i = 0; i < owned.Count; i++)
            {
                GrowOut tree = owned[i];
                // Each tree catches once the fire has spread out to it, and stands until it has burned.
                float delay = Vector3.Distance(tree.transform.position, from) / spreadSpeed;
                // The tree's stay is extended by its delay plus the burn, so it does not sink
                // while it is still alight.
                tree.Extend(burnTime + delay);
                var burn = tree.gameObject.AddComponent<TreeBurn>();
                burn.delay = delay;
                burn.duration = burnTime;
                // Only the 28 nearest trees get flames. Every fourth tree by distance (0, 4, 8, …)
                // gets a light.
                burn.flames = i < maxFlames;
                burn.glow = i % 4 == 0;
            }
            Util.PlaySound(HashiramaSounds.forestIgnite, owned[0].gameObject);
            Util.PlaySound(HashiramaSounds.forestBurn, owned[owned.Count / 2].gameObject);
            // Damage is dealt only on the server. The visuals above run on every client.
            if (NetworkServer.active)
            {
                // Tree positions are copied at ignition, so the damage wave ignores trees that
                // later move or vanish.
                var server = new GameObject("HashiramaForestFire").AddComponent<ForestBurnServer>();
                server.attacker = reaction.a;
                server.hashirama = reaction.b;
                server.from = from;
                foreach (var tree in owned)
                {
                    server.trees.Add(tree.transform.position);
                }
            }
        }

        // The server side of the fire: it drives the same wave, deals the burning in ticks, and removes itself.
        private class ForestBurnServer : MonoBehaviour
        {
            /// <summary>The owner first, then Hashirama: the damage is credited to whoever still stands, because the
            /// owner's own fire can have put HIM out - and a hit credited to the dead is a kill that scores nothing.</summary>
            public CharacterBody attacker;
            public CharacterBody hashirama;

            /// <summary>Where the fire took hold: the wave starts from here and reaches each tree in turn.</summary>
            public Vector3 from;

            /// <summary>One point per tree: a body is alight wherever it stands near one the fire has reached.</summary>
            public readonly List<Vector3> trees = new();

            private float age;
            private float nextTick = 0.25f;

            private void FixedUpdate()
            {
                age += Time.fixedDeltaTime;
                if (age >= nextTick)
                {
                    nextTick += tick;
                    Burn();
                }
                // The server fire ends 5.6 s after ignition whatever each tree's delay. A tree
                // reached at 2 s therefore deals damage for about 3.6 s.
                if (age >= 5.6f)
                {
                    Destroy(gameObject);
                }
            }

            private void Burn()
            {
                // Credit goes to the attacker while alive, otherwise to Hashirama. With both dead,
                // no damage is dealt.
                CharacterBody burner = attacker && attacker.healthComponent && attacker.healthComponent.alive
                    ? attacker : hashirama && hashirama.healthComponent && hashirama.healthComponent.alive
                    ? hashirama : null;
                if (!burner || trees.Count == 0)
                {
                    return;
                }
                // Example: at age 1 s the fire has spread 22 m from the ignition point.
                float reached = age * spreadSpeed;   // how far the fire has spread by now
                TeamIndex team = burner.teamComponent ? burner.teamComponent.teamIndex : TeamIndex.Player;
                // The list is copied because damage can kill bodies and change the live instance
                // list while it is being walked.
                foreach (var body in new List<CharacterBody>(CharacterBody.readOnlyInstancesList))
                {
                    // Friendly-fire rules decide who can be hurt, and the crediting body never
                    // burns itself.
                    if (!body || !body.healthComponent || !body.healthComponent.alive || !body.teamComponent
                        || !FriendlyFireManager.ShouldDirectHitProceed(body.healthComponent, team) || body == burner
                        || !Inside(body.footPosition, reached))
                    {
                        continue;
                    }
                    var info = new DamageInfo
                    {
                        attacker = burner.gameObject,
                        inflictor = burner.gameObject,
                        damage = burner.damage * tickDamage,
                        crit = burner.RollCrit(),
                        procCoefficient = tickProc,
                        position = body.corePosition,
                        force = Vector3.zero,
                        damageColorIndex = DamageColorIndex.Default,
                        damageType = new DamageTypeCombo(DamageType.Generic, DamageTypeExtended.Generic, DamageSource.Secondary),
                        inflictedHurtbox = body.mainHurtBox,
                    };
                    body.healthComponent.TakeDamage(info);
                    // These are called by hand so on-hit item effects run as for an ordinary hit.
                    // TakeDamage alone does not trigger them.
                    GlobalEventManager.instance.OnHitEnemy(info, body.gameObject);
                    GlobalEventManager.instance.OnHitAll(info, body.gameObject);
                }
            }

            // Inside if it stands within a trunk's reach AND the fire has reached that trunk.
            private bool Inside(Vector3 foot, float reached)
            {
                foreach (Vector3 tree in trees)
                {
                    // A trunk counts only once the wave has reached it, measured from the ignition
                    // point.
                    if ((tree - from).sqrMagnitude > reached * reached)
                    {
                        continue;   // the fire has not spread that far yet
                    }
                    Vector3 offset = foot - tree;
                    // The burning zone is an upright cylinder: 6 m across from the trunk and 7 m
                    // up or down.
                    if (Mathf.Abs(offset.y) > treeHeight)
                    {
                        continue;
                    }
                    offset.y = 0f;
                    if (offset.sqrMagnitude <= treeReach * treeReach)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    /// <summary>
    /// One planted tree, burning. The flames are the fire trail segments the Blazing elites leave behind,
    /// dropped on the trunk; the wood chars and glows like embers, and some trees carry an orange light at
    /// the base. When the fire is out the flames stop emitting and go, the light is removed, and the
    /// charring stays with the tree.
    /// </summary>
    public class TreeBurn : MonoBehaviour
    {
        /// <summary>The vanilla fire effect: the segment of Prefabs/FireTrail, looked up once.</summary>
        private static GameObject flamePrefab;
        /// <summary>
        /// The lookup happens once, even when it fails, so a missing trail is not reloaded for
        /// every tree.
        /// </summary>
        private static bool looked;
        private static GameObject Flame()
        {
            if (!looked)
            {
                looked = true;
                // Read straight out of the trail, so it is always the same effect as the elites' fire.
                var trail = LegacyResourcesAPI.Load<GameObject>("Prefabs/FireTrail");
                var damageTrail = trail ? trail.GetComponent<DamageTrail>() : null;
                flamePrefab = damageTrail ? damageTrail.segmentPrefab : null;
                if (!flamePrefab)
                {
                    Log.Warning("ForestFire: the blazing elites' fire (Prefabs/FireTrail's segment) wasn't found: the forest burns without flames");
                }
            }
            return flamePrefab;
        }

        // Trail segments on the tree, kept so they can be put out.
        private readonly List<GameObject> fires = new();
        private void AddFlame(Vector3 at, float size)
        {
            var flame = Flame();
            if (!flame)
            {
                return;
            }
            // The segment is parented to the tree, so it moves and sinks with it.
            var segment = Object.Instantiate(flame, at, Quaternion.identity, transform);
            segment.transform.localScale = Vector3.one * size;
            // A segment removes itself after a while. This one is switched off instead of left to that, so putting the
            // fire out is the same act every time: stop the particles, and what is already made burns down and goes.
            foreach (var timer in segment.GetComponentsInChildren<DestroyOnTimer>())
            {
                timer.enabled = false;
            }
            // The particles take the segment's scale, so a bigger tree gets bigger flames.
            foreach (ParticleSystem part in segment.GetComponentsInChildren<ParticleSystem>())
            {
                var main = part.main;
                // Hierarchy scaling lets the particles follow the segment's localScale.
                main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                part.Play(true);
            }
            fires.Add(segment);
        }

        // The tree's own wood: what chars and glows.
        private readonly List<Renderer> wood = new();

        /// <summary>The fire has reached this tree: the wood is gathered, and the flames and light are made.</summary>
        private void Lit()
        {
            lit = true;
            // This gives a per-tree phase in 0..2π, so neighbouring trees flicker out of step.
            seed = Mathf.Repeat(transform.position.x * 0.37f + transform.position.z * 0.71f, 6.28f);
            // The trunk's own mesh renderers, never its particles.
            Transform trunk = transform.Find("Wood") ?? transform;
            Bounds span = new(transform.position, Vector3.zero);
            bool any = false;
            foreach (Renderer r in trunk.GetComponentsInChildren<Renderer>())
            {
                // Only mesh and skinned renderers count as wood. Particle renderers are excluded.
                if (r is ParticleSystemRenderer || !(r is MeshRenderer || r is SkinnedMeshRenderer))
                {
                    continue;
                }
                wood.Add(r);
                if (!any)
                {
                    span = r.bounds;
                }
                else
                {
                    span.Encapsulate(r.bounds);
                }
                any = true;
            }
            // A trail segment at the foot of the trunk, and a second a little higher.
            if (flames)
            {
                // Example: a trunk 10 m tall gets flames of size 3.2 (3.5 clamped) at the foot and
                // 2.6 (2.8 clamped) at 4 m up.
                float trunkHeight = any ? Mathf.Clamp(span.size.y, 2f, 14f) : 5f;
                AddFlame(transform.position, Mathf.Clamp(trunkHeight * 0.35f, 1.6f, 3.2f));
                AddFlame(transform.position + Vector3.up * trunkHeight * 0.4f, Mathf.Clamp(trunkHeight * 0.28f, 1.3f, 2.6f));
            }
            // An orange point light low on the trunk.
            if (glow)
            {
                light = new GameObject("Glow").AddComponent<Light>();
                light.transform.SetParent(trunk, false);
                light.transform.localPosition = Vector3.up * 2f;
                light.type = LightType.Point;
                light.color = new Color(1f, 0.5f, 0.15f);
                light.range = 9f;
                // The light starts dark. Update sets its intensity.
                light.intensity = 0f;
            }
        }

        private UnityEngine.MaterialPropertyBlock block;
        private Light light;
        private float age;
        private const float emberPower = 0.14f;
        public float duration = ForestFire.burnTime;
        /// <summary>When the fire reaches this tree: everything waits that long, so the wave travels.</summary>
        public float delay;
        public bool flames = true;
        private bool lit;
        private bool over;
        private float seed;
        public bool glow;

        private void Update()
        {
            age += Time.deltaTime;
            // Once put out, the tree stops updating, so the last tone it was given (fully charred)
            // stays.
            if (age < delay || over)
            {
                return;   // not reached yet, or already put out
            }
            if (!lit)
            {
                Lit();
            }
            float elapsed = age - delay;
            float scorch = Mathf.Clamp01(elapsed / (duration * 0.5f));   // fully charred halfway through the burning
            // The glow fades in over 0.4 s and out over the last 0.8 s. Example: with a 5 s burn
            // at elapsed 4.6 s, the intensity is 0.5.
            float intensity = Mathf.Clamp01(elapsed / 0.4f) * Mathf.Clamp01((duration - elapsed) / 0.8f);
            float flicker = 0.75f + 0.25f * Mathf.Sin(age * 11f + seed) * Mathf.Sin(age * 5.3f + seed * 2f);
            block ??= new MaterialPropertyBlock();
            Color tone = Color.Lerp(Color.white, charred, scorch);
            foreach (Renderer r in wood)
            {
                if (!r)
                {
                    continue;
                }
                // The existing block is read first so other per-renderer properties are kept.
                r.GetPropertyBlock(block);
                block.SetColor("_Color", tone);
                block.SetColor("_EmColor", ember);
                block.SetFloat("_EmPower", emberPower * intensity * flicker);
                r.SetPropertyBlock(block);
            }
            if (light)
            {
                float flare = Mathf.Clamp01(elapsed / 0.3f) * Mathf.Clamp01((duration - elapsed) / 0.6f);
                light.intensity = flare * (2.2f + 0.8f * Mathf.Sin(age * 17f + transform.position.x) * Mathf.Sin(age * 9f));
            }
            if (elapsed >= duration)
            {
                PutOut();
            }
        }

        // The flames stop emitting and are removed once their particles have had time to end - nothing pops out of
        // the tree. The charring stays, and goes when the tree does.
        private void PutOut()
        {
            over = true;
            foreach (GameObject tongue in fires)
            {
                if (!tongue)
                {
                    continue;
                }
                foreach (ParticleSystem part in tongue.GetComponentsInChildren<ParticleSystem>())
                {
                    part.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                foreach (Light lantern in tongue.GetComponentsInChildren<Light>())
                {
                    lantern.enabled = false;
                }
                // The 1.2 s delay lets the particles already emitted burn down before the segment
                // goes.
                Object.Destroy(tongue, 1.2f);
            }
            fires.Clear();
            if (light)
            {
                Object.Destroy(light.gameObject);
            }
        }

        /// <summary>
        /// After PutOut the list is empty, so this only removes flames when the tree is destroyed
        /// mid-burn.
        /// </summary>
        private void OnDestroy()
        {
            foreach (GameObject tongue in fires)
            {
                if (tongue)
                {
                    Object.Destroy(tongue);
                }
            }
        }

        private static readonly Color charred = new(0.42f, 0.27f, 0.2f, 1f);
        private static readonly Color ember = new(0.85f, 0.26f, 0.05f, 1f);
    }
}
