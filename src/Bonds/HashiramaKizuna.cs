using System.Collections.Generic;
using HashiramaMod.Forms;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using KizunaMod;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Content = HashiramaMod.Modules.Content;

namespace HashiramaMod.Survivors.Hashirama.Bonds
{
    internal static class HashiramaKizuna
    {
        public static BuffDef rootsBuff;

        private const float tick = 0.5f;
        private static float timer;
        private static int ticks;

        public static void CreateBuffs(AssetBundle assetBundle)
        {
            // Icon = Hashirama's passive.
            rootsBuff = Content.CreateAndAddBuff("HashiramaKizunaRoots",
                assetBundle.LoadAsset<Sprite>("texHashiramaPassiveIcon"),
                new Color(0.45f, 0.85f, 0.35f), false, false);
        }

        public static void Init()
        {
            // Init subscribes every handler, so calling it twice would fire every bond twice.
            Kizuna.On("NarutoShippuden.Rasengan", OnRasengan);
            Kizuna.On("NarutoShippuden.CloneGone", OnCloneGone);
            Kizuna.On("SasukeShippuden.Kirin", OnKirin);
            Kizuna.On("SasukeShippuden.Finisher", OnFinisher);
            Kizuna.On("Minato.Arrived", OnMinatoArrived);
            Kizuna.On("NarutoSixPaths.OrbStruck", OnOrbStruck);
            Kizuna.On("NarutoSixPaths.Ogi", OnOgi);
            Kizuna.On("SasukeRinnegan.Chibaku", OnChibaku);
            Kizuna.On("Madara.DanceSpent", OnDanceSpent);
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
            On.RoR2.HealthComponent.TakeDamageProcess += TakeDamageProcess;
            RoR2Application.onFixedUpdate += Tick;
            // Asura's budget must not survive from a previous run.
            Run.onRunDestroyGlobal += (run) => asura.Clear();
            // The visual is only registered when the buff was created.
            if (rootsBuff) Kizuna.ShowWhile(rootsBuff, () => KizunaKit.GameVisual("RegenBoostEffect"), null);
            ForestFire.Init();
        }

        // --- placement --------------------------------------------------------------------

        // One wooden effect, pointed somewhere.
        private static void Wood(GameObject effect, Vector3 foot, Vector3 up, Vector3 facing, float scale)
        {
            if (!effect) return;
            // The look rotation is applied first and then tilted from world up onto `up`, so the
            // effect faces `facing` around its own tilted axis.
            var rotation = Quaternion.FromToRotation(Vector3.up, up)
                * Util.QuaternionSafeLookRotation(Kizuna.Level(facing, Vector3.forward));
            EffectManager.SpawnEffect(effect, new EffectData { origin = foot, rotation = rotation, scale = scale }, true);
        }

        // The shared "tree grows here": ground found from the point, the grove thrusts up and rocks
        // it, and what it hits is bound.
        private static void Tree(CharacterBody by, Vector3 point, float radius, float coefficient,
            float bind, float size)
        {
            var foot = Targets.Ground(point, 20f);
            Wood(HashiramaAssets.treeEffect, foot, Vector3.up, by.corePosition - foot, size);
            Util.PlaySound(HashiramaSounds.woodHeavy, by.gameObject);
            // The blast is centred 1.5 units above the found ground. Everything it hits is
            // entangled for `bind` seconds.
            Bind(KizunaKit.Blast(by, foot + Vector3.up * 1.5f, radius, coefficient,
                Vector3.up * 1800f, DamageType.Generic), bind);
        }

        private static void Bind(BlastAttack.Result result, float seconds)
        {
            // A blast that reports no hit list binds nothing.
            if (result.hitPoints == null) return;
            foreach (var hit in result.hitPoints)
            {
                var body = hit.hurtBox && hit.hurtBox.healthComponent ? hit.hurtBox.healthComponent.body : null;
                // Bosses are held for half the time: a 2 second bind holds a boss for 1 second.
                if (body && body.healthComponent.alive) body.AddTimedBuff(RoR2Content.Buffs.Entangle,
                    body.isBoss ? seconds * 0.5f : seconds);
            }
        }

        private static CharacterBody Near(CharacterBody partner, Vector3 point, float range)
            => KizunaKit.PartnerNear(partner, "HashiramaBody", point, range);

        // --- with Naruto: the two of them resonate -----------------------------------------

        // Naruto's Rasengan on a rooted enemy plants a ring of wooden stakes about it and leaves
        // burst over it - the two techniques, in one place.
        private static void OnRasengan(Kizuna.Signal signal)
        {
            var naruto = signal.source;
            var enemy = signal.other;
            if (!naruto || !KizunaKit.Rooted(enemy)) return;
            var hash = Near(naruto, enemy.corePosition, 40f);
            // The gate is keyed on the enemy, not on Naruto, so each rooted enemy can resonate
            // once per second, whoever casts.
            if (!hash || !KizunaKit.Ready(enemy, null, "hashirama.naruto", 1f)) return;
            var foot = Targets.Ground(enemy.footPosition, 10f);
            for (var i = 0; i < 5; i++)
            {
                // The five stakes are 72° apart (360 / 5). Each leans outward, with up weighted
                // 1.4 against the spoke.
                var spoke = Quaternion.AngleAxis(i * 72f, Vector3.up) * Vector3.forward;
                Wood(HashiramaAssets.stakeEffect, foot + spoke * 0.6f, (Vector3.up * 1.4f + spoke).normalized, spoke, 0.9f);
            }
            if (HashiramaAssets.leafBurst)
                EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new EffectData { origin = enemy.corePosition, scale = 2.5f }, true);
            KizunaKit.Blast(naruto, enemy.corePosition, 6f, 2.5f, Vector3.up * 900f, DamageType.Generic);
            Kizuna.Thread(hash, naruto);
        }

        // Naruto's clone went: Hashirama heals.
        private static void OnCloneGone(Kizuna.Signal signal)
        {
            foreach (var hash in KizunaKit.PartnersNear(signal.source, "HashiramaBody", signal.point, 30f))
            {
                // The gate is keyed per Naruto and Hashirama pair, so one Hashirama heals at most
                // every 0.3 s from the same Naruto.
                if (!KizunaKit.Ready(signal.source, hash, "hashirama.naruto.clone", 0.3f)) continue;
                // Each heal is 3% of Hashirama's own full health.
                hash.healthComponent.Heal(hash.healthComponent.fullHealth * 0.03f, default, true);
                if (HashiramaAssets.healEffect)
                    EffectManager.SpawnEffect(HashiramaAssets.healEffect,
                        new EffectData { origin = hash.corePosition, rootObject = hash.gameObject }, true);
                Kizuna.Thread(signal.source, hash);
            }
        }

        // --- with Sasuke ---------------------------------------------------------------------

        // Sasuke's Kirin falls - and every rooted enemy where it falls is struck once more, from
        // above, while they stand held in the roots.
        private static void OnKirin(Kizuna.Signal signal)
        {
            var sasuke = signal.source;
            if (!sasuke) return;
            var hash = Near(sasuke, signal.point, 40f);
            if (!hash) return;
            // Found once, before the delayed strikes.
            var bolt = Kizuna.Shared("SasukeShippuden.Bolt");
            var later = 0;
            foreach (var enemy in KizunaKit.Enemies(sasuke, signal.point, 15f))
            {
                if (!KizunaKit.Rooted(enemy)) continue;
                // Each rooted enemy's strike is 0.1 s later than the previous one: 0, 0.1, 0.2
                // seconds, and so on. Enemies that are not rooted do not use a slot.
                Later.Do(0.1f * later++, () =>
                {
                    // The strike runs later, so Sasuke or the enemy may be gone by then. Both are
                    // checked again before it lands.
                    if (!sasuke || !KizunaKit.Alive(enemy)) return;
                    if (bolt) EffectManager.SpawnEffect(bolt,
                        new EffectData { origin = enemy.corePosition, start = enemy.corePosition + Vector3.up * 16f }, true);
                    KizunaKit.Strike(sasuke, enemy, 3f, Vector3.down * 300f, DamageType.Generic);
                });
            }
            // The thread is only drawn if at least one rooted enemy was found.
            if (later > 0) Kizuna.Thread(hash, sasuke);
        }

        // Sasuke's finisher: Hashirama's Special recharges sooner.
        private static void OnFinisher(Kizuna.Signal signal)
        {
            var sasuke = signal.source;
            if (!sasuke) return;
            foreach (var hash in KizunaKit.PartnersNear(sasuke, "HashiramaBody", sasuke.corePosition, 30f))
            {
                if (!KizunaKit.Ready(sasuke, hash, "hashirama.sasuke", 1f)) continue;
                // Special and only that.
                KizunaKit.Recharge(hash, SkillSlot.Special, 2f);
                Kizuna.Thread(sasuke, hash);
            }
        }

        // --- with Minato: his opening is the grove's ----------------------------------------

        // Minato arrives at a rooted enemy: a torii gate rises under it, and a beat later Minato's
        // strike lands and stuns. Otherwise Hashirama grows a tree where Minato arrived.
        private static void OnMinatoArrived(Kizuna.Signal signal)
        {
            var minato = signal.source;
            var enemy = signal.other;
            if (!minato || !KizunaKit.Alive(enemy)) return;
            var rooted = KizunaKit.Rooted(enemy);
            var hash = Near(minato, enemy.corePosition, 40f);
            // The torii needs a rooted enemy, a nearby Hashirama and an open gate. If any of these
            // fails, including a closed gate on a rooted enemy, the tree branch below runs
            // instead.
            if (rooted && hash && KizunaKit.Ready(enemy, minato, "hashirama.minato.torii", 2f))
            {
                var foot = Targets.Ground(enemy.footPosition, 30f);
                if (HashiramaAssets.toriiEffect)
                    EffectManager.SpawnEffect(HashiramaAssets.toriiEffect,
                        new EffectData { origin = foot, rotation = Util.QuaternionSafeLookRotation(
                            Kizuna.Level(minato.corePosition - foot, Vector3.forward)),
                            scale = Mathf.Clamp(enemy.radius * 1.6f, 1f, 3.2f) * 0.45f }, true);
                // A beat for the rising gate, then the strike.
                Later.Do(0.35f, () =>
                {
                    if (!minato || !KizunaKit.Alive(enemy)) return;
                    KizunaKit.Strike(minato, enemy, 3f, Vector3.down * 1200f, DamageType.Generic);
                    // The strike may already have killed the enemy, so the stun is only set on a
                    // survivor.
                    if (KizunaKit.Alive(enemy)) SetStateOnHurt.SetStunOnObject(enemy.gameObject, 1.5f);
                });
                Kizuna.Thread(hash, minato);
            }
            else foreach (var grove in KizunaKit.PartnersNear(minato, "HashiramaBody", enemy.corePosition, 30f))
            {
                if (!KizunaKit.Ready(grove, null, "hashirama.minato.tree", 1f)) continue;
                Tree(grove, enemy.footPosition, 6f, 2f, 2f, 0.45f);
                Kizuna.Thread(minato, grove);
                // Only the first partner whose gate is open grows a tree for each arrival.
                break;
            }
        }

        // --- with Naruto (Six Paths) ---------------------------------------------------------

        // Each orb strike heals the six-paths partner a little; the total is capped per second, so an
        // all-six strike cannot stack without limit.
        private static readonly Dictionary<CharacterBody, (float window, float amount)> asura =
            new Dictionary<CharacterBody, (float window, float amount)>();
        private static void OnOrbStruck(Kizuna.Signal signal)
        {
            var naruto = signal.source;
            if (!naruto || !KizunaKit.Alive(naruto)) return;
            var hash = Near(naruto, naruto.corePosition, 30f);
            if (!hash) return;
            // The cap works in whole seconds of fixed time, not a sliding window. Strikes just
            // before and just after a second boundary count against different budgets, so up to
            // about twice the cap can land within one real second.
            var second = Mathf.Floor(Time.fixedTime);
            asura.TryGetValue(naruto, out var budget);
            if (budget.window != second) budget = (second, 0f);
            // The check comes before the add, so the budget can reach the cap but not start past
            // it. At 0.005 per strike against 0.03, that is about six heals per second (6 × 0.005
            // = 0.03; six float adds fall just short of 0.03, hence the small margin).
            if (budget.amount >= 0.03f - 1e-4f) return;
            asura[naruto] = (second, budget.amount + 0.005f);
            naruto.healthComponent.Heal(naruto.healthComponent.fullHealth * 0.005f, default, true);
            Kizuna.Thread(hash, naruto);
        }

        // The six-paths ogi gives Hashirama sap.
        private static void OnOgi(Kizuna.Signal signal)
        {
            var naruto = signal.source;
            if (!naruto) return;
            foreach (var hash in KizunaKit.PartnersNear(naruto, "HashiramaBody", naruto.corePosition, 40f))
            {
                Savia.Give(hash, 15);
                if (HashiramaAssets.leafBurst)
                    EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new EffectData
                    { origin = hash.corePosition + Vector3.up, scale = 3f }, true);
                Kizuna.Thread(naruto, hash);
            }
        }

        // --- with Sasuke (Rinnegan) and Madara ----------------------------------------------

        // The Chibaku Tensei fell near Hashirama: a great trunk thrusts up there and roots everything
        // it hits.
        private static void OnChibaku(Kizuna.Signal signal)
        {
            var sasuke = signal.source;
            if (!sasuke) return;
            var hash = Near(sasuke, signal.point, 40f);
            if (!hash) return;
            var foot = Targets.Ground(signal.point, 60f);
            if (HashiramaAssets.bigTreeEffect)
                EffectManager.SpawnEffect(HashiramaAssets.bigTreeEffect, new EffectData
                {
                    origin = foot,
                    rotation = Util.QuaternionSafeLookRotation(Kizuna.Level(sasuke.corePosition - foot, Vector3.forward)),
                    scale = 0.7f
                }, true);
            Util.PlaySound(HashiramaSounds.woodHeavy, sasuke.gameObject);
            // The trunk's blast is centred 2 units above the ground, 12 units wide. Non-boss
            // enemies are held 3 seconds and bosses 1.5.
            Bind(KizunaKit.Blast(sasuke, foot + Vector3.up * 2f, 12f, 3f, Vector3.up * 600f, DamageType.Generic), 3f);
            Kizuna.Thread(hash, sasuke);
        }

        // Each dance Madara spends gives Hashirama that much sap.
        private static void OnDanceSpent(Kizuna.Signal signal)
        {
            var madara = signal.source;
            // Unity rounds halves to even, so 2.5 gives 2 and 2.6 gives 3. Zero or negative values
            // give nothing.
            var count = Mathf.RoundToInt(signal.value);
            if (!madara || count <= 0) return;
            foreach (var hash in KizunaKit.PartnersNear(madara, "HashiramaBody", madara.corePosition, 40f))
            {
                Savia.Give(hash, count);
                if (HashiramaAssets.leafBurst)
                    EffectManager.SpawnEffect(HashiramaAssets.leafBurst, new EffectData
                    { origin = hash.corePosition + Vector3.up, scale = 2.5f }, true);
                Kizuna.Thread(madara, hash);
            }
        }

        // --- every half second --------------------------------------------------------------

        private static void Tick()
        {
            // The timer only counts down while a server run is active. It starts at zero, so the
            // first pass runs on the first fixed update.
            if (!NetworkServer.active || !Run.instance) return;
            timer -= Time.fixedDeltaTime;
            if (timer > 0f) return;
            // The timer is reset to a full tick, not advanced by one, so any overshoot below zero
            // is dropped. Passes come every half second or slightly later.
            timer = tick;
            ticks++;
            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!KizunaKit.Alive(body)) continue;
                switch (Kizuna.CharacterOf(body))
                {
                    case "NarutoSageBody": Roots(body); break;
                    case "HakuBody": FrozenForest(body); break;
                    case "HashiramaBody": LongSap(body); break;
                }
            }
        }

        private static void Roots(CharacterBody sage)
        {
            // Meditating with Hashirama near: the sage draws from the grove.
            var hash = Kizuna.Check("NarutoSage.Meditating", sage) ? Near(sage, sage.corePosition, 30f) : null;
            var shown = rootsBuff && sage.HasBuff(rootsBuff);
            // The buff count is only written when the wanted state differs from the shown one, so
            // it is not reset on every pass. Without the buff, nothing is written and the sage
            // gets no damage cut.
            if (rootsBuff && shown != (hash != null)) sage.SetBuffCount(rootsBuff.buffIndex, hash != null ? 1 : 0);
            if (!hash) return;

            sage.healthComponent.Heal(sage.healthComponent.fullHealth * 0.01f, default, true);
            // Passes are half a second apart, so this shows the heal effect about once a second,
            // while the 1% heal lands every pass (about 2% of full health per second).
            if (ticks % 2 == 0 && HashiramaAssets.healEffect)
                EffectManager.SpawnEffect(HashiramaAssets.healEffect, new EffectData
                { origin = sage.corePosition, rootObject = sage.gameObject }, true);
            Kizuna.Thread(hash, sage);
        }

        private static void FrozenForest(CharacterBody haku)
        {
            if (!Kizuna.Transformed(haku)) return;
            var hash = Near(haku, haku.corePosition, 30f);
            if (!hash) return;
            // 1.5% per pass, so about 3% of full health per second while transformed.
            haku.healthComponent.Heal(haku.healthComponent.fullHealth * 0.015f, default, true);
            Kizuna.Thread(hash, haku);
        }

        // Holding sap with Sasuke (Rinnegan) near stretches the sap buff.
        private static void LongSap(CharacterBody hashirama)
        {
            // The sap buff is only stretched while Hashirama holds sap, on every pass that a
            // Rinnegan Sasuke is within 40 units.
            if (Savia.Count(hashirama) <= 0) return;
            var sasuke = KizunaKit.PartnerNear(hashirama, "SasukeRinneganBody", hashirama.corePosition, 40f);
            if (!sasuke) return;
            KizunaKit.Stretch(hashirama, HashiramaBuffs.saviaBuff, 0.25f);
            Kizuna.Thread(sasuke, hashirama);
        }

        // --- the other bonds hang their hooks here ------------------------------------------

        // A bind on an enemy Sasuke (Mangekyou) has marked lasts twice as long.
        public static float BindTime(CharacterBody hashirama, CharacterBody enemy, float seconds)
        {
            // Without both bodies, or for a bind of zero or less, the time is returned unchanged
            // and no shatter happens.
            if (!hashirama || !enemy || seconds <= 0f) return seconds;
            if (Kizuna.Check("SasukeMangekyou.Marked", enemy))
            {
                var sasuke = Kizuna.Partners(hashirama, "SasukeMangekyouBody");
                // The bind doubles once, however many partners there are. Only the first partner
                // gets the thread.
                if (sasuke.Count > 0) { seconds *= 2f; Kizuna.Thread(sasuke[0], hashirama); }
            }
            // Haku chilled it, Hashirama holds it: the freeze and the wood shatter it together.
            if (Kizuna.Check("Haku.Chilled", enemy) && KizunaKit.Alive(enemy))
            {
                var haku = Kizuna.Partners(hashirama, "HakuBody");
                // The shatter changes only the stun and the effect, not the bind time. It is
                // checked separately from the mark, so both can happen on one bind.
                if (haku.Count > 0 && KizunaKit.Ready(enemy, null, "hashirama.haku.freeze", 1.5f))
                {
                    // The shatter: a stun the length of a beat, and frost bursting where it was held.
                    SetStateOnHurt.SetStunOnObject(enemy.gameObject, 1.5f);
                    var shatter = Kizuna.Shared("Haku.Shatter");
                    if (shatter) EffectManager.SpawnEffect(shatter,
                        new EffectData { origin = enemy.corePosition, scale = 1.5f }, true);
                    Kizuna.Thread(haku[0], hashirama);
                }
            }
            return seconds;
        }

        // Zabuza's mist on Hashirama doubles his healing.
        public static float HealScale(CharacterBody hashirama)
        {
            // Both the mist and a Zabuza partner are needed for the doubling. Otherwise the scale
            // stays 1.
            if (!hashirama || !Kizuna.Check("Zabuza.Misted", hashirama)) return 1f;
            var zabuza = Kizuna.Partners(hashirama, "ZabuzaBody");
            if (zabuza.Count == 0) return 1f;
            Kizuna.Thread(zabuza[0], hashirama);
            return 2f;
        }

        // A share of Hashirama's hits heals Sasuke (Mangekyou) nearby, at half the share.
        public static void OnHitHeal(CharacterBody hashirama, float share)
        {
            if (share <= 0f) return;
            foreach (var partner in KizunaKit.PartnersNear(hashirama,
                "SasukeMangekyouBody", hashirama.corePosition, 30f))
            {
                // Each partner heals by its own full health times half the share. A share of 0.02
                // heals 1%.
                partner.healthComponent.Heal(partner.healthComponent.fullHealth * share * 0.5f, default, true);
                Kizuna.Thread(hashirama, partner);
            }
        }

        // --- the traps: what the grove teaches -----------------------------------------------

        private static void OnServerDamageDealt(DamageReport report)
        {
            // Damage between members of the same team, and reports without both bodies, never
            // trigger a trap.
            if (!NetworkServer.active || report?.damageInfo == null || !report.victimBody
                || !report.attackerBody || report.attackerTeamIndex == report.victimTeamIndex) return;
            var damage = report.damageInfo;
            // Echoed and damage-over-time hits are skipped, so only direct hits trigger a trap.
            if (KizunaKit.IsEcho(damage) || KizunaKit.IsDot(damage)) return;
            var attacker = report.attackerBody;
            var victim = report.victimBody;
            try
            {
                switch (Kizuna.CharacterOf(attacker))
                {
                    case "NarutoSageBody":
                        if (KizunaMarks.Has(damage, KizunaMarks.wind)) SageArt(attacker, victim);
                        break;
                    case "ZabuzaBody":
                        if (KizunaKit.Rooted(victim)) ZabuzaCut(attacker, victim);
                        break;
                    case "MadaraBody":
                        if (KizunaKit.From(damage, DamageSource.Special)) MadaraForest(attacker, victim);
                        break;
                    case "KabutoBody":
                        if (KizunaKit.From(damage, DamageSource.Secondary)) SnakeSeed(attacker, victim);
                        break;
                }
            }
            catch (System.Exception e) { Log.Error("HashiramaKizuna damage: " + e); }
        }

        // The sage's wind hits charge Hashirama's form gauge.
        private static void SageArt(CharacterBody sage, CharacterBody victim)
        {
            foreach (var hash in KizunaKit.PartnersNear(sage, "HashiramaBody", victim.corePosition, 40f))
            {
                if (!KizunaKit.Ready(sage, hash, "hashirama.sage", 2.5f)) continue;
                FormGauge.Add(hash, 5f);
                Kizuna.Thread(sage, hash);
            }
        }

        // Kubikiribocho's reading: the grove closes about the rooted enemy.
        private static void ZabuzaCut(CharacterBody zabuza, CharacterBody victim)
        {
            var hash = Near(zabuza, victim.corePosition, 40f);
            if (!hash || !KizunaKit.Ready(zabuza, null, "hashirama.zabuza", 0.5f)) return;
            var foot = Targets.Ground(victim.footPosition, 10f);
            for (var i = 0; i < 4; i++)
            {
                // The four stakes sit on the diagonals (45°, 135°, 225°, 315°). They lean further
                // out than Naruto's ring because the spoke outweighs up (1.3 to 1).
                var spoke = Quaternion.AngleAxis(i * 90f + 45f, Vector3.up) * Vector3.forward;
                Wood(HashiramaAssets.stakeEffect, foot + spoke * 0.8f, (Vector3.up + spoke * 1.3f).normalized, spoke, 0.7f);
            }
            KizunaKit.Blast(zabuza, victim.corePosition, 4f, 1.5f, Vector3.up * 500f, DamageType.Generic);
            Kizuna.Thread(hash, zabuza);
        }

        // Madara's special hits entangle the enemy and leave spikes under it.
        private static void MadaraForest(CharacterBody madara, CharacterBody victim)
        {
            var hash = Near(madara, victim.corePosition, 40f);
            if (!hash || !KizunaKit.Alive(victim)) return;
            // The entangle comes before any gate, so every special hit binds: 2 seconds, or 1
            // second for a boss.
            victim.AddTimedBuff(RoR2Content.Buffs.Entangle, victim.isBoss ? 1f : 2f);
            if (KizunaKit.Ready(victim, null, "hashirama.madara", 1f))
            {
                var foot = Targets.Ground(victim.footPosition, 20f);
                Wood(HashiramaAssets.spikesEffect, foot, Vector3.up, madara.corePosition - foot, 1.1f);
            }
            // The thread has its own gate, so frequent special hits draw it at most every half
            // second per pair.
            if (KizunaKit.Ready(madara, hash, "hashirama.madara.thread", 0.5f))
                Kizuna.Thread(hash, madara);
        }

        // Kabuto's secondary struck an enemy: a tree takes root at that place.
        private static void SnakeSeed(CharacterBody kabuto, CharacterBody victim)
        {
            var hash = Near(kabuto, victim.corePosition, 40f);
            // The gate is keyed on the enemy and Hashirama together, so repeated hits on one enemy
            // grow at most one tree a second.
            if (!hash || !KizunaKit.Ready(victim, hash, "hashirama.kabuto", 1f)) return;
            Tree(hash, victim.footPosition, 6f, 2f, 2f, 0.45f);
            Kizuna.Thread(kabuto, hash);
        }

        // --- the rooted sage takes less damage -----------------------------------------------

        private static void TakeDamageProcess(On.RoR2.HealthComponent.orig_TakeDamageProcess orig,
            HealthComponent self, DamageInfo damageInfo)
        {
            // The sage drawing from the grove takes less damage.
            if (NetworkServer.active && self && self.body && damageInfo != null && rootsBuff
                && self.body.HasBuff(rootsBuff))
                damageInfo.damage *= 0.6f;
            orig(self, damageInfo);
        }
    }
}
