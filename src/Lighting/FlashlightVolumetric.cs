/*
 * Adds a beam-shaped HDRP local volumetric fog volume under a flashlight item, so fog lights up
 * inside the flashlight's cone. Attach gives each item at most one volume, reusing one already
 * present among its children. Initialize then builds fog parameters from config values and a
 * generated 3D mask that widens with depth, and places the volume ahead of the item. Refresh
 * switches the volume on only when the caller, the config switch and the bulb all allow it, and
 * OnDestroy frees the mask texture.
 */
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Light = UnityEngine.Light;

namespace LethalGraphics.Lighting;

public sealed class FlashlightVolumetric : MonoBehaviour
{
    private const string VOLUME_NAME = "LethalLightning_FlashlightVolumetric";

    private LocalVolumetricFog _fog;
    private Texture3D _mask;
    private Light _light;

    public static FlashlightVolumetric Attach(FlashlightItem item)
    {
        if (item == null) return null;

        // Passing true includes inactive children; the volume is deactivated while the light is
        // off, so without it a second volume would be created on the next Attach.
        FlashlightVolumetric existing = item.GetComponentInChildren<FlashlightVolumetric>(true);
        if (existing != null) return existing;

        GameObject go = new GameObject(VOLUME_NAME);
        go.transform.SetParent(item.transform, false);
        FlashlightVolumetric instance = go.AddComponent<FlashlightVolumetric>();
        instance.Initialize(item);
        return instance;
    }

    private void Initialize(FlashlightItem item)
    {
        _light = item.flashlightBulb;
        _fog = gameObject.AddComponent<LocalVolumetricFog>();
        _mask = CreateBeamMask();

        // The second argument is the fog distance, the inverse of the configured density: density
        // 0.5 gives 2, any density above 1 gives 1, and zero or negative density is held at 0.001,
        // giving 1000. Without a bulb a warm white is used.
        LocalVolumetricFogArtistParameters parameters = new LocalVolumetricFogArtistParameters(
            _light != null ? _light.color : new Color(1.0f, 0.96f, 0.90f),
            Mathf.Max(1.0f, 1.0f / Mathf.Max(0.001f, ModConfig.FlashlightVolumetricDensity.Value)),
            ModConfig.FlashlightVolumetricAnisotropy.Value);

        // The box is width by width across and range deep along local Z, the bulb's facing
        // direction.
        parameters.size = new Vector3(ModConfig.FlashlightVolumetricWidth.Value, ModConfig.FlashlightVolumetricWidth.Value,
            ModConfig.FlashlightVolumetricRange.Value);
        parameters.positiveFade = new Vector3(ModConfig.FlashlightVolumetricFade.Value, ModConfig.FlashlightVolumetricFade.Value,
            ModConfig.FlashlightVolumetricFade.Value);
        parameters.negativeFade = new Vector3(ModConfig.FlashlightVolumetricFade.Value, ModConfig.FlashlightVolumetricFade.Value,
            ModConfig.FlashlightVolumetricFade.Value);
        parameters.volumeMask = _mask;
        parameters.maskMode = LocalVolumetricFogMaskMode.Texture;
        parameters.blendingMode = LocalVolumetricFogBlendingMode.Additive;
        parameters.priority = 100;
        _fog.parameters = parameters;

        // The volume is centred on its position, so shifting it forward by half the range puts its
        // near face at the item: range 10 centres it at z 5, spanning 0 to 10.
        transform.localPosition = new Vector3(0.0f, 0.0f, ModConfig.FlashlightVolumetricRange.Value * 0.5f);
        transform.localRotation = Quaternion.identity;
        // The volume starts visible only if the item is already switched on.
        gameObject.SetActive(item.isBeingUsed);
    }

    public void Refresh(bool enabled)
    {
        gameObject.SetActive(enabled && ModConfig.EnableFlashlightVolumetric.Value && _light != null && _light.enabled);
    }

    private Texture3D CreateBeamMask()
    {
        int size = 24;
        // No mipmaps, since the mask is applied without them.
        Texture3D tex = new Texture3D(size, size, size, TextureFormat.RGBA32, false);
        Color[] pixels = new Color[size * size * size];

        for (int z = 0; z < size; z++)
        {
            float depth = (z + 0.5f) / size;
            // Radius grows with depth: the first slice has depth 0.5/24, about 0.021, radius about
            // 0.128; the last has depth about 0.979, radius about 0.492.
            float radius = Mathf.Lerp(0.12f, 0.5f, depth);
            float falloff = Mathf.SmoothStep(1.0f, 0.35f, depth);
            for (int y = 0; y < size; y++)
            {
                // Texel centres map to -1..1 across the slice, so a radius of 0.5 fills half of
                // the width.
                float fy = ((y + 0.5f) / size - 0.5f) * 2.0f;
                for (int x = 0; x < size; x++)
                {
                    float fx = ((x + 0.5f) / size - 0.5f) * 2.0f;
                    float radial = Mathf.Sqrt(fx * fx + fy * fy);
                    // Alpha is full inside 65% of the radius and ramps to zero at the radius: for
                    // radius 0.5, solid up to 0.325 and empty from 0.5.
                    float edge = Mathf.Clamp01((radius - radial) / Mathf.Max(0.001f, radius * 0.35f));
                    float alpha = Mathf.SmoothStep(0.0f, 1.0f, edge);
                    alpha *= falloff;
                    // X varies fastest, then Y, then Z, the layout SetPixels expects for a 3D
                    // texture.
                    int index = x + y * size + z * size * size;
                    pixels[index] = new Color(1.0f, 1.0f, 1.0f, alpha);
                }
            }
        }

        tex.SetPixels(pixels);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Trilinear;
        // Uploads without mipmaps and makes the texture non-readable, dropping its CPU copy.
        tex.Apply(false, true);
        return tex;
    }

    private void OnDestroy()
    {
        // A texture created in code is not freed with its GameObject, so it is destroyed here.
        if (_mask != null) Destroy(_mask);
    }
}
