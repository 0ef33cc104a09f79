// Stand-in for Unity's textures and render textures.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum FilterMode
    {
        Bilinear = 1,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Clamp = 1
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        // Pixel data as floats, four channels a pixel; null until something writes it.
        internal float[] data;

        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; }

        public TextureWrapMode wrapMode { get; set; }

        public virtual IntPtr GetNativeTexturePtr() => new IntPtr(GetInstanceID());
    }

    public sealed class Texture3D : Texture
    {
        private bool _readable = true;

        /// <summary>
        /// The texture format and mip-chain arguments are ignored in this stub; Unity builds the
        /// texture from them.
        /// </summary>
        public Texture3D(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public int depth { get; }

        /// <summary>
        /// Only the checks run and the colors are never stored, unlike Unity, which keeps them for
        /// Apply to upload.
        /// </summary>
        public void SetPixels(Color[] colors)
        {
            if (!_readable || colors.Length != width * height * depth)
            {
                throw new ArgumentException("Texture3D.SetPixels: texture is not readable or the array size is wrong.");
            }
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            _readable = !makeNoLongerReadable;
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, GraphicsFormat depthStencilFormat)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = colorFormat;
            this.depthStencilFormat = depthStencilFormat;
            msaaSamples = 1;
            enableRandomWrite = false;
        }

        public int width { get; set; }

        public int height { get; set; }

        public int msaaSamples { get; set; }

        public bool enableRandomWrite { get; set; }

        public GraphicsFormat graphicsFormat { get; set; }

        public GraphicsFormat depthStencilFormat { get; set; }
    }

    public sealed class RenderTexture : Texture
    {
        private RenderTextureDescriptor _descriptor;
        private bool _created;

        public RenderTexture(RenderTextureDescriptor desc)
        {
            _descriptor = desc;
        }

        public RenderTexture(int width, int height, int depth)
            : this(new RenderTextureDescriptor(width, height, GraphicsFormat.R8G8B8A8_UNorm, depth > 0 ? GraphicsFormat.D24_UNorm_S8_UInt : GraphicsFormat.None))
        {
        }

        public RenderTextureDescriptor descriptor => _descriptor;

        public override int width
        {
            get => _descriptor.width;
            set => _descriptor.width = CheckResizable(value);
        }

        public override int height
        {
            get => _descriptor.height;
            set => _descriptor.height = CheckResizable(value);
        }

        public GraphicsFormat graphicsFormat => _descriptor.graphicsFormat;

        public GraphicsFormat depthStencilFormat => _descriptor.depthStencilFormat;

        public bool enableRandomWrite => _descriptor.enableRandomWrite;

        /// <summary>
        /// Always reports success here, while Unity's Create can return false when the texture
        /// cannot be made.
        /// </summary>
        public bool Create()
        {
            _created = true;
            return true;
        }

        public void Release()
        {
            _created = false;
            data = null;
        }

        public bool IsCreated() => _created;

        // The GPU resource exists only while created.
        public override IntPtr GetNativeTexturePtr() => _created ? base.GetNativeTexturePtr() : IntPtr.Zero;

        private int CheckResizable(int value)
        {
            if (_created)
            {
                throw new InvalidOperationException("Setting the size of a created RenderTexture is not supported.");
            }
            return value;
        }
    }
}
