using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace HashiramaMod.Forms
{
    // The form gauge of one body, from 0 to the definition's gaugeMax. Only the server feeds and
    // drains it; the gauge buff's stacks (rounded up) show it to every peer.
    public class FormGauge : MonoBehaviour
    {
        public float value;

        public static FormGauge Of(CharacterBody body)
        {
            return body ? body.GetComponent<FormGauge>() : null;
        }

        public static void Add(CharacterBody body, float amount)
        {
            FormGauge gauge = Of(body);
            if (NetworkServer.active && gauge)
                gauge.Set(gauge.value + amount);
        }

        // What a peer can read: the value on the server, the buff's stacks elsewhere.
        public static float Read(CharacterBody body)
        {
            FormGauge gauge = Of(body);
            if (!gauge)
                return 0f;
            if (NetworkServer.active)
                return gauge.value;
            FormDefinition definition = FormController.DefinitionOf(body);
            return definition != null && definition.gaugeBuff ? body.GetBuffCount(definition.gaugeBuff) : 0f;
        }

        internal void Set(float amount)
        {
            CharacterBody body = GetComponent<CharacterBody>();
            FormDefinition definition = FormController.DefinitionOf(body);
            if (definition == null)
                return;
            value = Mathf.Clamp(amount, 0f, definition.gaugeMax);
            if (definition.gaugeBuff)
                body.SetBuffCount(definition.gaugeBuff.buffIndex, Mathf.CeilToInt(value));
        }
    }
}
