// Stand-in for HDRP's render graph: passes are recorded, then run in order with their command buffers.
using System;
using System.Collections.Generic;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine.Experimental.Rendering.RenderGraphModule
{
    public struct TextureHandle
    {
        private readonly RenderTexture _texture;

        internal TextureHandle(RenderTexture texture)
        {
            _texture = texture;
        }

        public static TextureHandle nullHandle => default;

        public bool IsValid() => _texture != null;

        public static implicit operator RenderTexture(TextureHandle handle) => handle._texture;
    }

    public struct TextureDesc
    {
        public TextureDesc(int width, int height)
        {
            this.width = width;
            this.height = height;
            colorFormat = GraphicsFormat.R16G16B16A16_SFloat;
            depthBufferBits = DepthBits.None;
            msaaSamples = MSAASamples.None;
            enableRandomWrite = false;
            clearBuffer = true;
            name = string.Empty;
        }

        public int width;
        public int height;
        public GraphicsFormat colorFormat;
        public DepthBits depthBufferBits;
        public MSAASamples msaaSamples;
        public bool enableRandomWrite;
        public bool clearBuffer;
        public string name;
    }

    public class RenderGraphContext
    {
        public CommandBuffer cmd { get; } = new CommandBuffer();
    }

    public delegate void RenderFunc<PassData>(PassData data, RenderGraphContext renderGraphContext) where PassData : class, new();

    public class RenderGraph
    {
        private readonly List<RenderGraphPass> _passes = new List<RenderGraphPass>();
        private readonly List<RenderTexture> _textures = new List<RenderTexture>();

        /// <summary>
        /// The texture is created at once and kept until Execute, unlike HDRP's render graph, which
        /// records only the description and allocates from a pool when a pass first uses it.
        /// </summary>
        public TextureHandle CreateTexture(in TextureDesc desc)
        {
            // Any depth size gets the same 32-bit depth-stencil format here, unlike the render
            // graph, which picks a 16-, 24- or 32-bit depth format to match depthBufferBits.
            GraphicsFormat depth = desc.depthBufferBits == DepthBits.None ? GraphicsFormat.None : GraphicsFormat.D32_SFloat_S8_UInt;
            RenderTextureDescriptor descriptor = new RenderTextureDescriptor(desc.width, desc.height, depth == GraphicsFormat.None ? desc.colorFormat : GraphicsFormat.None, depth)
            {
                msaaSamples = (int)desc.msaaSamples,
                enableRandomWrite = desc.enableRandomWrite
            };
            RenderTexture texture = new RenderTexture(descriptor) { name = desc.name };
            texture.Create();
            _textures.Add(texture);
            return new TextureHandle(texture);
        }

        public TextureDesc GetTextureDesc(TextureHandle texture)
        {
            RenderTexture rt = texture;
            return new TextureDesc(rt.width, rt.height)
            {
                colorFormat = rt.graphicsFormat,
                depthBufferBits = rt.depthStencilFormat == GraphicsFormat.None ? DepthBits.None : DepthBits.Depth32,
                msaaSamples = (MSAASamples)rt.descriptor.msaaSamples,
                enableRandomWrite = rt.enableRandomWrite,
                name = rt.name
            };
        }

        public RenderGraphBuilder AddRenderPass<PassData>(string passName, out PassData passData, ProfilingSampler sampler) where PassData : class, new()
        {
            passData = new PassData();
            RenderGraphPass pass = new RenderGraphPass(passData);
            _passes.Add(pass);
            return new RenderGraphBuilder(pass);
        }

        // Runs the recorded passes in order, then frees the graph's textures.
        internal void Execute()
        {
            foreach (RenderGraphPass pass in _passes)
            {
                RenderGraphContext context = new RenderGraphContext();
                pass.execute?.Invoke(context);
                context.cmd.Execute();
            }
            foreach (RenderTexture texture in _textures)
            {
                texture.Release();
            }
        }
    }

    internal sealed class RenderGraphPass
    {
        public RenderGraphPass(object data)
        {
            this.data = data;
        }

        public object data { get; }

        public Action<RenderGraphContext> execute;
    }

    public struct RenderGraphBuilder : IDisposable
    {
        private readonly RenderGraphPass _pass;

        internal RenderGraphBuilder(RenderGraphPass pass)
        {
            _pass = pass;
        }

        public TextureHandle ReadTexture(in TextureHandle input) => input;

        public TextureHandle WriteTexture(in TextureHandle input) => input;

        /// <summary>
        /// No render target is bound before the pass runs here, unlike the render graph, which sets
        /// the color buffer at this index before calling the render function.
        /// </summary>
        public TextureHandle UseColorBuffer(in TextureHandle input, int index) => input;

        // Passes are never culled here.
        public void AllowPassCulling(bool value)
        {
        }

        public void SetRenderFunc<PassData>(RenderFunc<PassData> renderFunc) where PassData : class, new()
        {
            PassData data = (PassData)_pass.data;
            _pass.execute = context => renderFunc(data, context);
        }

        public void Dispose()
        {
        }
    }
}
