/*
 * Exercises the mod's resolution and anti-aliasing handling on the player's gameplay camera inside
 * a running game session. Each test changes config values with Set, advances the game with
 * GameHost.RunFrames, then checks camera data, render targets and FSR2 runtime state. Most config
 * changes are only expected to show after the next frame, so a Set is usually followed by
 * RunFrames(1) before asserting. FSR2 work is observed in two ways: through FSR2Runtime.GetState
 * and through event counters read from the native FSR2UnityPlugin library. It is expected on the
 * primary camera only, and it stops once the graphics device becomes Vulkan.
 */
using System.Runtime.InteropServices;
using LethalGraphics.Configuration;
using LethalGraphics.Example;
using LethalGraphics.Upscaling.FSR2;
using UnityEngine;
using UnityEngine.Experimental.Rendering.RenderGraphModule;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using AA = UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData.AntialiasingMode;

namespace LethalGraphics.Tests
{
    public class ResolutionTests : SessionTest
    {
        /// <summary>
        /// Reads the name of the HDRP camera's post-process output, which tells the FSR2 path
        /// ("FSR2 Output") apart from HDRP's own path ("CameraColor").
        /// </summary>
        private static string OutputName(Camera camera) => ((RenderTexture)HDCamera.GetOrCreate(camera).postProcessOutput).name;

        // Native stand-in: reactive-mask events and dispatches that passed, events that failed, last passed.
        [DllImport("FSR2UnityPlugin")]
        private static extern void FSR2StandInGetEventCounts([Out] int[] counts);

        [Fact]
        public void AntiAliasingFollowsConfigOnThePrimaryCamera()
        {
            Round round = StartRound();
            HDAdditionalCameraData data = round.Player.gameplayCamera.GetComponent<HDAdditionalCameraData>();
            Assert.True(data.allowDynamicResolution);
            // With default config the camera starts with dynamic resolution allowed and no
            // anti-aliasing.
            Assert.Equal(AA.None, data.antialiasing);

            Set(ModConfig.AntiAliasingType, "TAA");
            GameHost.RunFrames(1);
            Assert.Equal(AA.TemporalAntialiasing, data.antialiasing);
            Assert.Equal(HDAdditionalCameraData.TAAQualityLevel.High, data.TAAQuality);
            Assert.Equal(ModConfig.TaaSharpening.Value, data.taaSharpenStrength);
            Assert.Equal(ModConfig.TaaHistorySharpening.Value, data.taaHistorySharpening);
            Assert.Equal(ModConfig.TaaMotionClamping.Value, data.taaBaseBlendFactor);
            Assert.Equal(ModConfig.TaaAntiFlicker.Value, data.taaAntiFlicker);

            // SMAA quality is lowered first, so the later High assertion proves that selecting
            // SMAA overwrites the camera's existing quality.
            data.SMAAQuality = HDAdditionalCameraData.SMAAQualityLevel.Low;
            Set(ModConfig.AntiAliasingType, "SMAA");
            GameHost.RunFrames(1);
            Assert.Equal(AA.SubpixelMorphologicalAntialiasing, data.antialiasing);
            Assert.Equal(HDAdditionalCameraData.SMAAQualityLevel.High, data.SMAAQuality);

            Set(ModConfig.AntiAliasingType, "FXAA");
            GameHost.RunFrames(1);
            Assert.Equal(AA.FastApproximateAntialiasing, data.antialiasing);

            Set(ModConfig.Upscaler, UpscalerMode.FSR2);
            GameHost.RunFrames(1);
            // Turning FSR2 on overrides the FXAA selection and leaves the camera with no HDRP
            // anti-aliasing.
            Assert.Equal(AA.None, data.antialiasing);
        }

        [Fact]
        public void NativeResolutionResizesTheTargetInPlace()
        {
            Round round = StartRound();
            RenderTexture target = round.Player.gameplayCamera.targetTexture;

            // Expects the 860-wide "PlayerScreen" texture (see the scale-one test) to have been
            // resized in place to 1920x1080 and kept as the same object the HUD shows.
            Assert.Equal("PlayerScreen", target.name);
            Assert.Equal(1920, target.width);
            Assert.Equal(1080, target.height);
            Assert.True(target.IsCreated());
            Assert.Equal(1920f / 1080f, round.Player.gameplayCamera.aspect, 4);
            Assert.Same(target, round.HUD.playerScreenTexture.texture);
        }

        [Fact]
        public void ResolutionScaleRendersIntoAReusedScaledTexture()
        {
            Set(ModConfig.UseNativeResolution, false);
            Set(ModConfig.ResolutionScale, 1.5f);
            Round round = StartRound();
            RenderTexture scaled = round.Player.gameplayCamera.targetTexture;

            Assert.Equal("LethalLightning_ScaledRT", scaled.name);
            // 1920x1080 times the 1.5 scale gives 2880x1620.
            Assert.Equal(2880, scaled.width);
            Assert.Equal(1620, scaled.height);
            Assert.Same(scaled, round.HUD.playerScreenTexture.texture);
            GameHost.RunFrames(1);
            // After a frame the camera still holds the same texture, so the scaled target is
            // reused rather than rebuilt every frame.
            Assert.Same(scaled, round.Player.gameplayCamera.targetTexture);

            // A new scale sizes a new texture; native mode goes back to the camera's own target.
            Set(ModConfig.ResolutionScale, 2.0f);
            GameHost.RunFrames(1);
            // A scale of 2.0 gives 1920 * 2 = 3840, and the HUD must follow the new texture.
            Assert.Equal(3840, round.Player.gameplayCamera.targetTexture.width);
            Assert.Same(round.Player.gameplayCamera.targetTexture, round.HUD.playerScreenTexture.texture);
            Set(ModConfig.UseNativeResolution, true);
            GameHost.RunFrames(1);
            Assert.Equal("PlayerScreen", round.Player.gameplayCamera.targetTexture.name);
            Assert.Equal(1920, round.Player.gameplayCamera.targetTexture.width);
            Assert.Same(round.Player.gameplayCamera.targetTexture, round.HUD.playerScreenTexture.texture);
        }

        [Fact]
        public void ResolutionScaleOneLeavesTheTargetUntouched()
        {
            Set(ModConfig.UseNativeResolution, false);
            Set(ModConfig.ResolutionScale, 1.0f);
            Round round = StartRound();

            Assert.Equal("PlayerScreen", round.Player.gameplayCamera.targetTexture.name);
            // A scale of 1.0 keeps the camera's own target at its unresized 860 width instead of
            // swapping in a scaled texture.
            Assert.Equal(860, round.Player.gameplayCamera.targetTexture.width);
        }

        [Fact]
        public void Fsr2UpscalesThePrimaryCameraThroughTheNativePlugin()
        {
            Round round = StartRound();
            Camera camera = round.Player.gameplayCamera;
            Set(ModConfig.Upscaler, UpscalerMode.FSR2);
            // Checked without running a frame, so the combined exposure compensation must already
            // be written to the volume when the upscaler setting changes.
            Assert.Equal(ModConfig.ExposureCompensation.Value + ModConfig.FSR2ExposureCompensation.Value, VolumeComponent<ColorAdjustments>().postExposure.value, 5);
            GameHost.RunFrames(1);
            int[] before = new int[4], after = new int[4];
            FSR2StandInGetEventCounts(before);
            GameHost.RunFrames(1);
            FSR2StandInGetEventCounts(after);
            // One frame must add exactly one passing reactive-mask event and one dispatch, add no
            // failed event, and leave the last-passed flag at 1.
            Assert.Equal(new[] { before[0] + 1, before[1] + 1, before[2], 1 }, after);

            FSR2State state = FSR2Runtime.GetState();
            Assert.True(state.Initialized);
            Assert.Equal((1129, 635, 1920, 1080), (state.RenderWidth, state.RenderHeight, state.DisplayWidth, state.DisplayHeight));
            Assert.True(state.LastFrame >= 1);
            Assert.Equal(DynamicResolutionHandler.UpsamplerScheduleType.BeforePost, DynamicResolutionHandler.instance.upsamplerSchedule);
            HDCamera hdCamera = HDCamera.GetOrCreate(camera);
            // FSR2 needs camera jitter, so a non-default taaJitter shows the jitter was applied.
            Assert.NotEqual(default, hdCamera.taaJitter);
            RenderTexture output = (RenderTexture)hdCamera.postProcessOutput;
            Assert.Equal(("FSR2 Output", 1920, 1080), (output.name, output.width, output.height));
            Assert.Equal("AfterDynamicResUpscale", ((HDRenderPipeline)RenderPipelineManager.currentPipeline).currentResolutionGroup);

            (UpscalerQuality quality, int width, int height)[] sizes =
            {
                (UpscalerQuality.NativeAA, 1920, 1080), (UpscalerQuality.Quality, 1279, 719),
                (UpscalerQuality.Performance, 960, 540), (UpscalerQuality.UltraPerformance, 639, 360)
            };
            foreach ((UpscalerQuality quality, int width, int height) in sizes)
            {
                // Each quality change must resize the render target of the same state object, and
                // LastFrame reads 0 after the frame that follows the change. NativeAA renders at
                // the full display size.
                Set(ModConfig.UpscalerQuality, quality);
                GameHost.RunFrames(1);
                Assert.Equal((width, height), (state.RenderWidth, state.RenderHeight));
                Assert.Equal(0, state.LastFrame);
            }

            Set(ModConfig.Upscaler, UpscalerMode.Off);
            GameHost.RunFrames(1);
            // Turning the upscaler off must deinitialize FSR2, restore full-width rendering and
            // hand output back to HDRP.
            Assert.False(state.Initialized);
            Assert.Equal(1920, hdCamera.actualWidth);
            Assert.Equal(DynamicResolutionHandler.UpsamplerScheduleType.AfterPost, DynamicResolutionHandler.instance.upsamplerSchedule);
            Assert.Equal("CameraColor", OutputName(camera));
        }

        [Fact]
        public void Fsr2LeavesOtherCamerasAndOtherDevicesToHdrp()
        {
            Set(ModConfig.Upscaler, UpscalerMode.FSR2);
            // Zero frames are run, so the extra camera exists before anything renders; two frames
            // then let both cameras render.
            Round round = StartRound(frames: 0);
            Camera other = new GameObject("Cam2").AddComponent<Camera>();
            other.transform.SetParent(round.Root.transform);
            GameHost.RunFrames(2);
            Assert.Equal("CameraColor", OutputName(other));
            Assert.Equal("FSR2 Output", OutputName(round.Player.gameplayCamera));

            // Undo registers a restore of Direct3D11 for the end of the test, and the device is
            // then switched to Vulkan for the next frame.
            Undo(() => SystemInfo.graphicsDeviceType = GraphicsDeviceType.Direct3D11);
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
            int dispatched = FSR2Runtime.GetState().LastFrame;
            GameHost.RunFrames(1);

            Assert.Equal("CameraColor", OutputName(round.Player.gameplayCamera));
            // An unchanged LastFrame shows that no FSR2 dispatch happened on Vulkan, and the
            // default jitter shows the camera went back to plain HDRP rendering.
            Assert.Equal(dispatched, FSR2Runtime.GetState().LastFrame);
            Assert.Equal(default, HDCamera.GetOrCreate(round.Player.gameplayCamera).taaJitter);
        }
    }
}
