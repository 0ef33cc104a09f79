// Stand-in for HDRP's volume framework and the volume components the plug-in sets.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// No volume stack exists in this stub, so a Volume and its profile only hold their values and
    /// nothing blends them into rendering, unlike HDRP, where an enabled Volume registers with the
    /// volume manager.
    /// </summary>
    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile sharedProfile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides) where T : VolumeComponent, new()
        {
            if (components.Exists(c => c is T))
            {
                throw new System.InvalidOperationException($"Component already exists in the volume: {typeof(T).Name}");
            }
            T component = new T();
            component.SetAllOverridesTo(overrides);
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;

        /// <summary>
        /// Only public fields are scanned here, and parameters nested inside another parameter are
        /// not reached, unlike HDRP, which also gathers non-public VolumeParameter fields and
        /// recurses into nested ones.
        /// </summary>
        internal void SetAllOverridesTo(bool state)
        {
            foreach (FieldInfo field in GetType().GetFields())
            {
                if (field.GetValue(this) is VolumeParameter parameter)
                {
                    parameter.overrideState = state;
                }
            }
        }
    }

    public abstract class VolumeParameter
    {
        public bool overrideState;
    }

    public class VolumeParameter<T> : VolumeParameter
    {
        public VolumeParameter(T value)
        {
            this.value = value;
        }

        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum TonemappingMode
    {
        None,
        Neutral,
        ACES
    }

    public enum ExposureMode
    {
        Fixed,
        Automatic = 1
    }

    public sealed class GlobalIllumination : VolumeComponent
    {
        public VolumeParameter<bool> enable = new(false);
        public VolumeParameter<bool> fullResolutionSS = new(true);
        public VolumeParameter<float> depthBufferThickness = new(0.1f);
        public VolumeParameter<int> bounceCount = new(1);
    }

    public sealed class IndirectLightingController : VolumeComponent
    {
        public VolumeParameter<float> indirectDiffuseLightingMultiplier = new(1f);
    }

    public sealed class ScreenSpaceAmbientOcclusion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
        public VolumeParameter<float> directLightingStrength = new(0f);
        public VolumeParameter<float> radius = new(2f);
        public VolumeParameter<bool> temporalAccumulation = new(true);
        public VolumeParameter<float> ghostingReduction = new(0.5f);
    }

    public sealed class ContactShadows : VolumeComponent
    {
        public VolumeParameter<bool> enable = new(false);
        public VolumeParameter<float> opacity = new(1f);
        public VolumeParameter<float> maxDistance = new(50f);
        public VolumeParameter<float> fadeDistance = new(5f);
        public int sampleCount { get; set; } = 8;
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public VolumeParameter<TonemappingMode> mode = new(TonemappingMode.None);
    }

    public sealed class SplitToning : VolumeComponent
    {
        public VolumeParameter<Color> shadows = new(new Color(0.5f, 0.5f, 0.5f));
        public VolumeParameter<Color> highlights = new(new Color(0.5f, 0.5f, 0.5f));
        public VolumeParameter<float> balance = new(0f);
    }

    public sealed class Exposure : VolumeComponent
    {
        public VolumeParameter<ExposureMode> mode = new(ExposureMode.Fixed);
        public VolumeParameter<float> limitMin = new(-1f);
        public VolumeParameter<float> limitMax = new(14f);
        public VolumeParameter<float> adaptationSpeedDarkToLight = new(3f);
        public VolumeParameter<float> adaptationSpeedLightToDark = new(1f);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public VolumeParameter<float> postExposure = new(0f);
        public VolumeParameter<float> contrast = new(0f);
        public VolumeParameter<float> saturation = new(0f);
    }

    public sealed class Bloom : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
        public VolumeParameter<float> threshold = new(0f);
        public VolumeParameter<float> scatter = new(0.7f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
        public VolumeParameter<float> smoothness = new(0.2f);
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
        public VolumeParameter<float> response = new(0.8f);
    }

    public sealed class ChromaticAberration : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
        public int maxSamples { get; set; } = 6;
    }

    public sealed class LensDistortion : VolumeComponent
    {
        public VolumeParameter<float> intensity = new(0f);
        public VolumeParameter<float> scale = new(1f);
        public VolumeParameter<float> xMultiplier = new(1f);
        public VolumeParameter<float> yMultiplier = new(1f);
    }

    public sealed class ScreenSpaceReflection : VolumeComponent
    {
        public VolumeParameter<bool> enabled = new(true);
        public VolumeParameter<int> quality = new(1);
        public VolumeParameter<float> depthBufferThickness = new(0.01f);
        public VolumeParameter<float> screenFadeDistance = new(0.1f);
        public VolumeParameter<float> accumulationFactor = new(0.75f);
        public float rayLength { get; set; } = 50f;
        public int rayMaxIterations { get; set; } = 32;
        public float minSmoothness { get; set; } = 0.9f;
    }

    public sealed class Fog : VolumeComponent
    {
        public VolumeParameter<bool> enabled = new(false);
        public VolumeParameter<float> anisotropy = new(0f);
        public VolumeParameter<float> globalLightProbeDimmer = new(1f);
    }
}
