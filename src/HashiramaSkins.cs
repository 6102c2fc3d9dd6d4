/*
 * Builds the character's three skins by switching whole groups of model children on and off. Each
 * skin shows its own group, found by name through the model's ChildLocator, and hides the other
 * two groups. The finished array is stored in skins in the order the index constants give. It is
 * also handed to a new ModelSkinController on the model and to the display object's controller.
 * The second and third skins are tied to unlockables; the first is not.
 */
using HashiramaMod.Modules;
using RoR2;
using R2API;
using System.Collections.Generic;
using UnityEngine;

namespace HashiramaMod.Survivors.Hashirama
{
    public static class HashiramaSkins
    {
        /// <summary>
        /// These indices match the positions set when skins is built, so reordering that array
        /// means changing them too.
        /// </summary>
        public const int edoIndex = 0;
        public const int aliveIndex = 1;
        public const int hokageIndex = 2;

        public static readonly string[] aliveParts = { "HashiramaBody", "HashiramaEye" };
        public static readonly string[] edoParts = { "HashiramaEdoBody", "HashiramaEdoEye", "HashiramaEdoFace", "HashiramaEdoCrack" };
        public static readonly string[] hokageParts = { "HashiramaHokageBody", "HashiramaHokageEye", "HashiramaHokageHat" };

        public static SkinDef[] skins;

        public static void Init(CharacterModel model, GameObject display, Sprite defaultIcon)
        {
            // When the ChildLocator is missing, Parts logs every name and returns empty arrays,
            // and the skins are still built with nothing to toggle.
            var children = model.GetComponent<ChildLocator>();
            var mortal = Parts(aliveParts, children);
            var stone = Parts(edoParts, children);
            var robe = Parts(hokageParts, children);

            // skin 0: the statue.
            var edo = Skins.CreateSkinDef("QUANENIA_HASHIRAMA_DEFAULT_SKIN", defaultIcon, model.baseRendererInfos,
                model.gameObject, stone, Gather(new GameObject[][] { mortal, robe }));

            // skin 1: alive.
            string aliveName = "QUANENIA_HASHIRAMA_ALIVE_SKIN_NAME";
            var aliveIcon = Skins.CreateSkinIcon(new Color(0.62f, 0.16f, 0.16f), new Color(0.90f, 0.74f, 0.62f),
                new Color(0.08f, 0.08f, 0.10f), new Color(0.25f, 0.30f, 0.22f));
            var alive = Skins.CreateSkinDef(aliveName, aliveIcon, model.baseRendererInfos,
                model.gameObject, mortal, Gather(new GameObject[][] { stone, robe }),
                HashiramaMastery.Unlockable(aliveName, aliveIcon));

            // skin 2: hokage, under the false son.
            string hokageName = "QUANENIA_HASHIRAMA_HOKAGE_SKIN_NAME";
            var hokageIcon = Skins.CreateSkinIcon(new Color(0.95f, 0.95f, 0.93f), new Color(0.75f, 0.2f, 0.25f),
                new Color(0.08f, 0.08f, 0.10f), new Color(0.90f, 0.74f, 0.62f));
            var hokage = Skins.CreateSkinDef(hokageName, hokageIcon, model.baseRendererInfos,
                model.gameObject, robe, Gather(new GameObject[][] { mortal, stone }),
                HashiramaFalseSon.Unlockable(hokageName, hokageIcon));

            skins = new SkinDef[] { edo, alive, hokage };

            model.gameObject.AddComponent<ModelSkinController>().skins = skins;

            if (display)
            {
                var displaySkins = display.GetComponent<ModelSkinController>();
                // An existing controller on the display is reused; otherwise one is added. Either
                // way it gets the same skins array as the model.
                if (!displaySkins) displaySkins = display.AddComponent<ModelSkinController>();
                displaySkins.skins = skins;
            }
        }

        /// <summary>
        /// Missing children are logged and skipped, so the result can be shorter than names. For
        /// example, if one name in aliveParts is missing, the result holds one object instead of
        /// two.
        /// </summary>
        private static GameObject[] Parts(string[] names, ChildLocator children)
        {
            var list = new List<GameObject>();

            foreach (var name in names)
            {
                var part = children ? children.FindChild(name) : null;

                if (part) list.Add(part.gameObject);
                else Log.Error("skins: his model has no " + name);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Concatenates the groups in order and keeps any duplicates. With all parts found,
        /// {mortal, robe} yields 2 + 3 = 5 objects.
        /// </summary>
        internal static GameObject[] Gather(params GameObject[][] groups)
        {
            var all = new List<GameObject>();
            foreach (var group in groups) all.AddRange(group);

            return all.ToArray();
        }
    }
}
