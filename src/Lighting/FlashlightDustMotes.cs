/*
 * Adds a world-space particle system of small drifting octahedral motes around a flashlight's
 * bulb. Attach creates one host object per flashlight, or returns the one that already exists.
 * Initialize configures the particle modules from the mod configuration, and Refresh later shows
 * or hides the motes and picks up density changes. All instances share one mote mesh, while each
 * instance owns its own material and destroys it in OnDestroy.
 */
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Lighting
{
    /// <summary>
    /// Airborne dust motes in the flashlight beam.
    /// </summary>
    public sealed class FlashlightDustMotes : MonoBehaviour
    {
        private const string ROOT_NAME = "LethalLightning_FlashlightDustMotes";

        private ParticleSystem _particles;
        private Material _material;
        private Light _light;

        private static Mesh _dustMesh;

        public static FlashlightDustMotes Attach(FlashlightItem item)
        {
            if (item == null)
            {
                return null;
            }

            // The search includes inactive children, so repeated Attach calls do not stack a
            // second host while the motes are hidden.
            FlashlightDustMotes existing = item.GetComponentInChildren<FlashlightDustMotes>(true);
            if (existing != null)
            {
                return existing;
            }

            GameObject host = new GameObject(ROOT_NAME);
            // The host is parented to the bulb when it exists so the spawn sphere follows it.
            // Passing false to SetParent places the host at the parent's local origin.
            Transform parent = item.flashlightBulb != null ? item.flashlightBulb.transform : item.transform;
            host.transform.SetParent(parent, false);

            FlashlightDustMotes motes = host.AddComponent<FlashlightDustMotes>();
            motes.Initialize(item);
            return motes;
        }

        private void Initialize(FlashlightItem item)
        {
            _light = item.flashlightBulb;
            _material = CreateParticleMaterial();

            // Adding a ParticleSystem also adds its ParticleSystemRenderer, which GetComponent
            // fetches further down.
            _particles = gameObject.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule main = _particles.main;
            main.loop = true;
            // World simulation space leaves emitted motes where they are as the flashlight moves,
            // so the light passes through them instead of carrying them along.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 150;
            main.startLifetime = new ParticleSystem.MinMaxCurve(8.0f, 14.0f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.01f, 0.03f);
            float size = ModConfig.FlashlightDustMotesSize.Value;
            // Sizes range from 60% to 140% of the configured value. For example, 0.05 gives motes
            // between 0.03 and 0.07.
            main.startSize = new ParticleSystem.MinMaxCurve(size * 0.6f, size * 1.4f);
            main.startColor = Color.white;
            main.gravityModifier = 0.0f;

            ParticleSystem.EmissionModule emission = _particles.emission;
            emission.rateOverTime = ModConfig.FlashlightDustMotesDensity.Value;

            ParticleSystem.ShapeModule shape = _particles.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 3.0f;

            ParticleSystem.NoiseModule noise = _particles.noise;
            noise.enabled = true;
            // The configured speed is floored at 0.01 before scaling, so a setting of 0 still
            // gives a noise strength of 0.004.
            noise.strength = new ParticleSystem.MinMaxCurve(Mathf.Max(0.01f, ModConfig.FlashlightDustMotesSpeed.Value) * 0.4f);
            noise.frequency = 0.15f;
            noise.scrollSpeed = new ParticleSystem.MinMaxCurve(0.05f);

            ParticleSystemRenderer renderer = GetComponent<ParticleSystemRenderer>();
            renderer.material = _material;
            renderer.renderMode = ParticleSystemRenderMode.Mesh;
            renderer.mesh = GetOrCreateDustMesh();
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            // Only the item's in-use flag is checked here; the configuration toggle and the bulb
            // state take effect on the next Refresh.
            gameObject.SetActive(item.isBeingUsed);
        }

        private static Mesh GetOrCreateDustMesh()
        {
            if (_dustMesh != null)
            {
                return _dustMesh;
            }

            // Six vertices at ±0.5 on each axis form the corners of an octahedron.
            Vector3[] vertices =
            {
                new Vector3( 0.5f,  0f,  0f),
                new Vector3(-0.5f,  0f,  0f),
                new Vector3( 0f,  0.5f,  0f),
                new Vector3( 0f, -0.5f,  0f),
                new Vector3( 0f,  0f,  0.5f),
                new Vector3( 0f,  0f, -0.5f),
            };

            // The first row builds the four faces around the +Z vertex. The second row builds the
            // four around −Z with the first two indices swapped, so the mirrored half keeps the
            // same winding.
            int[] triangles =
            {
                0, 2, 4, 2, 1, 4, 1, 3, 4, 3, 0, 4,
                2, 0, 5, 1, 2, 5, 3, 1, 5, 0, 3, 5,
            };

            Mesh mesh = new Mesh();
            mesh.name = "LethalLightning_DustMoteMesh";
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            _dustMesh = mesh;
            return _dustMesh;
        }

        public void Refresh(bool enabled)
        {
            // The motes show only when the caller asks for them, the option is on, and the bulb
            // light exists and is enabled.
            bool shouldShow = enabled
                              && ModConfig.EnableFlashlightDustMotes.Value
                              && _light != null
                              && _light.enabled;

            gameObject.SetActive(shouldShow);

            if (_particles == null)
            {
                return;
            }

            ParticleSystem.EmissionModule emission = _particles.emission;
            // Re-reading the density lets configuration changes apply without recreating the
            // system.
            emission.rateOverTime = ModConfig.FlashlightDustMotesDensity.Value;
        }

        private static Material CreateParticleMaterial()
        {
            Shader shader = Shader.Find("HDRP/Lit");
            if (shader == null)
            {
                Plugin.Log.LogWarning("FlashlightDustMotes could not find the HDRP/Lit shader - dust motes will not render.");
                return null;
            }

            Material material = new Material(shader);
            material.name = "LethalLightning_DustMoteMaterial";
            HDMaterial.SetSurfaceType(material, false);
            HDMaterial.ValidateMaterial(material);
            // Brightness scales the tint with a floor of 0.1, so a setting of 0 still leaves a
            // tenth of the base colour.
            material.SetColor("_BaseColor", new Color(0.85f, 0.82f, 0.75f) * Mathf.Max(0.1f, ModConfig.FlashlightDustMotesBrightness.Value));
            material.SetFloat("_Metallic", 0.0f);
            material.SetFloat("_Smoothness", 0.15f);
            return material;
        }

        private void OnDestroy()
        {
            // Only the per-instance material is destroyed; the shared static mesh stays alive for
            // other flashlights.
            if (_material != null)
            {
                Object.Destroy(_material);
            }
        }
    }
}
