/*
 * Keeps one persistent global HDRP Volume, whose profile is built in memory, and maps config
 * values onto its overrides. EnsureInitialized creates it once on a DontDestroyOnLoad object;
 * BuildStack adds each component and calls RefreshAllSettings. The static RefreshEnvironment and
 * RefreshAll forward to that instance and do nothing before it exists. ApplyWetness,
 * ApplyEnvironmentSettings and SetBloomIntensity adjust parameters that RefreshAllSettings also
 * writes, so a later full refresh returns them to their config values. Update pushes the ambient
 * dimmer each frame and drives EnvironmentLightingManager.
 */
using LethalGraphics.Configuration;
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Light = UnityEngine.Light;

namespace LethalGraphics.Lighting;

public class LightingManager : MonoBehaviour
{
    /// <summary>
    /// Set only by EnsureInitialized; the rest of the mod reaches the stack through it.
    /// </summary>
    private static LightingManager _instance;
    public static LightingManager Instance => _instance;

    private Volume _volume;
    private VolumeProfile _profile;
    private GlobalIllumination _gi;
    private IndirectLightingController _indirectController;
    private ScreenSpaceAmbientOcclusion _ao;
    private ContactShadows _contactShadows;
    private Tonemapping _tonemapping;
    private SplitToning _splitToning;
    private Exposure _exposure;
    private ColorAdjustments _colorAdjustments;
    private Bloom _bloom;
    private Vignette _vignette;
    private FilmGrain _filmGrain;
    private ChromaticAberration _chromaticAberration;
    private LensDistortion _lensDistortion;
    private ScreenSpaceReflection _ssr;
    private Fog _fog;

    public static void EnsureInitialized()
    {
        if (_instance != null) return;

        GameObject go = new GameObject("LethalLightning_Core");
        // The object survives scene loads; the patches toggle it active rather than rebuilding it.
        DontDestroyOnLoad(go);
        _instance = go.AddComponent<LightingManager>();
        _instance.BuildStack();
    }

    public static void RefreshEnvironment()
    {
        if (_instance == null) return;
        _instance.ApplyEnvironmentSettings();
    }

    public static void RefreshAll()
    {
        if (_instance == null) return;
        _instance.RefreshAllSettings();
    }

    private void BuildStack()
    {
        _volume = gameObject.AddComponent<Volume>();
        _volume.isGlobal = true;
        // Among global volumes, a higher priority wins where parameters overlap, so these settings
        // take precedence over volumes below 50.
        _volume.priority = 50f;

        // Assigned as sharedProfile so the component references kept below edit the live profile
        // that the volume renders with.
        _profile = ScriptableObject.CreateInstance<VolumeProfile>();
        _profile.name = "LethalLightning_Profile";
        _volume.sharedProfile = _profile;

        // Add with true marks every parameter of each component as overridden, so even parameters
        // not set below replace the scene's values with component defaults.
        _gi = _profile.Add<GlobalIllumination>(true);
        _indirectController = _profile.Add<IndirectLightingController>(true);
        _ao = _profile.Add<ScreenSpaceAmbientOcclusion>(true);
        _contactShadows = _profile.Add<ContactShadows>(true);
        _tonemapping = _profile.Add<Tonemapping>(true);
        _splitToning = _profile.Add<SplitToning>(true);
        _colorAdjustments = _profile.Add<ColorAdjustments>(true);
        _exposure = _profile.Add<Exposure>(true);
        _bloom = _profile.Add<Bloom>(true);
        _vignette = _profile.Add<Vignette>(true);
        _filmGrain = _profile.Add<FilmGrain>(true);
        _chromaticAberration = _profile.Add<ChromaticAberration>(true);
        _lensDistortion = _profile.Add<LensDistortion>(true);
        _ssr = _profile.Add<ScreenSpaceReflection>(true);
        _fog = _profile.Add<Fog>(true);

        // Split toning is set only here, so RefreshAllSettings never changes it.
        _splitToning.shadows.Override(new Color(0.01f, 0.015f, 0.035f));
        _splitToning.highlights.Override(new Color(1.01f, 0.99f, 0.96f));
        _splitToning.balance.Override(0.0f);

        RefreshAllSettings();
        if (ModConfig.Debug.Value) Plugin.Log.LogInfo("Global lighting volume stack configured.");
    }

    private void Update()
    {
        // Written every frame, so any other change to RenderSettings.ambientIntensity lasts at
        // most one frame.
        RenderSettings.ambientIntensity = ModConfig.AmbientProbeDimmer.Value;
        EnvironmentLightingManager.Update();
    }

    private void RefreshAllSettings()
    {
        // Both the component's active flag and its own enable parameter follow the config switch.
        _gi.active = ModConfig.EnableGlobalIllumination.Value;
        _gi.enable.Override(ModConfig.EnableGlobalIllumination.Value);
        _gi.fullResolutionSS.Override(true);
        _gi.depthBufferThickness.Override(0.04f);
        // Bounce count is held to 1..2: a config value of 3 gives 2, and 0 gives 1.
        _gi.bounceCount.Override(Mathf.Clamp(ModConfig.GIBounceCount.Value, 1, 2));

        _indirectController.active = ModConfig.EnableGlobalIllumination.Value;
        _indirectController.indirectDiffuseLightingMultiplier.Override(ModConfig.IndirectDiffuseMultiplier.Value);

        _ao.active = ModConfig.EnableAmbientOcclusion.Value;
        _ao.intensity.Override(ModConfig.AOIntensity.Value);
        _ao.directLightingStrength.Override(ModConfig.AODirectLightingStrength.Value);
        _ao.radius.Override(ModConfig.AORadius.Value);
        _ao.temporalAccumulation.Override(true);
        _ao.ghostingReduction.Override(0.5f);

        _contactShadows.active = ModConfig.EnableContactShadows.Value;
        _contactShadows.enable.Override(ModConfig.EnableContactShadows.Value);
        _contactShadows.opacity.Override(ModConfig.ContactShadowOpacity.Value);
        _contactShadows.maxDistance.Override(ModConfig.ContactShadowMaxDistance.Value);
        _contactShadows.fadeDistance.Override(ModConfig.ContactShadowFadeDistance.Value);
        // Sample count is a plain property, not an override, held to 4..32.
        _contactShadows.sampleCount = Mathf.Clamp(ModConfig.ShadowSampleCount.Value, 4, 32);

        // Only "ACES", in any letter case, selects ACES; any other string, such as "Filmic", gives
        // Neutral.
        _tonemapping.mode.Override(string.Equals(ModConfig.TonemapperType.Value, "ACES", StringComparison.OrdinalIgnoreCase) ? TonemappingMode.ACES : TonemappingMode.Neutral);

        // Same formula as ApplyEnvironmentSettings with a zero offset, so a full refresh drops any
        // environment exposure offset.
        _colorAdjustments.postExposure.Override(ModConfig.ExposureCompensation.Value + (Upscaling.ExternalUpscalerManager.FSR2Requested ? ModConfig.FSR2ExposureCompensation.Value : 0.0f));
        _colorAdjustments.contrast.Override(ModConfig.ContrastAmount.Value);
        _colorAdjustments.saturation.Override(ModConfig.SaturationAmount.Value);

        _exposure.active = ModConfig.EnableAutoExposure.Value;
        // The mode is always Automatic; the config switch only turns the component on or off.
        _exposure.mode.Override(ExposureMode.Automatic);
        _exposure.limitMin.Override(ModConfig.AutoExposureLimitMin.Value);
        _exposure.limitMax.Override(ModConfig.AutoExposureLimitMax.Value);
        _exposure.adaptationSpeedDarkToLight.Override(ModConfig.AutoExposureDarkToLightSpeed.Value);
        _exposure.adaptationSpeedLightToDark.Override(ModConfig.AutoExposureLightToDarkSpeed.Value);

        _bloom.active = ModConfig.EnableBloom.Value;
        _bloom.intensity.Override(ModConfig.BloomIntensity.Value);
        _bloom.threshold.Override(ModConfig.BloomThreshold.Value);
        _bloom.scatter.Override(0.26f);

        _vignette.active = ModConfig.EnableVignette.Value;
        _vignette.intensity.Override(ModConfig.VignetteIntensity.Value);
        _vignette.smoothness.Override(0.4f);

        _filmGrain.active = ModConfig.EnableFilmGrain.Value;
        _filmGrain.intensity.Override(ModConfig.FilmGrainIntensity.Value);
        _filmGrain.response.Override(ModConfig.FilmGrainResponse.Value);

        _chromaticAberration.active = ModConfig.EnableChromaticAberration.Value;
        _chromaticAberration.intensity.Override(ModConfig.ChromaticAberrationIntensity.Value);
        _chromaticAberration.maxSamples = 4;

        _lensDistortion.active = ModConfig.EnableLensDistortion.Value;
        _lensDistortion.intensity.Override(ModConfig.LensDistortionIntensity.Value);
        _lensDistortion.scale.Override(ModConfig.LensDistortionScale.Value);
        _lensDistortion.xMultiplier.Override(1.0f);
        _lensDistortion.yMultiplier.Override(1.0f);

        _ssr.active = ModConfig.EnableScreenSpaceReflections.Value;
        _ssr.enabled.Override(ModConfig.EnableScreenSpaceReflections.Value);
        _ssr.quality.Override(ModConfig.SSRQuality.Value);
        _ssr.depthBufferThickness.Override(ModConfig.SSRDepthThickness.Value);
        _ssr.screenFadeDistance.Override(ModConfig.SSRScreenFadeDistance.Value);
        _ssr.accumulationFactor.Override(ModConfig.SSRAccumulationFactor.Value);
        // These plain SSR values are the bases that ApplyWetness blends from.
        _ssr.rayLength = ModConfig.SSRRayLength.Value;
        _ssr.rayMaxIterations = ModConfig.SSRRayIterations.Value;
        _ssr.minSmoothness = ModConfig.SSRMinSmoothness.Value;

        _fog.enabled.Override(true);
        // With god rays on, their anisotropy replaces the ordinary fog anisotropy.
        _fog.anisotropy.Override(ModConfig.EnableGodRays.Value ? ModConfig.GodRaysAnisotropy.Value : ModConfig.VolumetricFogAnisotropy.Value);
        _fog.globalLightProbeDimmer.Override(ModConfig.AmbientProbeDimmer.Value);
    }

    /// <summary>
    /// Wetness is clamped to 0..1 and forced to 0 when wet surfaces are off, which restores the
    /// config values. Bases come from config on every call, so repeated calls don't compound: min
    /// smoothness 0.9 toward 0.5 at wetness 0.5 gives 0.7, and ray length 50 with multiplier 2
    /// gives 75.
    /// </summary>
    public void ApplyWetness(float wetness)
    {
        // The SSR component is null until BuildStack has run.
        if (_ssr == null) return;
        wetness = Mathf.Clamp01(wetness);
        if (!ModConfig.EnableWetSurfaces.Value) wetness = 0.0f;

        float baseMinSmoothness = ModConfig.SSRMinSmoothness.Value;
        float baseRayLength = ModConfig.SSRRayLength.Value;
        _ssr.minSmoothness = Mathf.Lerp(baseMinSmoothness, ModConfig.WetSurfaceMinSmoothness.Value, wetness);
        _ssr.rayLength = Mathf.Lerp(baseRayLength, baseRayLength * ModConfig.WetSurfaceRayLengthMultiplier.Value, wetness);
    }

    /// <summary>
    /// The -999 default marks no fog change; any anisotropy above -900 is clamped to -1..1 and
    /// applied, so 1.5 becomes 1. Offsets are added to the config bases, not to the current values.
    /// </summary>
    public void ApplyEnvironmentSettings(float exposureOffset = 0.0f, float saturationOffset = 0.0f, float fogAnisotropy = -999.0f)
    {
        if (_colorAdjustments != null)
        {
            _colorAdjustments.postExposure.Override(ModConfig.ExposureCompensation.Value + exposureOffset + (Upscaling.ExternalUpscalerManager.FSR2Requested ? ModConfig.FSR2ExposureCompensation.Value : 0.0f));
        }

        if (_colorAdjustments != null)
        {
            _colorAdjustments.saturation.Override(ModConfig.SaturationAmount.Value + saturationOffset);
        }

        if (_fog != null && fogAnisotropy > -900.0f)
        {
            _fog.anisotropy.Override(Mathf.Clamp(fogAnisotropy, -1.0f, 1.0f));
        }
    }

    /// <summary>
    /// The value is applied unclamped and stays until the next RefreshAllSettings.
    /// </summary>
    public void SetBloomIntensity(float value)
    {
        if (_bloom != null)
        {
            _bloom.intensity.Override(value);
        }
    }
}
