// Stand-in for HDRP's per-light and per-camera data, local fog, custom pass volume and material helper.
namespace UnityEngine.Rendering.HighDefinition
{
    public sealed class BoolScalableSettingValue
    {
        public bool useOverride;
        public bool @override;
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        public BoolScalableSettingValue useContactShadow { get; } = new BoolScalableSettingValue();

        public float volumetricDimmer { get; set; } = 1f;

        public float shadowDimmer { get; set; } = 1f;

        public float shadowFadeDistance { get; set; } = 10000f;

        public float lightDimmer { get; set; } = 1f;
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode
        {
            None,
            FastApproximateAntialiasing,
            TemporalAntialiasing,
            SubpixelMorphologicalAntialiasing
        }

        public enum TAAQualityLevel
        {
            Medium = 1,
            High
        }

        public enum SMAAQualityLevel
        {
            Low,
            High = 2
        }

        public bool allowDynamicResolution;
        public AntialiasingMode antialiasing;
        public TAAQualityLevel TAAQuality = TAAQualityLevel.Medium;
        public float taaSharpenStrength = 0.5f;
        public float taaHistorySharpening = 0.35f;
        public float taaBaseBlendFactor = 0.875f;
        public float taaAntiFlicker = 0.5f;
        public SMAAQualityLevel SMAAQuality = SMAAQualityLevel.High;
        public LayerMask volumeLayerMask = 1;
    }

    public enum LocalVolumetricFogMaskMode
    {
        Texture
    }

    public enum LocalVolumetricFogBlendingMode
    {
        Additive = 1
    }

    public struct LocalVolumetricFogArtistParameters
    {
        public Color albedo;
        public float meanFreePath;
        public float anisotropy;
        public Vector3 size;
        public Vector3 positiveFade;
        public Vector3 negativeFade;
        public Texture volumeMask;
        public LocalVolumetricFogMaskMode maskMode;
        public LocalVolumetricFogBlendingMode blendingMode;
        public int priority;

        public LocalVolumetricFogArtistParameters(Color color, float _meanFreePath, float _anisotropy)
            : this()
        {
            albedo = color;
            meanFreePath = _meanFreePath;
            anisotropy = _anisotropy;
            size = Vector3.one;
        }
    }

    public class LocalVolumetricFog : MonoBehaviour
    {
        public LocalVolumetricFogArtistParameters parameters = new LocalVolumetricFogArtistParameters(Color.white, 10f, 0f);
    }

    /// <summary>
    /// Holds nothing here. HDRP's volume carries its list of custom passes, an injection point and
    /// whether it is global.
    /// </summary>
    public class CustomPassVolume : MonoBehaviour
    {
    }

    public static class HDMaterial
    {
        public static void SetSurfaceType(Material material, bool transparent)
        {
            material.SetFloat("_SurfaceType", transparent ? 1f : 0f);
        }

        // A material is valid for HDRP only when it uses one of HDRP's shaders.
        public static bool ValidateMaterial(Material material) => material.shader != null && material.shader.name.StartsWith("HDRP/");
    }
}
