// Stand-in for Unity's light, camera, mesh, material and shader.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum LightType
    {
        Spot,
        Directional,
        Point
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public enum CameraType
    {
        Game = 1
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public Color color { get; set; } = Color.white;

        public LightShadows shadows { get; set; }

        public float spotAngle { get; set; } = 30f;

        public float innerSpotAngle { get; set; } = 21.8f;
    }

    public sealed class Camera : Behaviour
    {
        public CameraType cameraType { get; set; } = CameraType.Game;

        public RenderTexture targetTexture { get; set; }

        public float aspect { get; set; }

        public bool allowHDR { get; set; } = true;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public float fieldOfView { get; set; } = 60f;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public int vertexCount => _vertices.Length;

        public void SetVertices(Vector3[] inVertices)
        {
            _vertices = (Vector3[])inVertices.Clone();
        }

        /// <summary>
        /// Indices are checked but not kept here. Unity's mesh stores them as the submesh's
        /// triangles.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (triangles.Length % 3 != 0 || triangles.Any(i => i < 0 || i >= _vertices.Length))
            {
                throw new ArgumentException("Mesh.SetTriangles: indices must form triangles of existing vertices.");
            }
        }

        // Normals and bounds are the renderer's concern, which is not rebuilt here.
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public sealed class Shader : Object
    {
        // The shaders the HDRP package ships that the plug-in looks up.
        private static readonly string[] _known = { "HDRP/Lit" };

        /// <summary>
        /// Only "HDRP/Lit" is found here, as a new object on each call. Unity's Shader.Find returns
        /// any loaded shader, giving the same object each time.
        /// </summary>
        public static Shader Find(string name) => _known.Contains(name) ? new Shader { name = name } : null;
    }

    public sealed class Material : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, object> _properties = new System.Collections.Generic.Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }

        public void SetColor(string name, Color value) => _properties[name] = value;

        public void SetFloat(string name, float value) => _properties[name] = value;
    }
}
