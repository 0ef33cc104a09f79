/*
 * Applies the configured anti-aliasing and resolution to each camera that Plugin passes in every
 * frame. Apply first sets the camera's HDRP anti-aliasing mode from ModConfig, or none while FSR2
 * is requested. It then chooses the render target: native mode resizes the camera's own texture to
 * the screen, and a scale above 1 redirects the camera to one shared, larger texture. The texture
 * the camera ends up rendering into is also assigned to the HUD's player screen image.
 */
using System;
using System.Collections.Generic;
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Upscaling
{
    public static class ResolutionManager
    {
        /// <summary>
        /// Instance IDs of cameras already seen. The first call and later calls both end in
        /// ApplyMode, so configuration changes reach the camera on the next frame.
        /// </summary>
        private static readonly HashSet<int> _configuredCameras = new();
        // The target each camera had before it was pointed at the scaled texture.
        private static readonly Dictionary<int, RenderTexture> _ownTargets = new();
        /// <summary>
        /// One scaled texture shared by every redirected camera. The two fields below hold the size
        /// it was created at, which decides whether it can be reused.
        /// </summary>
        private static RenderTexture _scaledTarget;
        private static int _scaledWidth;
        private static int _scaledHeight;

        public static void Apply(Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            int id = camera.GetInstanceID();

            if (_configuredCameras.Add(id))
            {
                ApplyAntiAliasing(camera);
            }
            else
            {
                RefreshAntiAliasingIfNeeded(camera);
            }

            ApplyResolutionScale(camera);
        }

        private static void ApplyAntiAliasing(Camera camera)
        {
            HDAdditionalCameraData data =
                camera.GetComponent<HDAdditionalCameraData>();

            if (data == null)
            {
                return;
            }

            ApplyMode(data);
        }

        private static void RefreshAntiAliasingIfNeeded(Camera camera)
        {
            HDAdditionalCameraData data =
                camera.GetComponent<HDAdditionalCameraData>();

            if (data == null)
            {
                return;
            }

            ApplyMode(data);
        }

        private static void ApplyMode(HDAdditionalCameraData cameraData)
        {
            if (ExternalUpscalerManager.FSR2Requested)
            {
                cameraData.antialiasing =
                    HDAdditionalCameraData.AntialiasingMode.None;

                return;
            }

            // Matched case-insensitively, so "taa" selects TAA. Any value other than TAA, SMAA or
            // FXAA turns anti-aliasing off.
            string aaType = ModConfig.AntiAliasingType.Value;

            if (string.Equals(aaType, "TAA", StringComparison.OrdinalIgnoreCase))
            {
                cameraData.antialiasing =
                    HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing;

                // TAA also takes its sharpening, history sharpening, base blend factor and
                // anti-flicker values from the config each time this runs.
                cameraData.TAAQuality =
                    HDAdditionalCameraData.TAAQualityLevel.High;

                cameraData.taaSharpenStrength =
                    ModConfig.TaaSharpening.Value;

                cameraData.taaHistorySharpening =
                    ModConfig.TaaHistorySharpening.Value;

                cameraData.taaBaseBlendFactor =
                    ModConfig.TaaMotionClamping.Value;

                cameraData.taaAntiFlicker =
                    ModConfig.TaaAntiFlicker.Value;
            }
            else if (string.Equals(aaType, "SMAA", StringComparison.OrdinalIgnoreCase))
            {
                cameraData.antialiasing =
                    HDAdditionalCameraData.AntialiasingMode.SubpixelMorphologicalAntialiasing;

                cameraData.SMAAQuality =
                    HDAdditionalCameraData.SMAAQualityLevel.High;
            }
            else if (string.Equals(aaType, "FXAA", StringComparison.OrdinalIgnoreCase))
            {
                cameraData.antialiasing =
                    HDAdditionalCameraData.AntialiasingMode.FastApproximateAntialiasing;
            }
            else
            {
                cameraData.antialiasing =
                    HDAdditionalCameraData.AntialiasingMode.None;
            }
        }

        private static void ApplyResolutionScale(Camera camera)
        {
            // A camera that renders into the scaled texture goes back to its own target first, so
            // that native mode, scale 1 and a new scale or screen size start from it. The texture
            // is recognised by its name.
            if (camera.targetTexture != null &&
                camera.targetTexture.name == "LethalLightning_ScaledRT")
            {
                // The key was stored when this camera was last redirected, further down in this
                // method.
                camera.targetTexture = _ownTargets[camera.GetInstanceID()];
                AssignPlayerScreenTexture(camera.targetTexture);
            }

            // Native mode drops the shared scaled texture before resizing the camera's own target.
            if (ModConfig.UseNativeResolution.Value)
            {
                ReleaseScaledTarget();
                ApplyNativeResolutionOverride(camera);
                return;
            }

            RenderTexture target = camera.targetTexture;

            if (target == null)
            {
                return;
            }

            // The scale only supersamples. Values below 1 clamp to 1 and leave the camera's own
            // target in use, and values above 2 clamp to 2. For example, 1.5 on a 1920x1080 screen
            // gives 2880x1620.
            float scale =
                Mathf.Clamp(ModConfig.ResolutionScale.Value, 1.0f, 2.0f);

            if (Mathf.Approximately(scale, 1.0f))
            {
                return;
            }

            int width =
                Mathf.Max(1, Mathf.RoundToInt(Screen.width * scale));

            int height =
                Mathf.Max(1, Mathf.RoundToInt(Screen.height * scale));

            // Remembered before redirecting, so the next call can restore this target.
            _ownTargets[camera.GetInstanceID()] = target;

            // Same size as last time, so the existing texture is reused instead of being
            // reallocated.
            if (_scaledTarget != null &&
                _scaledWidth == width &&
                _scaledHeight == height)
            {
                camera.targetTexture = _scaledTarget;
                AssignPlayerScreenTexture(_scaledTarget);
                return;
            }

            ReleaseScaledTarget();

            // The new texture copies the own target's format and settings, except its size and its
            // MSAA, which is forced to one sample.
            RenderTextureDescriptor descriptor = target.descriptor;

            descriptor.width = width;
            descriptor.height = height;
            descriptor.msaaSamples = 1;

            _scaledTarget = new RenderTexture(descriptor);
            _scaledTarget.filterMode = FilterMode.Bilinear;
            // The restore check at the top of this method recognises the texture by this name.
            _scaledTarget.name = "LethalLightning_ScaledRT";
            _scaledTarget.Create();

            _scaledWidth = width;
            _scaledHeight = height;

            camera.targetTexture = _scaledTarget;

            AssignPlayerScreenTexture(_scaledTarget);

            if (ModConfig.Debug.Value)
            {
                Plugin.Log.LogInfo(
                    $"Internal resolution scaled to {width}x{height}.");
            }
        }

        /// <summary>
        /// Resizes the camera's own texture in place instead of replacing it, so it stays the same
        /// object. For example, a 640x360 target on a 1920x1080 screen is released, recreated at
        /// 1920x1080, and the camera aspect is set to about 1.78.
        /// </summary>
        private static void ApplyNativeResolutionOverride(Camera camera)
        {
            RenderTexture target = camera.targetTexture;

            if (target == null)
            {
                return;
            }

            int desiredWidth = Mathf.Max(1, Screen.width);
            int desiredHeight = Mathf.Max(1, Screen.height);

            if (target.width == desiredWidth &&
                target.height == desiredHeight)
            {
                AssignPlayerScreenTexture(target);
                return;
            }

            if (ModConfig.Debug.Value)
            {
                Plugin.Log.LogInfo(
                    $"Resizing camera render target in place from {target.width}x{target.height} to native {desiredWidth}x{desiredHeight}.");
            }

            // The size of a created RenderTexture can change only after Release, and Create then
            // allocates it at the new size.
            target.Release();

            target.width = desiredWidth;
            target.height = desiredHeight;

            target.Create();
            camera.aspect = (float)desiredWidth / desiredHeight;

            AssignPlayerScreenTexture(target);
        }

        /// <summary>
        /// Does nothing when there is no HUDManager instance or it has no player screen image.
        /// </summary>
        private static void AssignPlayerScreenTexture(RenderTexture texture)
        {
            if (HUDManager.Instance != null &&
                HUDManager.Instance.playerScreenTexture != null)
            {
                HUDManager.Instance.playerScreenTexture.texture = texture;
            }
        }

        /// <summary>
        /// Frees the GPU memory and the object, and zeroes the stored size so the reuse check
        /// cannot match a destroyed texture.
        /// </summary>
        private static void ReleaseScaledTarget()
        {
            if (_scaledTarget == null)
            {
                return;
            }

            _scaledTarget.Release();
            UnityEngine.Object.Destroy(_scaledTarget);
            _scaledTarget = null;
            _scaledWidth = 0;
            _scaledHeight = 0;
        }
    }
}
