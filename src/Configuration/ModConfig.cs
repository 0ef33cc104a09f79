/*
 * Declares the mod's user-tunable settings as BepInEx config entries and binds them all in one
 * pass. Init must run once with the plugin's ConfigFile before any property is read, because until
 * then every property is null. Each Bind call either adds the key with the default given here or
 * loads the value already stored under the same section and key. Range or list descriptions make
 * BepInEx clamp what is loaded or set. After binding, Init subscribes OnSettingChanged to the
 * file's SettingChanged event, so any later change to any entry runs four refresh calls: lighting,
 * god rays, facility lights and the flashlight.
 */
using BepInEx.Configuration;
using LethalGraphics.Lighting;
using LethalGraphics.Lighting.Patches;

namespace LethalGraphics.Configuration;

/// <summary>
/// A static holder with no instances. Every entry lives in a static property shared by all callers
/// in the process, and each caller reads an entry's Value to get the current setting.
/// </summary>
public static class ModConfig
{
    /// <summary>
    /// Bound with section "Debug" and key "Debug". The Upscaling section has its own key named
    /// "Debug". The two stay separate entries because BepInEx identifies an entry by section plus
    /// key, not by key alone.
    /// </summary>
    public static ConfigEntry<bool> Debug { get; private set; }

    /// <summary>
    /// Each property has a private setter, so only ModConfig can assign it, and in this class only
    /// Init does. The ConfigEntry object a caller gets after Init is therefore the one whose Value
    /// changes when the setting is edited.
    /// </summary>
    public static ConfigEntry<bool> HideHelmetVisor { get; private set; }

    public static ConfigEntry<bool> BypassVanillaPosterization { get; private set; }

    public static ConfigEntry<bool> FixUiColors { get; private set; }

    public static ConfigEntry<bool> UseNativeResolution { get; private set; }

    /// <summary>
    /// Paired in Init with an AcceptableValueRange, so its Value stays between 0.25 and 2.0 after
    /// BepInEx clamps it.
    /// </summary>
    public static ConfigEntry<float> ResolutionScale { get; private set; }

    /// <summary>
    /// Held as a string rather than an enum, so the allowed spellings exist only in the
    /// AcceptableValueList passed to Bind in Init.
    /// </summary>
    public static ConfigEntry<string> AntiAliasingType { get; private set; }

    public static ConfigEntry<float> TaaSharpening { get; private set; }

    public static ConfigEntry<float> TaaMotionClamping { get; private set; }

    public static ConfigEntry<float> TaaAntiFlicker { get; private set; }

    public static ConfigEntry<float> TaaHistorySharpening { get; private set; }

    /// <summary>
    /// An enum-typed entry. BepInEx writes enums to the config file by member name, so renaming an
    /// UpscalerMode member changes which stored text matches it.
    /// </summary>
    public static ConfigEntry<UpscalerMode> Upscaler { get; private set; }

    /// <summary>
    /// This property has the same name as the enum it wraps. Inside ModConfig the simple name
    /// UpscalerQuality therefore means this property, not the type.
    /// </summary>
    public static ConfigEntry<UpscalerQuality> UpscalerQuality { get; private set; }

    public static ConfigEntry<float> UpscalerSharpness { get; private set; }

    public static ConfigEntry<bool> UpscalerResetHistoryOnResolutionChange { get; private set; }

    public static ConfigEntry<bool> UpscalerRequireNativeSupport { get; private set; }

    public static ConfigEntry<bool> UpscalerDebug { get; private set; }

    public static ConfigEntry<bool> EnableGlobalIllumination { get; private set; }

    public static ConfigEntry<float> IndirectDiffuseMultiplier { get; private set; }

    /// <summary>
    /// One of the few integer entries; the others are ShadowSampleCount, SSRQuality and
    /// SSRRayIterations. Their ranges are AcceptableValueRange&lt;int&gt;, so clamping yields whole
    /// numbers.
    /// </summary>
    public static ConfigEntry<int> GIBounceCount { get; private set; }

    public static ConfigEntry<float> FlashlightBounceMultiplier { get; private set; }

    public static ConfigEntry<bool> EnableAmbientOcclusion { get; private set; }

    public static ConfigEntry<float> AOIntensity { get; private set; }

    public static ConfigEntry<float> AODirectLightingStrength { get; private set; }

    public static ConfigEntry<float> AORadius { get; private set; }

    public static ConfigEntry<bool> EnableContactShadows { get; private set; }

    public static ConfigEntry<float> ContactShadowOpacity { get; private set; }

    public static ConfigEntry<float> ContactShadowMaxDistance { get; private set; }

    public static ConfigEntry<float> ContactShadowFadeDistance { get; private set; }

    public static ConfigEntry<bool> EnableDynamicShadowTuning { get; private set; }

    public static ConfigEntry<float> ShadowDistance { get; private set; }

    public static ConfigEntry<int> ShadowSampleCount { get; private set; }

    public static ConfigEntry<string> TonemapperType { get; private set; }

    public static ConfigEntry<float> ExposureCompensation { get; private set; }

    public static ConfigEntry<float> FSR2ExposureCompensation { get; private set; }

    public static ConfigEntry<float> ContrastAmount { get; private set; }

    public static ConfigEntry<float> SaturationAmount { get; private set; }

    public static ConfigEntry<bool> EnableAutoExposure { get; private set; }

    /// <summary>
    /// This entry and AutoExposureLimitMax are meant to form a pair. Init gives them ranges that
    /// touch only at zero.
    /// </summary>
    public static ConfigEntry<float> AutoExposureLimitMin { get; private set; }

    public static ConfigEntry<float> AutoExposureLimitMax { get; private set; }

    public static ConfigEntry<float> AutoExposureDarkToLightSpeed { get; private set; }

    public static ConfigEntry<float> AutoExposureLightToDarkSpeed { get; private set; }

    public static ConfigEntry<bool> EnableBloom { get; private set; }

    public static ConfigEntry<float> BloomIntensity { get; private set; }

    public static ConfigEntry<float> BloomThreshold { get; private set; }

    public static ConfigEntry<bool> EnableVignette { get; private set; }

    public static ConfigEntry<float> VignetteIntensity { get; private set; }

    public static ConfigEntry<bool> EnableFilmGrain { get; private set; }

    public static ConfigEntry<float> FilmGrainIntensity { get; private set; }

    public static ConfigEntry<float> FilmGrainResponse { get; private set; }

    public static ConfigEntry<bool> EnableChromaticAberration { get; private set; }

    public static ConfigEntry<float> ChromaticAberrationIntensity { get; private set; }

    public static ConfigEntry<bool> EnableLensDistortion { get; private set; }

    public static ConfigEntry<float> LensDistortionIntensity { get; private set; }

    public static ConfigEntry<float> LensDistortionScale { get; private set; }

    public static ConfigEntry<bool> EnableScreenSpaceReflections { get; private set; }

    public static ConfigEntry<int> SSRQuality { get; private set; }

    public static ConfigEntry<float> SSRDepthThickness { get; private set; }

    public static ConfigEntry<float> SSRScreenFadeDistance { get; private set; }

    public static ConfigEntry<float> SSRAccumulationFactor { get; private set; }

    public static ConfigEntry<float> SSRRayLength { get; private set; }

    public static ConfigEntry<int> SSRRayIterations { get; private set; }

    public static ConfigEntry<float> SSRMinSmoothness { get; private set; }

    public static ConfigEntry<bool> SoftFlashlight { get; private set; }

    public static ConfigEntry<bool> FlashlightFillLight { get; private set; }

    public static ConfigEntry<float> FlashlightFillIntensity { get; private set; }

    public static ConfigEntry<bool> EnableFlashlightVolumetric { get; private set; }

    public static ConfigEntry<float> FlashlightVolumetricRange { get; private set; }

    public static ConfigEntry<float> FlashlightVolumetricWidth { get; private set; }

    public static ConfigEntry<float> FlashlightVolumetricDensity { get; private set; }

    public static ConfigEntry<float> FlashlightVolumetricAnisotropy { get; private set; }

    public static ConfigEntry<float> FlashlightVolumetricFade { get; private set; }

    public static ConfigEntry<bool> EnableFlashlightDustMotes { get; private set; }

    public static ConfigEntry<float> FlashlightDustMotesDensity { get; private set; }

    public static ConfigEntry<float> FlashlightDustMotesSize { get; private set; }

    public static ConfigEntry<float> FlashlightDustMotesSpeed { get; private set; }

    public static ConfigEntry<float> FlashlightDustMotesBrightness { get; private set; }

    public static ConfigEntry<bool> EnableLightFlicker { get; private set; }

    public static ConfigEntry<float> LightFlickerAmount { get; private set; }

    public static ConfigEntry<float> LightFlickerSpeed { get; private set; }

    public static ConfigEntry<float> LightFlickerMicroAmount { get; private set; }

    public static ConfigEntry<bool> TuneNightVision { get; private set; }

    public static ConfigEntry<float> NightVisionIntensity { get; private set; }

    public static ConfigEntry<float> NightVisionRange { get; private set; }

    /// <summary>
    /// The fog entries are bound in the Fog section. AmbientProbeDimmer, declared right after them,
    /// is bound in Exposure instead.
    /// </summary>
    public static ConfigEntry<float> VolumetricFogDimmer { get; private set; }

    public static ConfigEntry<float> VolumetricFogAnisotropy { get; private set; }

    public static ConfigEntry<float> AmbientProbeDimmer { get; private set; }

    public static ConfigEntry<bool> EnableGodRays { get; private set; }

    public static ConfigEntry<float> GodRaysIntensity { get; private set; }

    public static ConfigEntry<float> GodRaysAnisotropy { get; private set; }

    public static ConfigEntry<bool> EnableWetSurfaces { get; private set; }

    public static ConfigEntry<float> WetSurfaceMinSmoothness { get; private set; }

    public static ConfigEntry<float> WetSurfaceRayLengthMultiplier { get; private set; }

    public static ConfigEntry<bool> EnableWeatherLighting { get; private set; }

    /// <summary>
    /// The six weather offsets from here to EclipsedExposureOffset share one range, -2 to 2, and
    /// every one defaults to a negative value.
    /// </summary>
    public static ConfigEntry<float> RainExposureOffset { get; private set; }

    public static ConfigEntry<float> StormExposureOffset { get; private set; }

    public static ConfigEntry<float> FoggyExposureOffset { get; private set; }

    public static ConfigEntry<float> DustExposureOffset { get; private set; }

    public static ConfigEntry<float> FloodedExposureOffset { get; private set; }

    public static ConfigEntry<float> EclipsedExposureOffset { get; private set; }

    /// <summary>
    /// Must be called once with the plugin's ConfigFile before any code reads a property here. Each
    /// assignment below stores the entry Bind returns. The order of the Bind calls does not affect
    /// the values. Subscribing to SettingChanged comes last, so values loaded during Init do not
    /// fire OnSettingChanged.
    /// </summary>
    public static void Init(ConfigFile config)
    {
        // Bind with a plain string description attaches no constraint, so a boolean entry like
        // this takes whatever true or false the file holds. If the key is missing, BepInEx adds it
        // with this default. If the key is present, the stored value wins, so changing a default
        // here only affects users whose file lacks the key.
        Debug = config.Bind(
            "Debug",
            "Debug",
            false,
            "Enables additional diagnostic log messages for the mod's lighting, atmosphere, and resolution systems. This is intended for troubleshooting and development rather than normal gameplay."
        );

        // Viewmodel

        HideHelmetVisor = config.Bind(
            "View",
            "HideHelmetVisor",
            true,
            "Completely removes the helmet visor mask border from the screen, providing a clear unobstructed view while keeping the rest of the helmet behavior unchanged."

        );

        // Image / Resolution

        BypassVanillaPosterization = config.Bind(
            "View",
            "BypassVanillaPosterization",
            true,
            "Disables the vanilla low-resolution posterization pass that can create visible pixelated speckles and rough color transitions on surfaces."
        );

        // The third entry in the View section, with HideHelmetVisor and
        // BypassVanillaPosterization. The section string decides where an entry is grouped in the
        // file, not the code comment above it. Renaming a section or key makes BepInEx treat it as
        // a new entry, and the user's old value is no longer read.
        FixUiColors = config.Bind(
            "View",
            "FixUiColors",
            true,
            "Prevents the UI camera from receiving the mod's post-processing effects so menus, HUD elements, and other interface colors remain clean and unaffected."
        );

        // A boolean in the Resolution section. Nothing in this class ties it to ResolutionScale:
        // both hold independent values, so any rule that one overrides the other lives in the code
        // that reads them.
        UseNativeResolution = config.Bind(
            "Resolution",
            "UseNativeResolution",
            true,
            "Renders the game directly at the display's native resolution without applying an additional internal resolution scale."
        );

        // Wrapping the text in ConfigDescription is what attaches the range; a bare string would
        // attach none. BepInEx clamps on load and on every set: a file value of 3.0 becomes 2.0,
        // 0.1 becomes 0.25, and the default 1.0 passes unchanged.
        ResolutionScale = config.Bind(
            "Resolution",
            "ResolutionScale",
            1.0f,
            new ConfigDescription(
                "Controls the internal rendering resolution when native resolution is disabled. Lower values improve performance, while higher values increase image detail at a higher GPU cost.",
                new AcceptableValueRange<float>(0.25f, 2.0f)
            )
        );

        // AcceptableValueList compares strings with case-sensitive equality. On a mismatch BepInEx
        // substitutes the first listed item. So a file value of "smaa" comes back as "None", which
        // turns anti-aliasing off instead of selecting SMAA. Keep the intended fallback first in
        // the list and keep the default "SMAA" in it.
        AntiAliasingType = config.Bind(
            "Resolution",
            "AntiAliasingType",
            "SMAA",
            new ConfigDescription(
                "Selects the anti-aliasing method used to reduce jagged edges. TAA provides temporal smoothing, SMAA preserves fine detail, FXAA is lightweight, and None disables anti-aliasing.",
                new AcceptableValueList<string>("None", "FXAA", "SMAA", "TAA")
            )
        );

        // All four TAA entries use the range 0 to 1, so a hand-written 1.4 becomes 1.0 and -0.2
        // becomes 0.0. They are bound whatever AntiAliasingType holds, so they keep their values
        // while another method is selected.
        TaaSharpening = config.Bind(
            "Resolution",
            "TaaSharpening",
            0.6f,
            new ConfigDescription(
                "Controls the sharpening applied by TAA to recover fine image detail after temporal filtering. Higher values produce a crisper image but can emphasize noise and edge artifacts.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Default 0.7, inside 0 to 1. Each TAA entry is clamped only against its own range, and no
        // entry constrains another.
        TaaMotionClamping = config.Bind(
            "Resolution",
            "TaaMotionClamping",
            0.7f,
            new ConfigDescription(
                "Controls how aggressively TAA limits historical data when objects or the camera move. Higher values can reduce ghosting, while lower values allow more temporal information to accumulate.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Default 0.3. The range is inclusive at both ends, so 0.0 and 1.0 are both stored as
        // written.
        TaaAntiFlicker = config.Bind(
            "Resolution",
            "TaaAntiFlicker",
            0.3f,
            new ConfigDescription(
                "Controls TAA's ability to suppress shimmering and flickering in fine geometry and high-frequency details. Higher values reduce flicker but can make the image slightly softer.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Default 0.55. This entry is stored under its own key, separate from TaaSharpening, even
        // though both describe sharpening.
        TaaHistorySharpening = config.Bind(
            "Resolution",
            "TaaHistorySharpening",
            0.55f,
            new ConfigDescription(
                "Controls additional sharpening applied to the accumulated TAA history. Higher values preserve more apparent detail but may make temporal artifacts more visible.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Upscaling

        Upscaler = config.Bind(
            "Upscaling",
            "Mode",
            UpscalerMode.Off,  
            "Selects the temporal upscaling technology used to reconstruct the final image. Off disables temporal upscaling, while supported XeSS and FSR2 modes reconstruct a higher-resolution image from a lower internal resolution."
        );

        // The default is written as Configuration.UpscalerQuality.Balanced because, inside this
        // class, the bare name resolves to the property being assigned, a ConfigEntry, not to the
        // enum. Going through the Configuration namespace reaches the enum type. The stored key is
        // "Quality", so renaming the property keeps users' values, but renaming the key would not.
        UpscalerQuality = config.Bind(
            "Upscaling",
            "Quality",
            Configuration.UpscalerQuality.Balanced,
            "Controls the internal rendering resolution used by the selected upscaler. Higher quality modes preserve more detail, while lower quality modes reduce GPU workload and increase performance."
        );

        // Key "Sharpness" in the Upscaling section. The range 0 to 1 clamps, so 1.5 in the file
        // reads back as 1.0. The value the description names for no sharpening, 0, lies inside the
        // range.
        UpscalerSharpness = config.Bind(
            "Upscaling",
            "Sharpness",
            0.2f,
            new ConfigDescription(
                "Controls FSR2 RCAS sharpening applied after upscaling. A value of 0 disables sharpening. Higher values produce a crisper image but can create visible halos around strong contrast edges.",
                new AcceptableValueRange<float>(0f, 1f)
            )
        );

        // The key omits the Upscaler prefix that the property name carries, because the section
        // already supplies it. The entry has no constraint beyond being a boolean.
        UpscalerResetHistoryOnResolutionChange = config.Bind(
            "Upscaling",
            "ResetHistoryOnResolutionChange",
            true,
            "Clears the temporal upscaling history whenever the render resolution changes. This prevents old frames from being blended with the new resolution."
        );

        // A plain boolean with default true. It is stored independently of Mode, so changing Mode
        // keeps this value.
        UpscalerRequireNativeSupport = config.Bind(
            "Upscaling",
            "RequireNativeSupport",
            true,
            "Disables the selected upscaler when the active graphics API or GPU does not provide the required native support instead of attempting to use an unsupported path."
        );

        // Key "Debug" again, but in the "Upscaling" section. It is therefore a separate entry from
        // the top-level Debug toggle, and the two can be set independently.
        UpscalerDebug = config.Bind(
            "Upscaling",
            "Debug",
            false,
            "Enables additional diagnostic information for the temporal upscaling system. This is intended for troubleshooting and development rather than normal gameplay."
        );

        // Lighting

        EnableGlobalIllumination = config.Bind(
            "Lighting",
            "EnableGlobalIllumination",
            true,
            "Enables screen-space global illumination to simulate indirect light bouncing between nearby surfaces and improve the overall depth and brightness of indoor scenes."
        );

        // Range 0 to 3 with default 1.0, so a typed 5.0 is clamped to 3.0. The lower bound of 0
        // means the stored multiplier is never negative.
        IndirectDiffuseMultiplier = config.Bind(
            "Lighting",
            "IndirectDiffuseMultiplier",
            1.0f,
            new ConfigDescription(
                "Controls the intensity of diffuse indirect lighting produced by global illumination. Higher values make bounced light more noticeable and can brighten areas that receive little direct light.",
                new AcceptableValueRange<float>(0.0f, 3.0f)
            )
        );

        // An integer range from 0 to 4 inclusive. A file value of 6 becomes 4, -1 becomes 0, and 0
        // itself is kept.
        GIBounceCount = config.Bind(
            "Lighting",
            "GIBounceCount",
            2,
            new ConfigDescription(
                "Controls the approximate number of indirect light bounces used by screen-space global illumination. More bounces can produce richer indirect lighting but require additional GPU work.",
                new AcceptableValueRange<int>(0, 4)
            )
        );
        // Same range and default as IndirectDiffuseMultiplier, but stored under its own key, so
        // the two can differ.
        FlashlightBounceMultiplier = config.Bind(
            "Lighting",
            "FlashlightBounceMultiplier",
            1.0f,
            new ConfigDescription(
                "Controls how strongly the flashlight contributes to indirect bounce lighting. Higher values make surfaces around the flashlight beam receive more reflected fill light.",
                new AcceptableValueRange<float>(0.0f, 3.0f)
            )
        );

        // A boolean in the Lighting section. The three AO values that follow are bound whether
        // this is true or false, and they keep their values when it is toggled.
        EnableAmbientOcclusion = config.Bind(
            "Lighting",
            "EnableAmbientOcclusion",
            true,
            "Enables screen-space ambient occlusion to add small-scale contact darkening around corners, intersections, and areas where surfaces are close together."
        );

        // Range 0 to 2, so the strength can reach twice the default-free unit value of 1. The
        // default 0.6 is under a third of the maximum.
        AOIntensity = config.Bind(
            "Lighting",
            "AOIntensity",
            0.6f,
            new ConfigDescription(
                "Controls the overall strength of ambient occlusion. Higher values create deeper contact shadows around nearby surfaces, while lower values produce a subtler effect.",
                new AcceptableValueRange<float>(0.0f, 2.0f)
            )
        );

        // Range 0 to 1 with default 0.35; 1.2 in the file becomes 1.0.
        AODirectLightingStrength = config.Bind(
            "Lighting",
            "AODirectLightingStrength",
            0.35f,
            new ConfigDescription(
                "Controls how much ambient occlusion affects surfaces that are directly illuminated. Higher values make AO remain visible under stronger lighting instead of being limited mainly to dark areas.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 5 with default 1.0. The lower bound allows a radius of exactly 0.
        AORadius = config.Bind(
            "Lighting",
            "AORadius",
            1.0f,
            new ConfigDescription(
                "Controls the world-space radius used to detect nearby geometry for ambient occlusion. Larger values affect a wider area but can produce broader and less localized darkening.",
                new AcceptableValueRange<float>(0.0f, 5.0f)
            )
        );

        // A boolean in Lighting with default true. The three entries after it are bound regardless
        // of its value.
        EnableContactShadows = config.Bind(
            "Lighting",
            "EnableContactShadows",
            true,
            "Enables screen-space contact shadows that add short, detailed shadows where objects and surfaces meet, improving the definition of small-scale lighting interactions."
        );

        // Range 0 to 1, so an opacity above 1 such as 1.3 is stored as 1.0.
        ContactShadowOpacity = config.Bind(
            "Lighting",
            "ContactShadowOpacity",
            0.5f,
            new ConfigDescription(
                "Controls the darkness of screen-space contact shadows. Higher values make contact areas more pronounced, while lower values keep the effect subtle.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 50 with default 24. This entry and ContactShadowFadeDistance are each clamped
        // only against their own range, so a maximum of 10 with a fade of 20 is accepted as
        // written. With the defaults, the fade, 6, is a quarter of the maximum, 24.
        ContactShadowMaxDistance = config.Bind(
            "Lighting",
            "ContactShadowMaxDistance",
            24.0f,
            new ConfigDescription(
                "Sets the maximum distance over which contact shadows can be traced from their light source. Larger values cover more space but increase the amount of screen-space shadow processing.",
                new AcceptableValueRange<float>(0.0f, 50.0f)
            )
        );

        // Range 0 to 25 with default 6. Its upper bound is half of ContactShadowMaxDistance's
        // upper bound of 50.
        ContactShadowFadeDistance = config.Bind(
            "Lighting",
            "ContactShadowFadeDistance",
            6.0f,
            new ConfigDescription(
                "Controls the distance over which contact shadows gradually fade out near their maximum range. Larger values create a smoother and less noticeable transition.",
                new AcceptableValueRange<float>(0.0f, 25.0f)
            )
        );

        // A boolean in Lighting. ShadowDistance and ShadowSampleCount are bound whether this is
        // enabled or not.
        EnableDynamicShadowTuning = config.Bind(
            "Lighting",
            "EnableDynamicShadowTuning",
            true,
            "Automatically adjusts the existing HDRP light shadow settings used by upgraded lights to provide more consistent local shadow quality."
        );

        // Range 0 to 100 with default 18; 150 in the file is clamped to 100.
        ShadowDistance = config.Bind(
            "Lighting",
            "ShadowDistance",
            18.0f,
            new ConfigDescription(
                "Controls the maximum local distance at which upgraded lights are allowed to produce detailed shadows. Increasing this value extends shadow coverage but can increase rendering cost.",
                new AcceptableValueRange<float>(0.0f, 100.0f)
            )
        );

        // An integer range from 1 to 64, so zero samples cannot be stored: 0 becomes 1 and 100
        // becomes 64. The default is 16.
        ShadowSampleCount = config.Bind(
            "Lighting",
            "ShadowSampleCount",
            16,
            new ConfigDescription(
                "Controls the number of samples used for HDRP contact shadow calculations. Higher values can produce cleaner shadows with fewer artifacts but require more GPU processing.",
                new AcceptableValueRange<int>(1, 64)
            )
        );

        // The first list item, "Neutral", is both the default and the value BepInEx substitutes on
        // a mismatch. So "aces" in lowercase is read back as "Neutral", not "ACES".
        TonemapperType = config.Bind(
            "Color",
            "TonemapperType",
            "Neutral",
            new ConfigDescription(
                "Selects the tonemapping operator used to convert HDR lighting into the displayable image range. Neutral preserves a more direct response, while ACES provides a more film-like highlight and contrast response.",
                new AcceptableValueList<string>("Neutral", "ACES")
            )
        );

        // A symmetric range from -3 to 3 with a neutral default of 0.0, so a fresh file applies no
        // exposure shift from this entry.
        ExposureCompensation = config.Bind(
            "Color",
            "ExposureCompensation",
            0.0f,
            new ConfigDescription(
                "Applies a constant exposure adjustment to the final image. Positive values make the scene brighter, while negative values make it darker.",
                new AcceptableValueRange<float>(-3.0f, 3.0f)
            )
        );

        // Range -2 to 2 with default -0.2. It is stored in the Color section separately from
        // ExposureCompensation, so the two values are independent.
        FSR2ExposureCompensation = config.Bind(
            "Color",
            "FSR2ExposureCompensation",
            -0.2f,
            new ConfigDescription(
                "An additional exposure adjustment applied only while FSR2 is the active upscaler, compensating for a measured ~15% brighter exposure HDRP computes whenever FSR2's substitution is active compared to having no upscaler at all, at the same scene point. Only needed because of this specific interaction; leave at 0 if you don't use FSR2.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );
        

        // Range 0 to 20 with default 16, which is 80 percent of the maximum. Unlike most float
        // entries here, this range is not normalised to 0 to 1.
        ContrastAmount = config.Bind(
            "Color",
            "ContrastAmount",
            16.0f,
            new ConfigDescription(
                "Controls the overall contrast of the final image. Higher values increase separation between dark and bright areas, while lower values produce a flatter image.",
                new AcceptableValueRange<float>(0.0f, 20.0f)
            )
        );

        // Range 0 to 10 with default 3.0; a value of 12 is clamped to 10.
        SaturationAmount = config.Bind(
            "Color",
            "SaturationAmount",
            3.0f,
            new ConfigDescription(
                "Controls the intensity of colors in the final image. Higher values produce stronger colors, while lower values move the image closer to a neutral appearance.",
                new AcceptableValueRange<float>(0.0f, 10.0f)
            )
        );

        // A boolean in the Exposure section. The four AutoExposure values after it are bound
        // whether this is true or false.
        EnableAutoExposure = config.Bind(
            "Exposure",
            "EnableAutoExposure",
            true,
            "Enables limited HDRP automatic exposure adaptation so the image can gradually adjust between dark and bright environments instead of remaining at a fixed exposure."
        );

        // Range -5 to 0. Because AutoExposureLimitMax has range 0 to 5, clamping keeps Min at or
        // below Max for any pair of file values. For example, Min 1.0 becomes 0.0 and Max -1.0
        // becomes 0.0, which leaves both at 0.
        AutoExposureLimitMin = config.Bind(
            "Exposure",
            "AutoExposureLimitMin",
            -3.0f,
            new ConfigDescription(
                "Sets the darkest exposure compensation that automatic exposure is allowed to reach. Lower values allow the system to darken the image further in very bright conditions.",
                new AcceptableValueRange<float>(-5.0f, 0.0f)
            )
        );

        // Range 0 to 5 with default 0.0. Together with the default Min of -3, a fresh file gives a
        // span from -3 to 0.
        AutoExposureLimitMax = config.Bind(
            "Exposure",
            "AutoExposureLimitMax",
            0.0f,
            new ConfigDescription(
                "Sets the brightest exposure compensation that automatic exposure is allowed to reach. Higher values allow the system to brighten darker environments more aggressively.",
                new AcceptableValueRange<float>(0.0f, 5.0f)
            )
        );

        // Range 0 to 10. Zero is allowed, and at the default of 3.0 this speed is over four times
        // the light-to-dark default of 0.7.
        AutoExposureDarkToLightSpeed = config.Bind(
            "Exposure",
            "AutoExposureDarkToLightSpeed",
            3.0f,
            new ConfigDescription(
                "Controls how quickly exposure adapts when moving from a dark environment into a brighter one. Higher values make the transition happen more quickly.",
                new AcceptableValueRange<float>(0.0f, 10.0f)
            )
        );

        // Range 0 to 10 with default 0.7. This entry is stored separately from
        // AutoExposureDarkToLightSpeed, so the two directions are tuned independently.
        AutoExposureLightToDarkSpeed = config.Bind(
            "Exposure",
            "AutoExposureLightToDarkSpeed",
            0.7f,
            new ConfigDescription(
                "Controls how quickly exposure adapts when moving from a bright environment into darkness. Higher values make the eyes adapt more quickly to the darker scene.",
                new AcceptableValueRange<float>(0.0f, 10.0f)
            )
        );

        // A boolean in the Effects section. Its intensity and threshold are bound whatever this
        // holds.
        EnableBloom = config.Bind(
            "Effects",
            "EnableBloom",
            true,
            "Adds a soft glow around very bright light sources and highlights to reproduce the light scattering effect commonly seen in real camera lenses."
        );

        // Range 0 to 2 with default 0.12; -0.5 in the file becomes 0.0.
        BloomIntensity = config.Bind(
            "Effects",
            "BloomIntensity",
            0.12f,
            new ConfigDescription(
                "Controls the strength of the bloom glow around bright areas. Higher values make bright lights spread more strongly into surrounding pixels.",
                new AcceptableValueRange<float>(0.0f, 2.0f)
            )
        );

        // Range 0 to 10 with default 4.5. A threshold of 0 is inside the range.
        BloomThreshold = config.Bind(
            "Effects",
            "BloomThreshold",
            4.5f,
            new ConfigDescription(
                "Sets the brightness level at which pixels begin contributing to bloom. Lower values make more of the image glow, while higher values restrict bloom to brighter highlights.",
                new AcceptableValueRange<float>(0.0f, 10.0f)
            )
        );

        // The only toggle in the Effects section that defaults to false. A fresh file therefore
        // stores vignette as off, while VignetteIntensity still gets its 0.18 default.
        EnableVignette = config.Bind(
            "Effects",
            "EnableVignette",
            false,
            "Adds gradual darkening toward the edges of the screen to create a subtle lens-like vignette effect."
        );

        // Range 0 to 1 with default 0.18.
        VignetteIntensity = config.Bind(
            "Effects",
            "VignetteIntensity",
            0.18f,
            new ConfigDescription(
                "Controls the strength of the screen-edge darkening produced by the vignette effect. Higher values make the edges noticeably darker.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // A boolean in Effects with default true.
        EnableFilmGrain = config.Bind(
            "Effects",
            "EnableFilmGrain",
            true,
            "Adds a subtle film-like grain pattern to the image to reduce an overly clean digital appearance and give the final image more texture."
        );

        // Range 0 to 1 with default 0.06; 2.0 in the file becomes 1.0.
        FilmGrainIntensity = config.Bind(
            "Effects",
            "FilmGrainIntensity",
            0.06f,
            new ConfigDescription(
                "Controls the overall strength of the film grain effect. Higher values make the grain more visible across the image.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 1 with default 0.8, stored under its own key, separate from
        // FilmGrainIntensity.
        FilmGrainResponse = config.Bind(
            "Effects",
            "FilmGrainResponse",
            0.8f,
            new ConfigDescription(
                "Controls how strongly film grain responds to image luminance. Higher values change the distribution of grain between darker and brighter parts of the image.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // A boolean in Effects with default true.
        EnableChromaticAberration = config.Bind(
            "Effects",
            "EnableChromaticAberration",
            true,
            "Adds subtle color separation near the edges of the image to simulate the optical imperfections of a real camera lens."
        );

        // A narrow range from 0 to 0.2, so 0.5 in the file is clamped to 0.2. The default 0.025 is
        // one eighth of the maximum.
        ChromaticAberrationIntensity = config.Bind(
            "Effects",
            "ChromaticAberrationIntensity",
            0.025f,
            new ConfigDescription(
                "Controls the strength of the color separation produced by chromatic aberration. Higher values make red, green, and blue channels diverge more noticeably near the screen edges.",
                new AcceptableValueRange<float>(0.0f, 0.2f)
            )
        );

        // A boolean in Effects with default true.
        EnableLensDistortion = config.Bind(
            "Effects",
            "EnableLensDistortion",
            true,
            "Applies subtle curvature to the image to simulate the optical distortion produced by a physical camera lens."
        );

        // A symmetric range from -0.5 to 0.5. The sign is part of the stored value, and the
        // default -0.035 is negative, so clamping keeps the direction: -0.9 becomes -0.5.
        LensDistortionIntensity = config.Bind(
            "Effects",
            "LensDistortionIntensity",
            -0.035f,
            new ConfigDescription(
                "Controls the amount and direction of lens distortion. Negative values produce barrel-style distortion, while positive values produce pincushion-style distortion.",
                new AcceptableValueRange<float>(-0.5f, 0.5f)
            )
        );

        // Range 1.0 to 1.2, so the stored scale is never below 1. A file value of 0.9 becomes 1.0,
        // and 1.5 becomes 1.2.
        LensDistortionScale = config.Bind(
            "Effects",
            "LensDistortionScale",
            1.02f,
            new ConfigDescription(
                "Controls the image scale used to compensate for the empty borders created by lens distortion. Higher values crop more of the outer image to keep the frame filled.",
                new AcceptableValueRange<float>(1.0f, 1.2f)
            )
        );

        // A boolean in the Reflections section. The SSR tuning entries after it are bound
        // regardless of this toggle.
        EnableScreenSpaceReflections = config.Bind(
            "Reflections",
            "EnableScreenSpaceReflections",
            true,
            "Enables screen-space reflections that use visible scene geometry to approximate reflections on smooth surfaces such as floors, walls, and other reflective materials."
        );

        // An integer range from 0 to 4 with default 2, the midpoint; 7 is clamped to 4.
        SSRQuality = config.Bind(
            "Reflections",
            "SSRQuality",
            2,
            new ConfigDescription(
                "Controls the quality level used by screen-space reflections. Higher values can produce more stable and detailed reflections but require additional GPU processing.",
                new AcceptableValueRange<int>(0, 4)
            )
        );

        // Range 0 to 1 with default 0.08.
        SSRDepthThickness = config.Bind(
            "Reflections",
            "SSRDepthThickness",
            0.08f,
            new ConfigDescription(
                "Controls the depth thickness used when determining whether reflected rays intersect scene geometry. Higher values can make reflections more tolerant of thin or imperfect geometry.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 1 with default 0.2.
        SSRScreenFadeDistance = config.Bind(
            "Reflections",
            "SSRScreenFadeDistance",
            0.2f,
            new ConfigDescription(
                "Controls how quickly reflections fade as their ray approaches the edge of the screen. Higher values make the transition begin farther from the edge and reduce abrupt reflection cutoffs.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 1 with default 0.75. Both ends are inclusive, so 1.0 is stored as written.
        SSRAccumulationFactor = config.Bind(
            "Reflections",
            "SSRAccumulationFactor",
            0.75f,
            new ConfigDescription(
                "Controls how much previous reflection information is accumulated over time. Higher values provide more stable reflections but can increase ghosting during movement.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 100 with default 32. WetSurfaceRayLengthMultiplier is a separate entry and
        // does not change the value stored here.
        SSRRayLength = config.Bind(
            "Reflections",
            "SSRRayLength",
            32.0f,
            new ConfigDescription(
                "Controls the maximum distance traced by screen-space reflection rays. Larger values allow reflections to reach farther surfaces but increase the amount of work required.",
                new AcceptableValueRange<float>(0.0f, 100.0f)
            )
        );

        // An integer range from 8 to 128, so very low step counts cannot be stored: 4 becomes 8,
        // and 200 becomes 128. The default is 64.
        SSRRayIterations = config.Bind(
            "Reflections",
            "SSRRayIterations",
            64,
            new ConfigDescription(
                "Controls the number of steps used when tracing screen-space reflection rays. More iterations improve intersection accuracy but increase GPU workload.",
                new AcceptableValueRange<int>(8, 128)
            )
        );

        // Range 0 to 1 with default 0.55. WetSurfaceMinSmoothness is a separate entry with a lower
        // default of 0.15, and nothing here links the two.
        SSRMinSmoothness = config.Bind(
            "Reflections",
            "SSRMinSmoothness",
            0.55f,
            new ConfigDescription(
                "Sets the minimum surface smoothness required for screen-space reflections to become visible. Lower values allow reflections on rougher materials, while higher values restrict them to smoother surfaces.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // A boolean in the Flashlight section with default true.
        SoftFlashlight = config.Bind(
            "Flashlight",
            "SoftFlashlight",
            true,
            "Smooths the flashlight's spot falloff so the transition between the illuminated area and surrounding darkness appears less harsh."
        );

        // A boolean in Flashlight. FlashlightFillIntensity is bound whether this is on or off.
        FlashlightFillLight = config.Bind(
            "Flashlight",
            "FlashlightFillLight",
            true,
            "Adds a subtle indirect fill light around the player while the flashlight is active, helping nearby surfaces remain visible outside the main beam."
        );

        // Range 0 to 3 with default 1.4; 4.0 in the file becomes 3.0.
        FlashlightFillIntensity = config.Bind(
            "Flashlight",
            "FlashlightFillIntensity",
            1.4f,
            new ConfigDescription(
                "Controls the base intensity of the flashlight's indirect fill light. Higher values brighten nearby surfaces outside the direct flashlight beam.",
                new AcceptableValueRange<float>(0.0f, 3.0f)
            )
        );

        // A boolean in Flashlight. The five volumetric values after it are bound regardless of it.
        EnableFlashlightVolumetric = config.Bind(
            "Flashlight",
            "EnableFlashlightVolumetric",
            true,
            "Creates a localized volumetric beam around the flashlight so the beam itself becomes visible when interacting with fog and airborne particles."
        );

        // Range 0 to 50 with default 14.
        FlashlightVolumetricRange = config.Bind(
            "Flashlight",
            "FlashlightVolumetricRange",
            14.0f,
            new ConfigDescription(
                "Controls how far the visible volumetric flashlight beam extends from the player. Larger values make the beam visible farther into the scene.",
                new AcceptableValueRange<float>(0.0f, 50.0f)
            )
        );

        // Range 0 to 10 with default 3.2.
        FlashlightVolumetricWidth = config.Bind(
            "Flashlight",
            "FlashlightVolumetricWidth",
            3.2f,
            new ConfigDescription(
                "Controls the apparent width of the volumetric flashlight beam. Higher values produce a wider visible cone around the light.",
                new AcceptableValueRange<float>(0.0f, 10.0f)
            )
        );

        // A narrow range from 0 to 0.2 with default 0.018, so 0.5 is clamped to 0.2.
        FlashlightVolumetricDensity = config.Bind(
            "Flashlight",
            "FlashlightVolumetricDensity",
            0.018f,
            new ConfigDescription(
                "Controls how strongly fog and airborne particles scatter light inside the volumetric flashlight beam. Higher values make the beam more visible and pronounced.",
                new AcceptableValueRange<float>(0.0f, 0.2f)
            )
        );

        // A range from -1 to 1, so negative values are valid. The default is 0.65, and a
        // hand-written 1.5 is clamped to 1.0.
        FlashlightVolumetricAnisotropy = config.Bind(
            "Flashlight",
            "FlashlightVolumetricAnisotropy",
            0.65f,
            new ConfigDescription(
                "Controls the directional scattering of light within the volumetric flashlight beam. Higher values make the scattered light more strongly favor the direction of the beam.",
                new AcceptableValueRange<float>(-1.0f, 1.0f)
            )
        );

        // Range 0 to 1 with default 0.8.
        FlashlightVolumetricFade = config.Bind(
            "Flashlight",
            "FlashlightVolumetricFade",
            0.8f,
            new ConfigDescription(
                "Controls how gradually the volumetric flashlight beam fades toward its boundaries and maximum range. Higher values produce a softer transition.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // A boolean in Flashlight. The four dust-mote values after it are bound whether this is on
        // or off.
        EnableFlashlightDustMotes = config.Bind(
            "Flashlight",
            "EnableFlashlightDustMotes",
            true,
            "Adds small drifting dust particles that catch the light inside the flashlight beam, similar to dust motes visible in a real light shaft."
        );

        // Range 0 to 80 with default 18; 0 is allowed.
        FlashlightDustMotesDensity = config.Bind(
            "Flashlight",
            "FlashlightDustMotesDensity",
            18.0f,
            new ConfigDescription(
                "Controls how many dust particles appear per second inside the flashlight beam. Higher values produce a denser, more visible effect.",
                new AcceptableValueRange<float>(0.0f, 80.0f)
            )
        );

        // The lower bound is 0.001, not zero, so a file value of 0 is raised to 0.001 and 0.1 is
        // lowered to 0.08. The default is 0.004.
        FlashlightDustMotesSize = config.Bind(
            "Flashlight",
            "FlashlightDustMotesSize",
            0.004f,
            new ConfigDescription(
                "Controls the visible size of each individual dust particle in the flashlight beam.",
                new AcceptableValueRange<float>(0.001f, 0.08f)
            )
        );

        // Range 0 to 1 with default 0.12.
        FlashlightDustMotesSpeed = config.Bind(
            "Flashlight",
            "FlashlightDustMotesSpeed",
            0.12f,
            new ConfigDescription(
                "Controls how quickly dust particles drift through the flashlight beam.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // Range 0 to 4 with default 1.0.
        FlashlightDustMotesBrightness = config.Bind(
            "Flashlight",
            "FlashlightDustMotesBrightness",
            1.0f,
            new ConfigDescription(
                "Controls how brightly dust particles catch the flashlight beam. Higher values make them stand out more strongly against the surroundings.",
                new AcceptableValueRange<float>(0.0f, 4.0f)
            )
        );

        // A boolean in the Lights section. The three flicker values after it are bound regardless
        // of it.
        EnableLightFlicker = config.Bind(
            "Lights",
            "EnableLightFlicker",
            true,
            "Applies subtle procedural flickering to powered facility lights, giving them small natural variations in brightness instead of remaining perfectly constant."
        );

        // Range 0 to 0.2 with default 0.035; 0.3 is clamped to 0.2.
        LightFlickerAmount = config.Bind(
            "Lights",
            "LightFlickerAmount",
            0.035f,
            new ConfigDescription(
                "Controls the main amplitude of procedural light flickering. Higher values create more noticeable brightness fluctuations in powered lights.",
                new AcceptableValueRange<float>(0.0f, 0.2f)
            )
        );

        // Range 0 to 5 with default 0.8.
        LightFlickerSpeed = config.Bind(
            "Lights",
            "LightFlickerSpeed",
            0.8f,
            new ConfigDescription(
                "Controls how quickly the main light flickering changes over time. Higher values produce faster brightness variations.",
                new AcceptableValueRange<float>(0.0f, 5.0f)
            )
        );

        // Range 0 to 0.1, half the upper bound of LightFlickerAmount. The default 0.012 is about a
        // third of that entry's default, 0.035.
        LightFlickerMicroAmount = config.Bind(
            "Lights",
            "LightFlickerMicroAmount",
            0.012f,
            new ConfigDescription(
                "Controls the strength of small rapid flicker variations layered on top of the main light movement. Higher values make the lights feel more electrically unstable.",
                new AcceptableValueRange<float>(0.0f, 0.1f)
            )
        );

        // A boolean in the Factory section with default true. NightVisionIntensity and
        // NightVisionRange are bound whatever it holds.
        TuneNightVision = config.Bind(
            "Factory",
            "TuneNightVision",
            true,
            "Adjusts the factory night vision lighting to provide more controlled illumination while preserving the intended dark atmosphere."
        );

        // The widest float range in this class, 0 to 300, with default 95; 400 in the file is
        // clamped to 300.
        NightVisionIntensity = config.Bind(
            "Factory",
            "NightVisionIntensity",
            95.0f,
            new ConfigDescription(
                "Controls the intensity of the factory night vision light. Higher values make areas affected by the night vision lighting substantially brighter.",
                new AcceptableValueRange<float>(0.0f, 300.0f)
            )
        );

        // Range 0 to 50 with default 12.
        NightVisionRange = config.Bind(
            "Factory",
            "NightVisionRange",
            12.0f,
            new ConfigDescription(
                "Controls the effective range of the factory night vision light. Larger values allow the light to illuminate a wider area.",
                new AcceptableValueRange<float>(0.0f, 50.0f)
            )
        );

        // Range 0 to 1 with default 0.05.
        VolumetricFogDimmer = config.Bind(
            "Fog",
            "VolumetricFogDimmer",
            0.05f,
            new ConfigDescription(
                "Controls how much dynamic lamp lighting contributes to the appearance of volumetric fog. Higher values make illuminated fog around lamps more visible.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // A range from -1 to 1 with default 0.6. It is stored separately from GodRaysAnisotropy,
        // which shares the Fog section.
        VolumetricFogAnisotropy = config.Bind(
            "Fog",
            "VolumetricFogAnisotropy",
            0.6f,
            new ConfigDescription(
                "Controls the directional scattering behavior of the global volumetric fog. Higher values make fog scatter more strongly in the direction of incoming light.",
                new AcceptableValueRange<float>(-1.0f, 1.0f)
            )
        );
        // Bound in the "Exposure" section even though it sits among the Fog entries here. Users
        // find it in the file under Exposure, and moving it to another section would make BepInEx
        // treat it as a new key.
        AmbientProbeDimmer = config.Bind(
            "Exposure",
            "AmbientProbeDimmer",
            0.05f,
            new ConfigDescription(
                "Controls how much the baked ambient/skybox lighting is allowed to fill in areas with no direct light source. Lower values make unlit rooms and corners appear properly dark instead of faintly lit as if a light source were nearby.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // A boolean in the Fog section. GodRaysIntensity and GodRaysAnisotropy are bound whatever
        // it holds.
        EnableGodRays = config.Bind(
            "Fog",
            "EnableGodRays",
            true,
            "Boosts volumetric scattering and shadow casting on directional and window-like lights so visible light shafts form when light passes through gaps and openings."
        );

        // Range 0 to 4 with default 2.0, the midpoint.
        GodRaysIntensity = config.Bind(
            "Fog",
            "GodRaysIntensity",
            2.0f,
            new ConfigDescription(
                "Controls how strongly sun, moon, and window lights scatter through volumetric fog to form visible light shafts.",
                new AcceptableValueRange<float>(0.0f, 4.0f)
            )
        );

        // A range from -1 to 1 with default 0.9, higher than VolumetricFogAnisotropy's default of
        // 0.6.
        GodRaysAnisotropy = config.Bind(
            "Fog",
            "GodRaysAnisotropy",
            0.9f,
            new ConfigDescription(
                "Controls how tightly volumetric fog scatters light toward the viewer when God Rays are enabled. Higher values produce more defined, visible light shafts.",
                new AcceptableValueRange<float>(-1.0f, 1.0f)
            )
        );

        // A boolean in the Reflections section, stored apart from the Weather section entries.
        EnableWetSurfaces = config.Bind(
            "Reflections",
            "EnableWetSurfaces",
            true,
            "Temporarily boosts screen-space reflections during rain, storms, and flooding so wet floors and surfaces appear noticeably more reflective."
        );

        // Range 0 to 1 with default 0.15.
        WetSurfaceMinSmoothness = config.Bind(
            "Reflections",
            "WetSurfaceMinSmoothness",
            0.15f,
            new ConfigDescription(
                "Sets the minimum surface smoothness required for reflections to appear while wet weather is active. Lower values let visibly rougher surfaces pick up reflections, similar to a wet, rain-slicked look.",
                new AcceptableValueRange<float>(0.0f, 1.0f)
            )
        );

        // The lower bound of 1.0 keeps the stored factor from ever being below 1: 0.5 in the file
        // becomes 1.0, and 4.0 becomes 3.0.
        WetSurfaceRayLengthMultiplier = config.Bind(
            "Reflections",
            "WetSurfaceRayLengthMultiplier",
            1.5f,
            new ConfigDescription(
                "Multiplies the screen-space reflection ray length while wet weather is active, letting wet surfaces reflect farther objects.",
                new AcceptableValueRange<float>(1.0f, 3.0f)
            )
        );

        // A boolean in the Weather section. The six exposure offsets after it are bound whether it
        // is on or off.
        EnableWeatherLighting = config.Bind(
            "Weather",
            "EnableWeatherLighting",
            true,
            "Adjusts global scene lighting according to the current weather condition, allowing rain, storms, fog, dust, flooding, and eclipses to affect overall exposure."
        );

        // Range -2 to 2 with default -0.05; -3 is clamped to -2.
        RainExposureOffset = config.Bind(
            "Weather",
            "RainExposureOffset",
            -0.05f,
            new ConfigDescription(
                "Controls the global exposure adjustment applied during rain. Negative values darken the scene, while positive values make the rainy environment brighter.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );

        // Range -2 to 2 with default -0.18.
        StormExposureOffset = config.Bind(
            "Weather",
            "StormExposureOffset",
            -0.18f,
            new ConfigDescription(
                "Controls the global exposure adjustment applied during storms. Negative values create a darker storm atmosphere, while positive values increase overall brightness.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );

        // Range -2 to 2 with default -0.12.
        FoggyExposureOffset = config.Bind(
            "Weather",
            "FoggyExposureOffset",
            -0.12f,
            new ConfigDescription(
                "Controls the global exposure adjustment applied during foggy weather. Negative values make foggy scenes darker, while positive values increase their overall brightness.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );

        // Range -2 to 2 with default -0.08.
        DustExposureOffset = config.Bind(
            "Weather",
            "DustExposureOffset",
            -0.08f,
            new ConfigDescription(
                "Controls the global exposure adjustment applied during dust clouds. Negative values darken the scene, while positive values compensate for the reduced brightness.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );

        // Range -2 to 2 with default -0.05, the same as RainExposureOffset, but under its own key.
        FloodedExposureOffset = config.Bind(
            "Weather",
            "FloodedExposureOffset",
            -0.05f,
            new ConfigDescription(
                "Controls the global exposure adjustment applied during flooding. Negative values make flooded environments darker, while positive values increase their overall exposure.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );

        // Range -2 to 2 with default -0.30, the largest darkening among the six weather offsets'
        // defaults.
        EclipsedExposureOffset = config.Bind(
            "Weather",
            "EclipsedExposureOffset",
            -0.30f,
            new ConfigDescription(
                "Controls the global exposure adjustment applied during eclipses. Negative values emphasize the darkness of an eclipse, while positive values reduce the overall darkening.",
                new AcceptableValueRange<float>(-2.0f, 2.0f)
            )
        );

        // Subscribed only after every Bind call, so values read from the file during Init trigger
        // no refresh. BepInEx raises this event only when an entry's clamped value actually
        // changes. For example, with ResolutionScale at 2.0, setting 5.0 clamps back to 2.0 and
        // fires nothing.
        config.SettingChanged += OnSettingChanged;
    }

    /// <summary>
    /// Ignores sender and the event arguments, so a change to any entry, even Debug, runs all four
    /// refreshes. The event is raised once per changed entry, so changing three settings runs the
    /// full sequence three times.
    /// </summary>
    private static void OnSettingChanged(object sender, SettingChangedEventArgs e)
    {
        // The four calls run synchronously, in this order, inside the event raise. Code that sets
        // an entry's Value does not get control back until all four have finished.
        LightingManager.RefreshAll();
        GodRaysManager.Apply();
        FacilityLightingPatch.RefreshAll();
        FlashlightPatch.RefreshAll();
    }
}
