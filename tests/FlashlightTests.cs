/*
 * Checks what the flashlight patch does to a started round's flashlight. The bulb gets new spot,
 * contact-shadow and dimmer settings, and the patch adds a fill light, a volumetric fog beam with
 * a generated 3D mask, and particle dust parented to the bulb. Those three additions show only
 * while the light is switched on and the item is being used. A second test removes the bulb before
 * the first frame and expects no logged exception and none of the additions.
 */
using LethalGraphics.Configuration;
using LethalGraphics.Lighting;
using LethalGraphics.Example;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace LethalGraphics.Tests
{
    public class FlashlightTests : SessionTest
    {
        [Fact]
        public void FlashlightGetsSoftBulbFillLightBeamAndDustShownOnlyWhileOnAndInUse()
        {
            Round round = StartRound();
            FlashlightItem item = round.Flashlight;
            HDAdditionalLightData hd = item.flashlightBulb.GetComponent<HDAdditionalLightData>();
            Transform fill = item.transform.Find("LethalLightning_FillLight");
            FlashlightVolumetric beam = item.GetComponentInChildren<FlashlightVolumetric>(true);
            FlashlightDustMotes dust = item.GetComponentInChildren<FlashlightDustMotes>(true);

            Assert.Equal(27f, item.flashlightBulb.innerSpotAngle, 3);
            Assert.True(hd.useContactShadow.useOverride && hd.useContactShadow.@override);
            Assert.Equal(ModConfig.VolumetricFogDimmer.Value, hd.volumetricDimmer);
            Assert.Equal(0.95f, hd.shadowDimmer);
            // The fill light's intensity is the product of the two config entries, so a fill of
            // 0.5 with a multiplier of 2 gives 1.
            Assert.Equal(ModConfig.FlashlightFillIntensity.Value * ModConfig.FlashlightBounceMultiplier.Value, fill.GetComponent<Light>().intensity);

            LocalVolumetricFogArtistParameters fog = beam.GetComponent<LocalVolumetricFog>().parameters;
            // The mask must be a 24 by 24 by 24 Texture3D, so its SetPixels call has to pass
            // exactly 24*24*24 = 13824 colors or it throws.
            Texture3D mask = Assert.IsType<Texture3D>(fog.volumeMask);
            Assert.Equal(24, mask.depth);
            Assert.Equal(24, mask.width);
            Assert.Equal(LocalVolumetricFogBlendingMode.Additive, fog.blendingMode);
            Assert.Equal(ModConfig.FlashlightVolumetricRange.Value, fog.size.z);
            Assert.Equal(ModConfig.FlashlightVolumetricWidth.Value, fog.size.x);

            ParticleSystem particles = dust.GetComponent<ParticleSystem>();
            ParticleSystemRenderer renderer = dust.GetComponent<ParticleSystemRenderer>();
            // The dust is a child of the bulb, not of the item, so it follows the bulb's
            // transform.
            Assert.Same(item.flashlightBulb.transform, dust.transform.parent);
            Assert.Equal(ModConfig.FlashlightDustMotesDensity.Value, particles.emission.rateOverTime.constant);
            Assert.Equal(6, renderer.mesh.vertexCount);
            Assert.Equal("HDRP/Lit", renderer.material.shader.name);

            // All three children start hidden. The steps below show them only when the light is on
            // and the item is in use together, and hide them again when it is switched off.
            Assert.False(fill.gameObject.activeSelf || beam.gameObject.activeSelf || dust.gameObject.activeSelf);
            item.isBeingUsed = true;
            item.SwitchFlashlight(true);
            Assert.True(fill.gameObject.activeSelf && beam.gameObject.activeSelf && dust.gameObject.activeSelf);
            item.SwitchFlashlight(false);
            Assert.False(fill.gameObject.activeSelf || beam.gameObject.activeSelf || dust.gameObject.activeSelf);
            // Switching on while isBeingUsed is false must keep all three hidden.
            item.isBeingUsed = false;
            item.SwitchFlashlight(true);
            Assert.False(fill.gameObject.activeSelf || beam.gameObject.activeSelf || dust.gameObject.activeSelf);
        }

        [Fact]
        public void FlashlightWithoutBulbIsLeftAlone()
        {
            Round round = StartRound(frames: 0);
            // The bulb is destroyed and the field cleared before any frame runs, so the patch's
            // first pass sees a flashlight whose flashlightBulb is null.
            Object.Destroy(round.Flashlight.flashlightBulb.gameObject);
            round.Flashlight.flashlightBulb = null;
            string log = CaptureConsole(() => GameHost.RunFrames(1));

            // The frame's log must hold no exception, and neither the beam nor the fill light may
            // have been added.
            Assert.DoesNotContain("Exception", log);
            Assert.Null(round.Flashlight.GetComponentInChildren<FlashlightVolumetric>(true));
            Assert.Null(round.Flashlight.transform.Find("LethalLightning_FillLight"));
        }
    }
}
