/*
 * Turns the upscaler mode and quality chosen in ModConfig into HDRP dynamic resolution settings.
 * Initialize is called from Plugin.Awake; it enables software dynamic resolution on the active
 * HDRP asset and registers a callback that HDRP queries for the render percentage. Update is
 * called every frame; it compares the current mode and quality with the last values seen, discards
 * FSR2Runtime state when either changes, and sets the upsampler schedule that the FSR2 patches
 * depend on. ResolutionManager and the patches read Mode, Quality and FSR2Requested.
 */
using LethalGraphics.Configuration;
using LethalGraphics.Upscaling.FSR2;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Upscaling
{
    internal static class ExternalUpscalerManager
    {
        /// <summary>
        /// Set by Initialize and cleared by Cleanup; Update does nothing while it is false.
        /// </summary>
        private static bool _initialized;
        private static UpscalerMode _lastMode;
        private static UpscalerQuality _lastQuality;

        public static bool IsInitialized => _initialized;

        /// <summary>
        /// Falls back to Off when the config entry is null, as Quality falls back to Balanced.
        /// </summary>
        public static UpscalerMode Mode =>
            ModConfig.Upscaler == null
                ? UpscalerMode.Off
                : ModConfig.Upscaler.Value;

        public static UpscalerQuality Quality =>
            ModConfig.UpscalerQuality == null
                ? UpscalerQuality.Balanced
                : ModConfig.UpscalerQuality.Value;

        public static bool FSR2Requested => Mode == UpscalerMode.FSR2;

        private static bool DebugLogging =>
            ModConfig.UpscalerDebug != null &&
            ModConfig.UpscalerDebug.Value;

        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            // Recording the starting values keeps the first Update from treating them as a change.
            _lastMode = Mode;
            _lastQuality = Quality;

            ConfigureDynamicResolution();

            DynamicResolutionHandler.SetDynamicResScaler(
                GetDynamicResolutionScalePercentage,
                DynamicResScalePolicyType.ReturnsPercentage);

            if (DebugLogging)
            {
                Plugin.Log.LogInfo(
                    $"Upscaler manager initialized. Mode: {Mode}, Quality: {Quality}.");
            }
        }

        private static void ConfigureDynamicResolution()
        {
            // The quality level's pipeline asset takes precedence; the project-wide default is
            // used only when the quality level has none.
            HDRenderPipelineAsset asset =
                QualitySettings.renderPipeline as HDRenderPipelineAsset;

            if (asset == null)
            {
                asset =
                    GraphicsSettings.renderPipelineAsset as HDRenderPipelineAsset;
            }

            if (asset == null)
            {
                Plugin.Log.LogWarning(
                    "FSR2 could not find the active HDRenderPipelineAsset to configure Dynamic Resolution.");
                return;
            }

            // RenderPipelineSettings and GlobalDynamicResolutionSettings are structs, so the
            // edited copies must be assigned back at the end or the changes are lost.
            RenderPipelineSettings settings =
                asset.currentPlatformRenderPipelineSettings;

            GlobalDynamicResolutionSettings d =
                settings.dynamicResolutionSettings;

            d.enabled = true;
            d.dynResType = DynamicResolutionType.Software;
            d.forceResolution = false;
            d.upsampleFilter = DynamicResUpscaleFilter.EdgeAdaptiveScalingUpres;

            // Widens the range without ever narrowing it. A minimum of 50 becomes 25 and a maximum
            // of 100 stays 100, so every percentage the scaler returns (33.3 to 100) lies inside
            // the range.
            d.minPercentage = Mathf.Min(d.minPercentage, 25f);
            d.maxPercentage = Mathf.Max(d.maxPercentage, 100f);

            settings.dynamicResolutionSettings = d;
            asset.currentPlatformRenderPipelineSettings = settings;
        }

        /// <summary>
        /// HDRP reads the returned value as a percentage per axis because of ReturnsPercentage.
        /// Balanced gives 58.8, so a 1920x1080 output renders at about 1129x635. Any mode other
        /// than FSR2 keeps full resolution.
        /// </summary>
        private static float GetDynamicResolutionScalePercentage()
        {
            if (Mode != UpscalerMode.FSR2)
            {
                return 100.0f;
            }

            return Quality switch
            {
                UpscalerQuality.NativeAA => 100.0f,
                UpscalerQuality.Quality => 66.6f,
                UpscalerQuality.Balanced => 58.8f,
                UpscalerQuality.Performance => 50.0f,
                UpscalerQuality.UltraPerformance => 33.3f,
                _ => 100.0f
            };
        }

        public static void Update()
        {
            if (!_initialized)
            {
                return;
            }

            UpscalerMode mode = Mode;
            UpscalerQuality quality = Quality;

            bool changed =
                mode != _lastMode ||
                quality != _lastQuality;

            if (changed)
            {
                _lastMode = mode;
                _lastQuality = quality;

                FSR2Runtime.Cleanup();

                if (DebugLogging)
                {
                    Plugin.Log.LogInfo(
                        $"Upscaler configuration changed. Mode: {mode}, Quality: {quality}.");
                }
            }

            // BeforePost runs the upscale before post-processing, which is the only schedule
            // FSR2DLSSPassPatch intercepts. Every other mode gets AfterPost.
            DynamicResolutionHandler.instance.upsamplerSchedule =
                FSR2Requested
                    ? DynamicResolutionHandler.UpsamplerScheduleType.BeforePost
                    : DynamicResolutionHandler.UpsamplerScheduleType.AfterPost;
        }

        public static void Cleanup()
        {
            if (!_initialized)
            {
                return;
            }

            FSR2Runtime.Cleanup();

            _initialized = false;
        }
    }
}
