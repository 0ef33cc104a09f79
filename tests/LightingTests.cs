/*
 * Checks the lighting patches on a started round. One global volume of priority 50 holds fifteen
 * components filled from config; the menu hides it, and the next round shows the same object
 * again. Weather offsets to exposure, saturation, fog and reflections apply once per weather
 * change, and god rays tune the sun, moon and window lights. Facility lights gain HD settings and
 * a bounded flicker only once. The public refresh calls rewrite existing objects during a round
 * and create nothing before one.
 */
using System.Linq;
using LethalGraphics.Configuration;
using LethalGraphics.Example;
using LethalGraphics.Lighting;
using LethalGraphics.Lighting.Patches;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace LethalGraphics.Tests
{
    public class LightingTests : SessionTest
    {
        [Fact]
        public void RoundStartBuildsOneGlobalVolumeThatTheMenuHides()
        {
            // Both values lie outside what the patch keeps: below, a bounce count of 0 comes out
            // as 1, and 64 contact shadow samples come out as 32.
            Set(ModConfig.GIBounceCount, 0);
            Set(ModConfig.ShadowSampleCount, 64);
            Round round = StartRound();
            // Ambient intensity is moved away and a frame is run, so the later check shows that
            // frame wrote the probe dimmer back into RenderSettings.
            RenderSettings.ambientIntensity = 1f;
            GameHost.RunFrames(1);

            Volume volume = Object.FindObjectsOfType<Volume>(true).Single();
            Assert.True(volume.isGlobal);
            Assert.Equal(50f, volume.priority);
            // The fifteen components are the ones checked below, one each from GlobalIllumination
            // to Fog; adding a component to the profile changes this count.
            Assert.Equal(15, volume.sharedProfile.components.Count);
            Assert.Equal(ModConfig.EnableGlobalIllumination.Value, VolumeComponent<GlobalIllumination>().enable.value);
            Assert.Equal(1, VolumeComponent<GlobalIllumination>().bounceCount.value);
            Assert.Equal(ModConfig.IndirectDiffuseMultiplier.Value, VolumeComponent<IndirectLightingController>().indirectDiffuseLightingMultiplier.value);
            Assert.Equal(ModConfig.AOIntensity.Value, VolumeComponent<ScreenSpaceAmbientOcclusion>().intensity.value);
            Assert.Equal(32, VolumeComponent<ContactShadows>().sampleCount);
            Assert.Equal(TonemappingMode.Neutral, VolumeComponent<Tonemapping>().mode.value);
            Assert.True(VolumeComponent<SplitToning>().shadows.overrideState);
            Assert.Equal(ExposureMode.Automatic, VolumeComponent<Exposure>().mode.value);
            Assert.Equal(ModConfig.ContrastAmount.Value, VolumeComponent<ColorAdjustments>().contrast.value);
            Assert.Equal(ModConfig.BloomThreshold.Value, VolumeComponent<Bloom>().threshold.value);
            Assert.Equal(ModConfig.VignetteIntensity.Value, VolumeComponent<Vignette>().intensity.value);
            Assert.Equal(ModConfig.FilmGrainResponse.Value, VolumeComponent<FilmGrain>().response.value);
            Assert.Equal(4, VolumeComponent<ChromaticAberration>().maxSamples);
            Assert.Equal(ModConfig.LensDistortionScale.Value, VolumeComponent<LensDistortion>().scale.value);
            Assert.Equal(ModConfig.SSRRayIterations.Value, VolumeComponent<ScreenSpaceReflection>().rayMaxIterations);
            Assert.Equal(ModConfig.AmbientProbeDimmer.Value, VolumeComponent<Fog>().globalLightProbeDimmer.value);
            Assert.Equal(ModConfig.AmbientProbeDimmer.Value, RenderSettings.ambientIntensity);

            // The menu must deactivate rather than destroy the volume: the next round reactivates
            // that same object, and still only one Volume exists.
            GameHost.EndRound(round);
            MenuManager menu = GameHost.LoadMainMenu();
            Undo(() => Object.Destroy(menu.gameObject));
            Assert.False(volume.gameObject.activeSelf);
            StartRound();
            Assert.True(volume.gameObject.activeSelf);
            Assert.Same(volume, Object.FindObjectsOfType<Volume>(true).Single());
        }

        [Fact]
        public void WeatherLightingAppliesOncePerWeatherAndPlanet()
        {
            Round round = StartRound("Weather Test", LevelWeatherType.Stormy, frames: 30);

            ColorAdjustments color = VolumeComponent<ColorAdjustments>();
            ScreenSpaceReflection ssr = VolumeComponent<ScreenSpaceReflection>();
            // Stormy adds StormExposureOffset to the exposure compensation; with the offset at
            // -0.5, as CoreTests expects, a compensation of 1 gives 0.5. Saturation drops by a
            // fixed 0.7, and the float sums are compared to five places.
            Assert.Equal(ModConfig.ExposureCompensation.Value + ModConfig.StormExposureOffset.Value, color.postExposure.value, 5);
            Assert.Equal(ModConfig.SaturationAmount.Value - 0.7f, color.saturation.value, 5);
            Assert.Equal(0.45f, VolumeComponent<Fog>().anisotropy.value);
            Assert.Equal(ModConfig.WetSurfaceMinSmoothness.Value, ssr.minSmoothness);
            // Wet surfaces lengthen SSR rays by the multiplier, so a length of 50 and a multiplier
            // of 1.5 would give 75.
            Assert.Equal(ModConfig.SSRRayLength.Value * ModConfig.WetSurfaceRayLengthMultiplier.Value, ssr.rayLength, 4);

            // The weather stays unchanged for 30 frames, and the hand-set exposure of 5 must
            // survive, so the weather values are applied once and not every frame.
            color.postExposure.Override(5f);
            GameHost.RunFrames(30);
            Assert.Equal(5f, color.postExposure.value);

            // Switching the upscaler to FSR2 and the weather to rainy leads to a new apply.
            // Exposure is then the sum of the base, the rain offset and the FSR2 compensation.
            Set(ModConfig.Upscaler, UpscalerMode.FSR2);
            round.RoundManager.currentLevel.currentWeather = LevelWeatherType.Rainy;
            GameHost.RunFrames(30);
            Assert.Equal(ModConfig.ExposureCompensation.Value + ModConfig.RainExposureOffset.Value + ModConfig.FSR2ExposureCompensation.Value, color.postExposure.value, 5);
        }

        [Fact]
        public void GodRaysTuneSunMoonAndWindowLightsWithHdData()
        {
            Round round = StartRound(frames: 0);
            // The window is set to hard shadows and a moon light is added under the root before
            // the first frame, so the god-ray pass meets both.
            round.Window.shadows = LightShadows.Hard;
            Light moon = new GameObject("Moon").AddComponent<Light>();
            moon.transform.SetParent(round.Root.transform);
            GameHost.RunFrames(1);

            // Afterwards the sun has soft shadows, and the window keeps hard shadows but takes the
            // god-ray dimmer. The moon loses its shadows, and a powered light keeps a dimmer of 1.
            Assert.Equal(LightShadows.Soft, round.Sun.shadows);
            Assert.Equal(LightShadows.Hard, round.Window.shadows);
            Assert.Equal(ModConfig.GodRaysIntensity.Value, round.Window.GetComponent<HDAdditionalLightData>().volumetricDimmer);
            Assert.Equal(1f, round.PoweredLights[0].GetComponent<HDAdditionalLightData>().volumetricDimmer);
            Assert.Equal(LightShadows.None, moon.shadows);

            // Setting the entry updates the sun at once, without running a frame.
            Set(ModConfig.GodRaysIntensity, 3f);
            Assert.Equal(3f, round.Sun.GetComponent<HDAdditionalLightData>().volumetricDimmer);
        }

        [Fact]
        public void FacilityLightsAreUpgradedOnceAndFlickerWithinTheirAmounts()
        {
            Round round = StartRound();
            // A second RefreshLightsList must not repeat the upgrade: each powered light keeps
            // exactly one DynamicLightFlicker.
            round.RoundManager.RefreshLightsList();
            round.RoundManager.RefreshLightsList();

            foreach (Light light in round.PoweredLights)
            {
                HDAdditionalLightData hd = light.GetComponent<HDAdditionalLightData>();
                Assert.True(hd.useContactShadow.useOverride && hd.useContactShadow.@override);
                Assert.Equal(ModConfig.VolumetricFogDimmer.Value, hd.volumetricDimmer);
                Assert.Equal(1f, hd.shadowDimmer);
                Assert.Equal(ModConfig.ShadowDistance.Value, hd.shadowFadeDistance);
                Assert.Single(Object.FindObjectsOfType<DynamicLightFlicker>(), f => f.gameObject == light.gameObject);
            }

            // Flicker may move intensity from the base of 4 by up to four times the two amounts
            // together, plus 1e-4 for float error. Amounts of 0.1 and 0.02 give a range of about
            // 3.52 to 4.48.
            float limit = 4f * (ModConfig.LightFlickerAmount.Value + ModConfig.LightFlickerMicroAmount.Value) + 1e-4f;
            float[] intensities = Enumerable.Range(0, 10).Select(_ =>
            {
                GameHost.RunFrames(1);
                return round.PoweredLights[0].intensity;
            }).ToArray();
            Assert.All(intensities, i => Assert.InRange(i, 4f - limit, 4f + limit));
            // More than five distinct values in ten frames shows the intensity changes from frame
            // to frame.
            Assert.True(intensities.Distinct().Count() > 5);
        }

        [Fact]
        public void EmptyLightListChangesNothing()
        {
            Round round = StartRound(frames: 0);
            foreach (Light light in round.PoweredLights)
            {
                // Retagging every powered light leaves RefreshLightsList nothing to collect, and
                // since no frame has run, no Volume may exist either.
                light.tag = "Untagged";
            }
            round.RoundManager.RefreshLightsList();

            Assert.Empty(round.RoundManager.allPoweredLights);
            Assert.Empty(Object.FindObjectsOfType<Volume>(true));
        }

        // LightingManager.RefreshAll, GodRaysManager.Apply and the two patches' RefreshAll run on
        // every settings change, which CoreTests shows.
        [Fact]
        public void PublicRefreshCallsReapplyToWhatExists()
        {
            StartRound();
            VolumeComponent<ColorAdjustments>().postExposure.Override(5f);

            // RefreshEnvironment must overwrite the hand-set exposure of 5 with
            // ExposureCompensation alone, and SetBloomIntensity writes straight into the Bloom
            // component.
            LightingManager.RefreshEnvironment();
            LightingManager.Instance.SetBloomIntensity(7f);

            Assert.Equal(ModConfig.ExposureCompensation.Value, VolumeComponent<ColorAdjustments>().postExposure.value);
            Assert.Equal(7f, VolumeComponent<Bloom>().intensity.value);
        }

        [Fact]
        public void PublicRefreshCallsBeforeARoundDoNothing()
        {
            // Counting every Transform, inactive ones included, before and after shows that none
            // of the five calls creates an object when no round exists.
            int objects = Object.FindObjectsOfType<Transform>(true).Length;

            FacilityLightingPatch.RefreshAll();
            GodRaysManager.Apply();
            FlashlightPatch.RefreshAll();
            LightingManager.RefreshEnvironment();
            LightingManager.RefreshAll();

            Assert.Equal(objects, Object.FindObjectsOfType<Transform>(true).Length);
        }
    }
}
