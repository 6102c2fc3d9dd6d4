using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace HashiramaMod.Forms
{
    // The form gauge on the local player's screen: a bar on its own overlay canvas that fills
    // with the gauge, faint below the entry threshold, full colour once the form can be entered.
    public static class FormHud
    {
        private static GameObject hud;
        private static RectTransform fill;
        private static Image fillImage;

        public static void Init()
        {
            RoR2Application.onFixedUpdate += Refresh;
        }

        private static void Refresh()
        {
            FormController controller = null;
            foreach (FormController candidate in FormController.instances)
            {
                CharacterBody body = candidate.body;
                if (body && body.hasEffectiveAuthority && body.isPlayerControlled && candidate.definition != null)
                    controller = candidate;
            }
            if (!controller)
            {
                if (hud)
                    hud.SetActive(false);
                return;
            }

            // Made again after a scene change destroyed it.
            if (!hud)
                Build();
            hud.SetActive(true);

            FormDefinition definition = controller.definition;
            float gauge = FormGauge.Read(controller.body);
            fill.anchorMax = new Vector2(definition.gaugeMax > 0f ? Mathf.Clamp01(gauge / definition.gaugeMax) : 0f, 1f);
            Color color = definition.color;
            bool ready = controller.shown || gauge >= definition.enterThreshold;
            fillImage.color = new Color(color.r, color.g, color.b, ready ? 1f : 0.4f);
        }

        private static void Build()
        {
            hud = new GameObject("HashiramaFormHud");
            Canvas canvas = hud.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            // A thin bar above the bottom centre of the screen: its dark back and the fill.
            RectTransform back = Bar("Gauge", hud.transform, new Color(0f, 0f, 0f, 0.5f));
            back.anchorMin = new Vector2(0.4f, 0.12f);
            back.anchorMax = new Vector2(0.6f, 0.13f);
            fill = Bar("Fill", back, Color.white);
            fill.anchorMin = Vector2.zero;
            fill.anchorMax = new Vector2(0f, 1f);
            fillImage = fill.GetComponent<Image>();
        }

        private static RectTransform Bar(string name, Transform parent, Color color)
        {
            GameObject gameObject = new GameObject(name, typeof(RectTransform));
            gameObject.transform.SetParent(parent, false);
            gameObject.AddComponent<Image>().color = color;
            RectTransform rect = (RectTransform)gameObject.transform;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.anchoredPosition = Vector2.zero;
            return rect;
        }
    }
}
