using HashiramaMod.Survivors.Hashirama.Components;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HashiramaMod.Tests
{
    public class EffectTests
    {
        [Fact]
        public void AnEffectCopyFadesItsLightAndDissolvesAway()
        {
            Frame.Reset();
            var prefab = GameObject.MakePrefab(new GameObject("fx"));
            var glow = new GameObject("glow");
            glow.transform.SetParent(prefab.transform, false);
            glow.AddComponent<Light>().intensity = 2f;
            LightFade.AddTo(prefab, 0.5f);
            prefab.AddComponent<Dissolve>().duration = 1f;

            var copy = Object.Instantiate(prefab);
            var light = copy.transform.Find("glow").GetComponent<Light>();
            Frame.Step(15);
            Assert.Equal(1f, light.intensity, 1);
            Assert.True(copy);

            Frame.Step(60);
            Assert.Equal(0f, light.intensity);
            Assert.False(copy);
            Assert.True(prefab);
        }
    }
}
