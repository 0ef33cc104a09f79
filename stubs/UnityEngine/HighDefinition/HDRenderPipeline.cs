// Stand-in for HDRP's pipeline asset, pipeline and camera: one camera is rendered in HDRP's order, drawing nothing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Experimental.Rendering.RenderGraphModule;

namespace UnityEngine.Rendering.HighDefinition
{
    public struct GlobalDynamicResolutionSettings
    {
        public bool enabled;
        public DynamicResolutionType dynResType;
        public bool forceResolution;
        public DynamicResUpscaleFilter upsampleFilter;
        public float minPercentage;
        public float maxPercentage;
    }

    public struct RenderPipelineSettings
    {
        public GlobalDynamicResolutionSettings dynamicResolutionSettings;
    }

    public class HDRenderPipelineAsset : RenderPipelineAsset
    {
        public RenderPipelineSettings currentPlatformRenderPipelineSettings { get; set; } = new RenderPipelineSettings
        {
            dynamicResolutionSettings = new GlobalDynamicResolutionSettings
            {
                dynResType = DynamicResolutionType.Hardware,
                upsampleFilter = DynamicResUpscaleFilter.CatmullRom,
                minPercentage = 100f,
                maxPercentage = 100f
            }
        };

        protected internal override RenderPipeline CreatePipeline() => new HDRenderPipeline(this);
    }

    internal enum ResolutionGroup
    {
        BeforeDynamicResUpscale,
        AfterDynamicResUpscale
    }

    public struct PrepassOutput
    {
        public TextureHandle depthBuffer;
        public TextureHandle motionVectorsBuffer;
    }

    public sealed class HDCamera
    {
        /// <summary>
        /// Entries are never removed here. HDRP discards HDCameras whose camera is gone or no
        /// longer rendered.
        /// </summary>
        private static readonly Dictionary<Camera, HDCamera> _cameras = new Dictionary<Camera, HDCamera>();

        public Camera camera { get; }

        public int actualWidth { get; private set; }

        public int actualHeight { get; private set; }

        public Vector4 taaJitter;
        internal Rect finalViewport;
        internal bool resetPostProcessingHistory = true;
        internal ExposureTextures currentExposureTextures;
        private int _framesRendered;

        internal struct ExposureTextures
        {
            public RTHandle current;
        }

        /// <summary>
        /// Stand-in only: what RenderPostProcess returned for this camera's last frame.
        /// </summary>
        public TextureHandle postProcessOutput { get; internal set; }

        private HDCamera(Camera camera)
        {
            this.camera = camera;
            // A neutral exposure of 1, the value HDRP's exposure texture holds with no adaptation.
            RenderTexture exposure = new RenderTexture(new RenderTextureDescriptor(1, 1, GraphicsFormat.R32G32_SFloat, GraphicsFormat.None)) { name = "Exposure" };
            exposure.Create();
            exposure.data = new[] { 1f, 1f, 0f, 0f };
            currentExposureTextures.current = new RTHandle(exposure);
        }

        public static HDCamera GetOrCreate(Camera camera)
        {
            if (!_cameras.TryGetValue(camera, out HDCamera hdCamera))
            {
                hdCamera = new HDCamera(camera);
                _cameras.Add(camera, hdCamera);
            }
            return hdCamera;
        }

        internal void Update(HDRenderPipelineAsset asset)
        {
            int displayWidth = camera.targetTexture != null ? camera.targetTexture.width : Screen.width;
            int displayHeight = camera.targetTexture != null ? camera.targetTexture.height : Screen.height;
            finalViewport = new Rect(0f, 0f, displayWidth, displayHeight);
            // Set on the camera's first frame only, when there is no history yet.
            resetPostProcessingHistory = _framesRendered == 0;
            _framesRendered++;

            GlobalDynamicResolutionSettings settings = asset.currentPlatformRenderPipelineSettings.dynamicResolutionSettings;
            HDAdditionalCameraData data = camera.GetComponent<HDAdditionalCameraData>();
            float scale = settings.enabled && data != null && data.allowDynamicResolution
                ? DynamicResolutionHandler.instance.Update(settings.minPercentage, settings.maxPercentage)
                : 1f;
            actualWidth = Mathf.RoundToInt(displayWidth * scale);
            actualHeight = Mathf.RoundToInt(displayHeight * scale);

            // An eight-sample Halton (2, 3) sequence around the pixel centre.
            int index = Time.frameCount % 8 + 1;
            taaJitter = RequiresCameraJitter()
                ? new Vector4(Halton(index, 2) - 0.5f, Halton(index, 3) - 0.5f, 0f, 0f)
                : default;
        }

        // HDRP jitters the projection for temporal anti-aliasing only.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool RequiresCameraJitter()
        {
            HDAdditionalCameraData data = camera.GetComponent<HDAdditionalCameraData>();
            return data != null && data.antialiasing == HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing;
        }

        private static float Halton(int index, int radix)
        {
            float result = 0f;
            float fraction = 1f / radix;
            for (; index > 0; index /= radix, fraction /= radix)
            {
                result += index % radix * fraction;
            }
            return result;
        }
    }

    public class HDRenderPipeline : RenderPipeline
    {
        private readonly HDRenderPipelineAsset _asset;

        internal HDRenderPipeline(HDRenderPipelineAsset asset)
        {
            _asset = asset;
        }

        /// <summary>
        /// Stand-in only: the resolution group the passes recorded last are in.
        /// </summary>
        public string currentResolutionGroup { get; private set; }

        protected internal override void Render(ScriptableRenderContext context, Camera[] cameras)
        {
            foreach (Camera camera in cameras)
            {
                BeginCameraRendering(context, camera);

                HDCamera hdCamera = HDCamera.GetOrCreate(camera);
                hdCamera.Update(_asset);
                SetCurrentResolutionGroup(null, hdCamera, ResolutionGroup.BeforeDynamicResUpscale);

                // A new graph is made per camera and frame here. HDRP's pipeline keeps one render
                // graph and records every frame into it.
                RenderGraph renderGraph = new RenderGraph();
                TextureDesc colorDesc = new TextureDesc(hdCamera.actualWidth, hdCamera.actualHeight) { name = "CameraColor" };
                TextureDesc depthDesc = new TextureDesc(hdCamera.actualWidth, hdCamera.actualHeight) { depthBufferBits = DepthBits.Depth32, name = "CameraDepthStencil" };
                TextureDesc motionDesc = new TextureDesc(hdCamera.actualWidth, hdCamera.actualHeight) { colorFormat = GraphicsFormat.R16G16_SFloat, name = "Motion Vectors" };
                TextureHandle colorBuffer = renderGraph.CreateTexture(colorDesc);
                PrepassOutput prepassOutput = new PrepassOutput
                {
                    depthBuffer = renderGraph.CreateTexture(depthDesc),
                    motionVectorsBuffer = renderGraph.CreateTexture(motionDesc)
                };

                RenderTransparency(renderGraph, hdCamera, colorBuffer, TextureHandle.nullHandle, TextureHandle.nullHandle, TextureHandle.nullHandle,
                    TextureHandle.nullHandle, false, null, TextureHandle.nullHandle, prepassOutput.depthBuffer, prepassOutput.motionVectorsBuffer,
                    TextureHandle.nullHandle, default, TextureHandle.nullHandle, TextureHandle.nullHandle);
                hdCamera.postProcessOutput = RenderPostProcess(renderGraph, prepassOutput, colorBuffer, TextureHandle.nullHandle, TextureHandle.nullHandle,
                    TextureHandle.nullHandle, TextureHandle.nullHandle, default, hdCamera, TextureHandle.nullHandle, false);

                // Nothing is submitted to the context here. HDRP submits each frame's recorded
                // work through context.Submit.
                renderGraph.Execute();
            }
        }

        // Transparent objects are drawn into the colour buffer; there are none here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderTransparency(RenderGraph renderGraph, HDCamera hdCamera, TextureHandle colorBuffer, TextureHandle normalBuffer,
            TextureHandle vtFeedbackBuffer, TextureHandle currentColorPyramid, TextureHandle volumetricLighting, bool decalsEnabled,
            Texture skyTexture, TextureHandle rayCountTexture, TextureHandle depthStencilBuffer, TextureHandle motionVectorsBuffer,
            TextureHandle ssrLighting, CullingResults cullingResults, TextureHandle lightListBuffer, TextureHandle transparentPrepass)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TextureHandle RenderPostProcess(RenderGraph renderGraph, in PrepassOutput prepassOutput, TextureHandle inputColor,
            TextureHandle backBuffer, TextureHandle uiBuffer, TextureHandle afterPostProcessBuffer, TextureHandle opticalFogTransmittance,
            CullingResults cullResults, HDCamera hdCamera, TextureHandle sunOcclusionTexture, bool flipY)
        {
            return DoDLSSPasses(renderGraph, hdCamera, DynamicResolutionHandler.instance.upsamplerSchedule, inputColor,
                prepassOutput.depthBuffer, prepassOutput.motionVectorsBuffer);
        }

        // HDRP's own upscaler pass for this schedule; it leaves the colour as it is here.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TextureHandle DoDLSSPasses(RenderGraph renderGraph, HDCamera hdCamera, DynamicResolutionHandler.UpsamplerScheduleType upsamplerSchedule,
            TextureHandle source, TextureHandle depthBuffer, TextureHandle motionVectors)
        {
            return source;
        }

        private TextureHandle GetPostprocessUpsampledOutputHandle(HDCamera hdCamera, RenderGraph renderGraph, string name)
        {
            Rect viewport = hdCamera.finalViewport;
            return renderGraph.CreateTexture(new TextureDesc((int)viewport.width, (int)viewport.height) { enableRandomWrite = true, name = name });
        }

        private void SetCurrentResolutionGroup(RenderGraph renderGraph, HDCamera hdCamera, ResolutionGroup newResGroup)
        {
            currentResolutionGroup = newResGroup.ToString();
        }
    }
}
