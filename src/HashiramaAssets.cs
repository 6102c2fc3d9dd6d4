/*
 * Loads the survivor's visual assets from an asset bundle into static fields once, at startup.
 * Init must run first: it stores the bundle that the loader helpers read. It then builds plain
 * effects through LoadEffect and LoadScaledEffect, timed wood pieces through Wood, cloned animated
 * pieces through AnimatedWood, and props through Prop, with Hopoo converting materials along the
 * way. A failed load gives null, and every step in Init that adds a component to an effect first
 * tests it for null. Chosen effects then get OthersDim, and a handler on RoR2Application.onLoad
 * passes a fixed list of effects to GameFx.Upgrade once the game has loaded.
 */
using R2API;
using UnityEngine;
using HashiramaMod.Modules;
using HashiramaMod.Survivors.Hashirama.Components;
using UnityEngine.AddressableAssets;

namespace HashiramaMod.Survivors.Hashirama {
  public static class HashiramaAssets {

    public static GameObject hitEffect;
    public static GameObject leafBurst;
    public static GameObject dust;
    public static GameObject healEffect;
    public static GameObject formBurst;
    public static GameObject slamEffect;
    public static GameObject forestRing;
    public static GameObject spikeEffect;
    public static GameObject branchEffect;
    public static GameObject spikesEffect;
    public static GameObject treeEffect;
    public static GameObject bigTreeEffect;
    public static GameObject domeEffect;
    public static GameObject toriiEffect;
    public static GameObject armEffect;
    public static GameObject dragonEffect;
    public static GameObject buddhaEffect;
    public static GameObject spearFlight;
    public static GameObject stakeEffect;
    public static GameObject tendrilEffect;
    public static GameObject treeGrow;
    public static GameObject treeRoots;
    public static GameObject treeLeaves;
    public static GameObject thorns;
    public static GameObject root;
    public static GameObject rootBranch;
    public static GameObject bindTreeEffect;
    public static GameObject slashHitEffect;
    public static GameObject decoyEffect;
    public static GameObject flowerEffect;
    public static Material swordTrailMaterial;
    public static GameObject bustPrefab;
    public static GameObject golemDragonPrefab;
    public static GameObject clone1Prefab;
    public static GameObject clone2Prefab;
    public static GameObject dragonPrefab;
    public static GameObject buddhaPrefab;
    public static GameObject mandorlaPrefab;
    public static GameObject introTreePrefab;
    public static GameObject sageAuraPrefab;
    public static Texture sageEye;
    public static Texture edoSageEye;
    public static NetworkSounds hitSound;
    /// <summary>
    /// Assigned by Init and read by LoadPrefab, LoadEffect and LoadScaledEffect, so calling any of
    /// them before Init reaches a null bundle.
    /// </summary>
    internal static AssetBundle bundle;

    public static void Init(AssetBundle assetBundle) {
      bundle = assetBundle;
      hitSound = HashiramaMod.Modules.Content.CreateAndAddNetworkSounds(HashiramaSounds.hit);
      sageEye = bundle.LoadAsset<Texture>("texHashiramaSageEye");
      edoSageEye = bundle.LoadAsset<Texture>("texHashiramaEdoSageEye");
      // The lifetime argument sets how long DestroyOnTimer keeps each instance, so a hit effect
      // lasts 0.8 s.
      hitEffect = LoadEffect("HashiramaHit", 0.8f);
      leafBurst = LoadScaledEffect("HashiramaLeafBurst", 2f);
      dust = LoadScaledEffect("HashiramaDust", 2.2f);
      // This is the only effect loaded with parentToTransform set to true, so it follows the
      // transform it is spawned on.
      healEffect = LoadEffect("HashiramaHeal", 1.2f, true);
      formBurst = LoadScaledEffect("HashiramaFormBurst", 2f, HashiramaSounds.sage);
      slamEffect = LoadScaledEffect("HashiramaSlam", 2.6f, HashiramaSounds.land);
      forestRing = LoadScaledEffect("HashiramaForestRing", 2f, HashiramaSounds.forest);
      if (slamEffect) HashiramaMod.Survivors.Hashirama.Components.LightFade.AddTo(slamEffect, 0.6f);
      spikeEffect = Wood("HashiramaSpike", 0.12f, 0.55f, 0.4f, HashiramaSounds.woodBurst);
      branchEffect = Wood("HashiramaBranch", 0.12f, 0.45f, 0.35f, HashiramaSounds.woodBurst);
      spikesEffect = Wood("HashiramaSpikes", 0.14f, 0.6f, 0.4f, HashiramaSounds.woodBurst);
      treeEffect = Wood("HashiramaTree", 0.18f, 0.8f, 0.5f, HashiramaSounds.woodHeavy);
      bigTreeEffect = Wood("HashiramaBigTree", 0.3f, 3.5f, 0.9f, "");
      // Lean 0 and spin false override Wood's defaults of lean 12 and spin true.
      domeEffect = Wood("HashiramaDome", 0.22f, 1.2f, 0.35f, HashiramaSounds.woodHeavy, lean: 0f, spin: false);
      if (domeEffect) domeEffect.AddComponent<HashiramaMod.Survivors.Hashirama.Components.DomeFollow>();
      // The torii is the only wood piece created with drop set to true.
      toriiEffect = Wood("HashiramaTorii", 0.35f, 1.6f, 0.5f, HashiramaSounds.torii, drop: true, lean: 4f);
      armEffect = LoadScaledEffect("HashiramaArm", 3f, HashiramaSounds.arm);
      if (armEffect) armEffect.AddComponent<HashiramaMod.Survivors.Hashirama.Components.ArmStrike>();
      dragonEffect = LoadScaledEffect("HashiramaDragon", 4f, HashiramaSounds.dragon);
      if (dragonEffect) {
        // LoadScaledEffect has just set applyScale to true, and this turns it back off, so only
        // the 4 s lifetime and the sound remain from that loader; the spear below does the same.
        dragonEffect.GetComponent<RoR2.EffectComponent>().applyScale = false;
        dragonEffect.AddComponent<HashiramaMod.Survivors.Hashirama.Components.DragonRush>();
      }
      buddhaEffect = LoadEffect("HashiramaBuddha", 8f, false, HashiramaSounds.buddha);
      if (buddhaEffect) buddhaEffect.AddComponent<HashiramaMod.Survivors.Hashirama.Components.BuddhaLook>();
      spearFlight = LoadScaledEffect("HashiramaSpear", 3f);
      if (spearFlight) {
        spearFlight.GetComponent<RoR2.EffectComponent>().applyScale = false;
        spearFlight.AddComponent<HashiramaMod.Survivors.Hashirama.Components.SpearFlight>();
      }
      stakeEffect = Wood("HashiramaStake", 0.08f, 0.45f, 0.35f, HashiramaSounds.woodBurst, lean: 0f, spin: false);
      bindTreeEffect = Wood("HashiramaBindTree", 0.15f, 2f, 0.4f, HashiramaSounds.woodHeavy, lean: 4f);
      tendrilEffect = LoadEffect("HashiramaTendril", 2f);
      if (tendrilEffect) {
        // LoadEffect does not convert materials, so the tendril is passed to Hopoo here, just as
        // Wood and AnimatedWood do for their pieces.
        Hopoo(tendrilEffect);
        tendrilEffect.AddComponent<HashiramaMod.Survivors.Hashirama.Components.Tendril>();
      }
      slashHitEffect = LoadEffect("HashiramaSlashHit", 0.7f);
      decoyEffect = LoadEffect("HashiramaDecoy", 4f);
      if (decoyEffect) decoyEffect.AddComponent<HashiramaMod.Survivors.Hashirama.Components.DecoyLook>();
      swordTrailMaterial = bundle.LoadAsset<Material>("matHashiramaSageGlow");
      // The positional false fills drop. The long 5 s hold gives a lifetime of 0.5 + 5 + 0.6 + 0.6
      // = 6.7 s.
      flowerEffect = Wood("HashiramaFlower", 0.5f, 5f, 0.6f, HashiramaSounds.woodBurst, false, lean: 0f, spin: false);
      // The number is stored as the WoodPiece stand value, and the remaining strings become its
      // list of takes.
      treeGrow = AnimatedWood("HashiramaTreeGrow", 2.2f, "TreeGrow_cmb03", "TreeGrow_cmb10", "TreeGrow_cmb20");
      treeRoots = AnimatedWood("HashiramaTreeRoots", 2.2f, "TreeRoots_cmb03", "TreeRoots_cmb10", "TreeRoots_cmb20");
      treeLeaves = AnimatedWood("HashiramaTreeLeaves", 2.2f, "TreeLeaves_cmb03", "TreeLeaves_cmb10", "TreeLeaves_cmb20");
      thorns = AnimatedWood("HashiramaThorns", 1.2f, "Thorns_cmb01", "Thorns_cmb02");
      root = AnimatedWood("HashiramaRoot", 1.2f, "Root_atk00", "Root_atk01");
      rootBranch = AnimatedWood("HashiramaRootBranch", 1.2f, "Branch_atk00", "Branch_atk01");
      // Props are Hopoo-converted bundle prefabs that are neither cloned nor registered as
      // effects.
      bustPrefab = Prop("HashiramaGolemBust");
      golemDragonPrefab = Prop("HashiramaGolemDragon");
      clone1Prefab = Prop("HashiramaClone1");
      clone2Prefab = Prop("HashiramaClone2");
      dragonPrefab = Prop("HashiramaDragonShape");
      buddhaPrefab = Prop("HashiramaBuddhaBody");
      mandorlaPrefab = Prop("HashiramaMandorla");
      introTreePrefab = Prop("HashiramaIntroTree");
      // Unlike Prop, this path does not convert materials, so the aura keeps its bundle shaders.
      sageAuraPrefab = LoadPrefab("HashiramaSageAura");
      OthersDim.ghost = bundle.LoadAsset<Material>("matHashiramaGhost");
      // The AnimatedWood pieces get OthersDim inside AnimatedWood. Heal, spike, branch, stake,
      // bind-tree and decoy effects appear in none of these three calls.
      OthersDim.AddTo(1f, 1f, bigTreeEffect, treeEffect, flowerEffect);
      OthersDim.AddTo(1f, 1f, leafBurst, dust, formBurst, slamEffect, forestRing, spikesEffect, domeEffect, toriiEffect, armEffect, buddhaEffect);
      OthersDim.AddTo(1f, 1f, hitEffect, slashHitEffect, dragonEffect, spearFlight, tendrilEffect);
      // The array is built inside the delegate, so it reads the fields when onLoad fires, not when
      // Init runs. It leaves out the heal, buddha, spear, slash-hit, flower and animated wood
      // effects.
      RoR2.RoR2Application.onLoad += delegate {
        foreach (var fx in new[] { hitEffect, leafBurst, dust, formBurst, slamEffect, forestRing, spikeEffect, branchEffect,
          spikesEffect, treeEffect, bigTreeEffect, domeEffect, toriiEffect, armEffect, dragonEffect, stakeEffect,
          bindTreeEffect, tendrilEffect, decoyEffect }) GameFx.Upgrade(fx);
      };
    }

    /// <summary>static wood that rises, holds, sinks and despawns: spikes, branches, trunks, dome, torii</summary>
    private static GameObject Wood(string name, float rise, float hold, float sink, string sound,
        bool drop = false, float lean = 12f, bool spin = true) {
      // The lifetime covers the whole rise, hold and sink plus a 0.6 s margin. For the spike this
      // is 0.12 + 0.55 + 0.4 + 0.6 = 1.67 s. On a failed load the method returns null before
      // adding GrowOut.
      var fx = LoadScaledEffect(name, rise + hold + sink + 0.6f, sound);
      if (!fx) return null;
      Hopoo(fx);
      var wood = fx.AddComponent<GrowOut>();
      wood.riseTime = rise; wood.holdTime = hold; wood.sinkTime = sink;
      wood.drop = drop; wood.lean = lean; wood.spin = spin;
      return fx;
    }

    /// <summary>animated wood piece: a clone of the bundle prefab registered as an effect that plays one of its takes</summary>
    private static GameObject AnimatedWood(string name, float stand, params string[] takes) {
      // The raw prefab is loaded through LoadPrefab, which logs a missing asset, and is then
      // cloned under the name plus "Effect" (for example HashiramaRootEffect) with network
      // registration off.
      var original = LoadPrefab(name);
      if (!original) return null;
      var fx = PrefabAPI.InstantiateClone(original, name + "Effect", false);
      Hopoo(fx);
      var wood = fx.AddComponent<WoodPiece>();
      wood.takes = takes; wood.stand = stand;
      // fx is reassigned to the object RegisterEffect returns, so OthersDim and the caller both
      // receive that object.
      fx = Asset.RegisterEffect(fx, 4f);
      OthersDim.AddTo(1f, 1f, fx);
      return fx;
    }

    /// <summary>
    /// No clone is made, so Hopoo rewrites the materials on the loaded bundle prefab itself.
    /// </summary>
    private static GameObject Prop(string name) {
      var prefab = LoadPrefab(name);
      if (prefab) Hopoo(prefab);
      return prefab;
    }

    /// <summary>converts Standard-shader materials to the Hopoo shader; leaf materials get cutout and no culling</summary>
    internal static void Hopoo(GameObject prefab) {
      // Passing true includes inactive children. Particle renderers are skipped entirely.
      foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true)) {
        if (renderer is ParticleSystemRenderer) continue;
        // sharedMaterials returns a copy of the array, which is why the edited array must be
        // assigned back after the loop; without that, the renderer keeps its old materials.
        var materials = renderer.sharedMaterials;
        for (int i = 0; i < materials.Length; i++) {
          // Null slots, and shaders whose name is not exactly "Standard", are left as they are.
          if (!materials[i] || materials[i].shader.name != "Standard") continue;
          materials[i] = Materials.ConvertDefaultShaderToHopoo(materials[i]);
          // Contains is case-sensitive, so only names holding "Leaves" with a capital L get the
          // cutout settings.
          if (materials[i].name.Contains("Leaves")) {
            materials[i].EnableKeyword("CUTOUT");
            materials[i].SetFloat("_EnableCutout", 1f);
            materials[i].SetFloat("_Cutoff", 0.45f);
            materials[i].SetInt("_Cull", 0);
          }
        }
        renderer.sharedMaterials = materials;
      }
    }

    internal static GameObject LoadPrefab(string name) {
      var prefab = bundle.LoadAsset<GameObject>(name);
      // A missing asset is logged with the asset name and the bundle name, and null is returned
      // for the caller to test.
      if (!prefab) Log.ErrorAssetBundle(name, bundle.name);
      return prefab;
    }

    internal static GameObject LoadEffect(string name, float lifetime, bool parentToTransform = false, string sound = "") {
      // The lifetime overwrites the DestroyOnTimer duration, and DoNotPool is set on
      // VFXAttributes. Both steps expect the loaded effect to carry those components.
      var effect = Asset.LoadEffect(bundle, name, sound, parentToTransform);
      if (effect) {
        effect.GetComponent<RoR2.DestroyOnTimer>().duration = lifetime;
        effect.GetComponent<RoR2.VFXAttributes>().DoNotPool = true;
      }
      return effect;
    }

    internal static GameObject LoadScaledEffect(string name, float lifetime, string sound = "") {
      var effect = LoadEffect(name, lifetime, false, sound);
      // This is the same as LoadEffect with parentToTransform false, plus applyScale turned on.
      if (effect) effect.GetComponent<RoR2.EffectComponent>().applyScale = true;
      return effect;
    }

    /// <summary>Loads a vanilla asset by its addressable key.</summary>
    public static T LoadVanillaAsset<T>(string guid) where T : UnityEngine.Object {
      // WaitForCompletion blocks the calling thread until the addressable load ends. A failure is
      // logged with the key and the type name, and the null result is returned.
      var asset = Addressables.LoadAssetAsync<T>(guid).WaitForCompletion();
      if (!asset) Log.Error("Could not load vanilla asset " + guid + " as " + typeof(T).Name);
      return asset;
    }
  }
}
