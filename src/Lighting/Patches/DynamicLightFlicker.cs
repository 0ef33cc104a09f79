/*
 * Makes one light flicker by scaling its intensity around a base value with two Perlin noise
 * layers every frame. Initialize must run first with a non-null light; until then Update does
 * nothing.
 */
using UnityEngine;
using LethalGraphics.Configuration;

namespace LethalGraphics.Lighting.Patches;

public sealed class DynamicLightFlicker : MonoBehaviour
{
    private Light _light;
    private float _baseIntensity;
    private float _lastAppliedIntensity;
    private float _seed;
    private bool _initialized;

    public void Initialize(Light light)
    {
        _light = light;
        if (_light == null) return;
        _baseIntensity = _light.intensity;
        _lastAppliedIntensity = _light.intensity;
        // A random seed per instance keeps separate lights from flickering in step.
        _seed = Random.value * 1000.0f;
        _initialized = true;
    }

    private void Update()
    {
        if (!_initialized || _light == null) return;
        if (!_light.enabled) return;

        // A change larger than max(0.2, a quarter of the base) since the last write is treated as
        // outside code setting the light, and becomes the new base: base 4 gives a threshold of 1.
        if (Mathf.Abs(_light.intensity - _lastAppliedIntensity) > Mathf.Max(0.2f, _baseIntensity * 0.25f))
        {
            _baseIntensity = _light.intensity;
        }

        float t = Time.time * ModConfig.LightFlickerSpeed.Value + _seed;
        float noise = Mathf.PerlinNoise(t, _seed) * 2.0f - 1.0f;
        // A second, faster layer at 7.5 times the rate adds fine jitter to the slow swing; both
        // are remapped to about -1..1.
        float micro = Mathf.PerlinNoise(t * 7.5f, _seed + 31.7f) * 2.0f - 1.0f;
        float intensityMultiplier = 1.0f + noise * ModConfig.LightFlickerAmount.Value + micro * ModConfig.LightFlickerMicroAmount.Value;

        // Large flicker amounts could push the multiplier negative, so intensity is held at zero
        // or above.
        float finalIntensity = Mathf.Max(0.0f, _baseIntensity * intensityMultiplier);
        _light.intensity = finalIntensity;
        _lastAppliedIntensity = finalIntensity;
    }
}
