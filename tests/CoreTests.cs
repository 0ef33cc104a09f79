/*
 * Checks the mod's startup and core patches in a running test session. The first test reads every
 * public static ModConfig entry and requires a "Key = " line for it under its section in the
 * written config file. It then requires the Harmony patches under the mod's owner id to sit on
 * exactly thirteen methods, and the active HDRP asset to use software dynamic resolution with
 * edge-adaptive upscaling. The other tests start a round through the SessionTest helpers. They
 * check what a settings change refreshes, how game log lines move dynamic resolution between
 * cameras, and what the HUD and player patches change or leave alone.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using LethalGraphics.Configuration;
using LethalGraphics.Example;
using LethalGraphics.Upscaling;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace LethalGraphics.Tests
{
    public class CoreTests : SessionTest
    {
        [Fact]
        public void LoadWritesConfigPatchesGameAndConfiguresDynamicResolution()
        {
            string[] lines = File.ReadAllLines(Path.Combine(ConfigFolder, "melvezo.LethalGraphics.cfg"));
            // Reflects over every public static ModConfig property and casts its value to
            // ConfigEntryBase, so a property that is not a config entry makes the cast throw. The
            // fixed count of 100 fails whenever an entry is added or removed without changing it
            // here.
            ConfigEntryBase[] entries = typeof(ModConfig).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => (ConfigEntryBase)p.GetValue(null)).ToArray();
            Assert.Equal(100, entries.Length);
            foreach (ConfigEntryBase entry in entries)
            {
                int section = System.Array.IndexOf(lines, $"[{entry.Definition.Section}]");
                Assert.True(section >= 0, entry.Definition.Section);
                // Scans from the section header to the next line starting with "[". Index 0, the
                // header itself, is let through because it also starts with "[". A "Key = " line
                // must lie within that span, so a key written under another section does not
                // count.
                Assert.Contains(lines.Skip(section).TakeWhile((l, i) => i == 0 || !l.StartsWith("[")), l => l.StartsWith(entry.Definition.Key + " = "));
            }
            // Formatted with the invariant culture, so the expected line uses a decimal point
            // whatever the machine's locale.
            Assert.Contains("BloomIntensity = " + ModConfig.BloomIntensity.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), lines);

            // Lists, as DeclaringType.Method, every method whose Harmony patch owners include the
            // mod's id. The list is sorted, so the expected array must keep the same order, and
            // any new or removed patch fails the test.
            string[] patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains("drabeto.lethallightning"))
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
            Assert.Equal(new[]
            {
                "Debug.Log", "FlashlightItem.Start", "FlashlightItem.SwitchFlashlight", "HDCamera.RequiresCameraJitter",
                "HDRenderPipeline.DoDLSSPasses", "HDRenderPipeline.RenderPostProcess", "HDRenderPipeline.RenderTransparency",
                "HUDManager.Start", "MenuManager.Awake", "PlayerControllerB.SetNightVisionEnabled", "PlayerControllerB.Update",
                "RoundManager.RefreshLightsList", "StartOfRound.Start"
            }, patched);

            // Reaches the settings through the pipeline asset in GraphicsSettings, so this throws
            // if no HDRP asset is installed there.
            GlobalDynamicResolutionSettings settings = ((HDRenderPipelineAsset)GraphicsSettings.renderPipelineAsset).currentPlatformRenderPipelineSettings.dynamicResolutionSettings;
            Assert.True(settings.enabled);
            Assert.Equal(DynamicResolutionType.Software, settings.dynResType);
            Assert.Equal(DynamicResUpscaleFilter.EdgeAdaptiveScalingUpres, settings.upsampleFilter);
            // The range has to span at least 25 to 100 percent. DynamicResolutionHandler.Update
            // clamps the scaler's percentage into it and divides by 100, so a scaler asking for 50
            // gives a scale of 0.5, and one asking for 10 is raised to the minimum.
            Assert.True(settings.minPercentage <= 25f);
            Assert.True(settings.maxPercentage >= 100f);
        }

        [Fact]
        public void LoadWithoutHdrpAssetWarnsAndGoesOn()
        {
            // The asset is kept so the Undo step can restore it and then run Cleanup and
            // Initialize, leaving the upscaler manager set up against the real asset for later
            // tests.
            RenderPipelineAsset asset = GraphicsSettings.renderPipelineAsset;
            Undo(() =>
            {
                GraphicsSettings.renderPipelineAsset = asset;
                ExternalUpscalerManager.Cleanup();
                ExternalUpscalerManager.Initialize();
            });
            GraphicsSettings.renderPipelineAsset = null;
            // Cleanup comes first so that Initialize does its asset lookup again, now with no
            // asset. The test passes only if Initialize returns and logs the warning.
            ExternalUpscalerManager.Cleanup();

            string log = CaptureConsole(ExternalUpscalerManager.Initialize);

            Assert.Contains("[Warning:LethalGraphics] FSR2 could not find the active HDRenderPipelineAsset", log);
        }

        [Fact]
        public void SettingsUseSavedValuesCheckThemAndRefreshOnChange()
        {
            // These expectations hold only for the config values the session starts with.
            Assert.Equal(-0.5f, ModConfig.StormExposureOffset.Value);
            Assert.Equal(2.0f, ModConfig.ResolutionScale.Value);
            Assert.Equal("None", ModConfig.AntiAliasingType.Value);

            Round round = StartRound();
            round.RoundManager.RefreshLightsList();
            HDAdditionalLightData sun = round.Sun.GetComponent<HDAdditionalLightData>();
            HDAdditionalLightData powered = round.PoweredLights[0].GetComponent<HDAdditionalLightData>();
            Bloom bloom = VolumeComponent<Bloom>();
            // Each value a refresh writes is first set to something else: dimmers to 0, spot angle
            // to 1 and bloom to 9. Each assertion below can then pass only if the refresh wrote
            // its value again.
            sun.volumetricDimmer = 0f;
            powered.volumetricDimmer = 0f;
            round.Flashlight.flashlightBulb.innerSpotAngle = 1f;
            Lighting.LightingManager.Instance.SetBloomIntensity(9f);

            // An entry that no refresh reads still runs all four.
            Set(ModConfig.HideHelmetVisor, !ModConfig.HideHelmetVisor.Value);

            Assert.Equal(ModConfig.BloomIntensity.Value, bloom.intensity.value);
            Assert.Equal(ModConfig.GodRaysIntensity.Value, sun.volumetricDimmer);
            Assert.Equal(ModConfig.VolumetricFogDimmer.Value, powered.volumetricDimmer);
            // 27 is the inner spot angle the flashlight setup gives, as FlashlightTests also
            // expects, compared to three decimal places.
            Assert.Equal(27f, round.Flashlight.flashlightBulb.innerSpotAngle, 3);
        }

        [Fact]
        public void GameLogSwitchesThePrimaryCamera()
        {
            // With no frame run yet, the second camera is placed under the round's root before
            // setup. The first frame therefore sees both cameras, yet must add HD camera data only
            // to the gameplay camera.
            Round round = StartRound(frames: 0);
            Camera second = new GameObject("Cam2").AddComponent<Camera>();
            second.transform.SetParent(round.Root.transform);
            GameHost.RunFrames(1);
            HDAdditionalCameraData main = round.Player.gameplayCamera.GetComponent<HDAdditionalCameraData>();
            Assert.True(main.allowDynamicResolution);
            Assert.Null(second.GetComponent<HDAdditionalCameraData>());

            // Dynamic resolution is turned off on the main camera by hand so it can be seen still
            // off afterwards. The second log line has no closing quote, and after both lines only
            // the second camera may have dynamic resolution.
            main.allowDynamicResolution = false;
            Debug.Log("Switch camera to 'Cam2'.");
            Debug.Log("Switch camera to 'MainCamera");
            GameHost.RunFrames(1);

            Assert.True(second.GetComponent<HDAdditionalCameraData>().allowDynamicResolution);
            Assert.False(main.allowDynamicResolution);
        }

        [Fact]
        public void HudStartIsolatesUiCameraAndBypassesPosterization()
        {
            Round round = StartRound();

            // A volume layer mask of 0 selects no layers, so no volume, the global post-processing
            // one included, affects the UI camera.
            Assert.Equal(0, (int)round.HUD.UICamera.GetComponent<HDAdditionalCameraData>().volumeLayerMask);
            Assert.False(round.HUD.mainCustomPass.enabled);
        }

        [Fact]
        public void HudStartLeavesUiCameraWithoutHdDataAlone()
        {
            Round round = StartRound(frames: 0);
            // Destroying the HD camera data before the first frame makes HUD setup meet a UI
            // camera without it; the custom pass must still end up disabled.
            UnityEngine.Object.Destroy(round.HUD.UICamera.GetComponent<HDAdditionalCameraData>());
            GameHost.RunFrames(1);

            Assert.False(round.HUD.mainCustomPass.enabled);
        }

        [Fact]
        public void PlayerGetsNightVisionHiddenVisorAndResolution()
        {
            Round round = StartRound();
            round.Player.SetNightVisionEnabled(true);

            Assert.Equal(ModConfig.NightVisionIntensity.Value, round.Player.nightVision.intensity);
            Assert.Equal(ModConfig.NightVisionRange.Value, round.Player.nightVision.range);
            Assert.Equal(Vector3.zero, round.Player.localVisor.localScale);
            // 1920 is the target width after the patch; an untouched player keeps 860, as the next
            // test shows.
            Assert.Equal(1920, round.Player.gameplayCamera.targetTexture.width);

            // Turning night vision off must leave a hand-set intensity alone, so the config values
            // are written only when night vision is enabled.
            round.Player.nightVision.intensity = 1f;
            round.Player.SetNightVisionEnabled(false);
            Assert.Equal(1f, round.Player.nightVision.intensity);
        }

        [Fact]
        public void PlayerNotOwnedOrNotControlledIsUntouched()
        {
            Round round = StartRound(frames: 0);
            // Each frame tests one guard. In the first the player is not the owner and the camera
            // is also disabled; in the second the player is owned but not player-controlled. After
            // both, the visor keeps scale one and the target keeps its 860 width.
            round.Player.IsOwner = false;
            round.Player.gameplayCamera.enabled = false;
            GameHost.RunFrames(1);
            round.Player.IsOwner = true;
            round.Player.isPlayerControlled = false;
            GameHost.RunFrames(1);

            Assert.Equal(Vector3.one, round.Player.localVisor.localScale);
            Assert.Equal(860, round.Player.gameplayCamera.targetTexture.width);
        }
    }
}
