/*
 * Inserts an FSR2 upscale pass into HDRP's render graph in place of HDRP's own upscale. Replace is
 * the entry point. It checks the camera and runtime, takes the render size from
 * actualWidth/actualHeight and the display size from the camera's internal final viewport, and
 * initializes FSR2Runtime. It then gets HDRP's upsampled output handle and adds a pass that cannot
 * be culled. That pass copies its inputs into long-lived private textures, queues reactive-mask
 * and upscale work through plugin events, and copies the result back. CaptureColorOpaqueOnly must
 * run earlier in the same graph for a reactive mask to be built. The HDRP exposure value arrives
 * through an asynchronous readback and so trails the current frame.
 */
using System;
using System.Reflection;
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Experimental.Rendering.RenderGraphModule;

namespace LethalGraphics.Upscaling.FSR2
{
    /// <summary>
    /// Replaces HDRP's upscale step with an FSR2 render-graph pass.
    ///   The pass copies color, depth and motion vectors into private textures, runs FSR2 on those copies,
    ///   and copies FSR2's result into the texture from HDRP's "GetPostprocessUpsampledOutputHandle",
    ///   which downstream post processing consumes.
    /// </summary>
    internal static class FSR2RenderBridge
    {
        /// <summary>
        /// Values gathered while the graph is built and read when the pass executes. The render
        /// func is static, so it sees only this object and the class's static fields.
        /// </summary>
        private sealed class PassData
        {
            public TextureHandle Color;
            public TextureHandle Depth;
            public TextureHandle MotionVectors;
            public TextureHandle Output;
            public int RenderWidth;
            public int RenderHeight;
            /// <summary>
            /// Display size, taken from the rounded width and height of HDCamera.finalViewport.
            /// </summary>
            public int DisplayWidth;
            public int DisplayHeight;
            public float CameraNear;
            public float CameraFar;
            /// <summary>
            /// In radians, converted from Unity's degree value when the pass is set up.
            /// </summary>
            public float CameraFov;
            /// <summary>
            /// Taken unchanged from HDCamera.taaJitter.
            /// </summary>
            public float JitterX;
            public float JitterY;
            public HDCamera HdCamera;
            public TextureHandle ColorOpaqueOnly;
            /// <summary>
            /// When false, ColorOpaqueOnly and Reactive hold null handles and the render func
            /// passes a null reactive texture to FSR2Runtime.Execute.
            /// </summary>
            public bool HasReactiveMask;
            public TextureHandle Reactive;
            public float DeltaTime;
            /// <summary>
            /// The most recent exposure readback result, which can be one or more frames older than
            /// the frame being rendered.
            /// </summary>
            public float PreExposure;
        }

        /// <summary>
        /// Event IDs passed with the native render event function to IssuePluginEvent: 1 follows
        /// FSR2Runtime.Execute and 2 follows FSR2Runtime.GenerateReactiveMask.
        /// </summary>
        private const int RenderEventDispatchUpscale = 1;
        private const int RenderEventGenerateReactiveMask = 2;

        /// <summary>
        /// Attached to the render pass so FSR2 work appears under one profiler label.
        /// </summary>
        private static readonly ProfilingSampler ProfilingSampler = new ProfilingSampler("FSR2");

        // Cached HDRP exposure value, refreshed asynchronously via AsyncGPUReadback each frame.
        // Initialized to 1.0 so FSR2 has a safe value before the first readback completes.
        private static float _cachedHdrpExposure = 1.0f;

        // Cached camera instance ID for which we've explicitly enabled HDRD.allowDynamicResolution.
        private static int _drsEnabledCameraInstanceId = int.MinValue;

        // Private staging textures. FSR2's underlying graphics call is asynchronous so we can't let HDRP's per-frame pooled textures free themselves while FSR2 is still using them.
        private static RenderTexture _privateColor;
        /// <summary>
        /// Each staging texture is kept across frames and recreated only when its source's size or
        /// format changes.
        /// </summary>
        private static RenderTexture _privateDepth;
        private static RenderTexture _privateMotion;
        private static RenderTexture _privateColorOpaqueOnly;
        private static RenderTexture _privateReactive;
        private static RenderTexture _privateOutput;

        // Set via CaptureColorOpaqueOnly before FSR2 runs.
        private static TextureHandle _capturedColorOpaqueOnly = TextureHandle.nullHandle;
        /// <summary>
        /// A handle belongs to the graph it was captured in, so Replace uses each capture once.
        /// </summary>
        private static bool _colorOpaqueOnlyCaptured;

        // Runtime reflection into HDRenderPipeline/ResolutionGroup.
        private static MethodInfo _getPostprocessUpsampledOutputHandle;
        /// <summary>
        /// Also set back to null on any later validation failure, which is what
        /// MarkAfterDynamicResUpscale checks.
        /// </summary>
        private static MethodInfo _setCurrentResolutionGroup;
        /// <summary>
        /// The boxed enum value, parsed at runtime from the type of SetCurrentResolutionGroup's
        /// third parameter.
        /// </summary>
        private static object _afterDynamicResUpscaleValue;
        /// <summary>
        /// Set before any lookup runs, so a failed lookup is never retried and its error is logged
        /// once.
        /// </summary>
        private static bool _pipelineReflectionInitialized;

        // HDCamera.finalViewport is internal with no public accessor. The pre-upsample value is HDCamera.actualWidth/actualHeight (render resolution), which we already have, so this viewport size is the display/output size.
        private static FieldInfo _finalViewportField;
        /// <summary>
        /// Guards the one-time finalViewport lookup. If the field is missing, Replace falls back to
        /// the input color on every frame.
        /// </summary>
        private static bool _finalViewportFieldInitialized;

        // HDCamera.resetPostProcessingHistory is an internal history reset flag.
        private static FieldInfo _resetPostProcessingHistoryField;
        /// <summary>
        /// Guards the one-time field lookup. If the field is missing, HDRP resets are simply never
        /// forwarded to FSR2.
        /// </summary>
        private static bool _resetFieldInitialized;

        // Exposure readback via HDCamera.currentExposureTextures
        private static bool _exposureReflectionInitialized;
        /// <summary>
        /// Result of the one-time validation of the exposure member chain. If false, readback is
        /// never requested and FSR2 keeps the 1.0 default.
        /// </summary>
        private static bool _exposureReflectionValid;
        /// <summary>
        /// True while an AsyncGPUReadback is in flight, so at most one request is outstanding at a
        /// time.
        /// </summary>
        private static bool _exposureReadbackPending;

        /// <summary>
        /// False when the config entry has not been bound yet, so logging stays off until
        /// configuration loads.
        /// </summary>
        private static bool DebugLogging
        {
            get
            {
                return ModConfig.UpscalerDebug != null && ModConfig.UpscalerDebug.Value;
            }
        }

        /// <summary>
        /// Returns a cached private copy target that matches the source's width, height, graphics
        /// format, depth-stencil format and requested random-write flag. If any of these differ,
        /// for example after a change from 1280x720 to 1920x1080, it releases the old texture and
        /// builds a new one from the source's descriptor. A null source returns null and leaves the
        /// cache untouched.
        /// </summary>
        private static RenderTexture GetOrCreatePrivate(
            ref RenderTexture cache,
            RenderTexture source,
            bool enableRandomWrite,
            string name)
        {
            if (source == null)
            {
                return null;
            }

            if (cache != null &&
                cache.width == source.width &&
                cache.height == source.height &&
                cache.graphicsFormat == source.graphicsFormat &&
                cache.depthStencilFormat == source.depthStencilFormat &&
                cache.enableRandomWrite == enableRandomWrite)
            {
                return cache;
            }

            // Frees the old GPU allocation before replacing it, so each size change does not leak
            // a texture.
            ReleasePrivate(ref cache);

            RenderTextureDescriptor desc = source.descriptor;
            desc.enableRandomWrite = enableRandomWrite;
            // The staging copy is always single-sampled, whatever the source's sample count.
            desc.msaaSamples = 1;
            cache = new RenderTexture(desc)
            {
                name = name
            };
            cache.Create();
            return cache;
        }

        /// <summary>
        /// Frees the GPU memory, destroys the object and clears the reference, so the next
        /// GetOrCreatePrivate allocates a new texture. A null reference is left as it is.
        /// </summary>
        private static void ReleasePrivate(ref RenderTexture texture)
        {
            if (texture == null)
            {
                return;
            }

            texture.Release();
            UnityEngine.Object.Destroy(texture);
            texture = null;
        }

        /// <summary>
        /// Records the opaque-only color for the next Replace call. Replace clears the flag whether
        /// or not it uses the handle, so a capture from an earlier graph is never read.
        /// </summary>
        public static void CaptureColorOpaqueOnly(TextureHandle colorOpaqueOnly)
        {
            _capturedColorOpaqueOnly = colorOpaqueOnly;
            _colorOpaqueOnlyCaptured = true;
        }

        /// <summary>
        /// Resolves the two HDRP methods and the AfterDynamicResUpscale enum value once. Later
        /// calls return the cached outcome, so any failure here disables the bridge for the rest of
        /// the session.
        /// </summary>
        private static bool EnsurePipelineReflection()
        {
            if (_pipelineReflectionInitialized)
            {
                return _getPostprocessUpsampledOutputHandle != null && _setCurrentResolutionGroup != null;
            }
            _pipelineReflectionInitialized = true;

            _getPostprocessUpsampledOutputHandle = typeof(HDRenderPipeline).GetMethod(
                "GetPostprocessUpsampledOutputHandle",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (_getPostprocessUpsampledOutputHandle == null)
            {
                Plugin.Log.LogError("FSR2 could not find HDRenderPipeline.GetPostprocessUpsampledOutputHandle via reflection.");
                return false;
            }

            _setCurrentResolutionGroup = typeof(HDRenderPipeline).GetMethod(
                "SetCurrentResolutionGroup",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (_setCurrentResolutionGroup == null)
            {
                Plugin.Log.LogError("FSR2 could not find HDRenderPipeline.SetCurrentResolutionGroup via reflection.");
                return false;
            }

            ParameterInfo[] parameters = _setCurrentResolutionGroup.GetParameters();
            // MarkAfterDynamicResUpscale invokes this method as (renderGraph, hdCamera, group), so
            // exactly three parameters are required, and the third one's type supplies the enum.
            if (parameters.Length != 3)
            {
                Plugin.Log.LogError($"FSR2 SetCurrentResolutionGroup has unexpected parameter count: {parameters.Length}.");
                _setCurrentResolutionGroup = null;
                return false;
            }
            Type resolutionGroupType = parameters[2].ParameterType;
            try
            {
                // Enum.Parse throws if the enum has no member with this name, and that failure is
                // handled below.
                _afterDynamicResUpscaleValue = Enum.Parse(resolutionGroupType, "AfterDynamicResUpscale");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 could not resolve ResolutionGroup.AfterDynamicResUpscale: {e}");
                _setCurrentResolutionGroup = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls HDRP's method with (hdCamera, renderGraph, "FSR2 Output"). It returns false when
        /// reflection is unavailable, when the call throws, when the result is not a TextureHandle,
        /// or when the handle is invalid.
        /// </summary>
        private static bool TryGetUpsampledOutputHandle(
            HDRenderPipeline pipeline,
            RenderGraph renderGraph,
            HDCamera hdCamera,
            out TextureHandle output)
        {
            output = TextureHandle.nullHandle;
            if (!EnsurePipelineReflection())
            {
                return false;
            }

            try
            {
                object result = _getPostprocessUpsampledOutputHandle.Invoke(pipeline, new object[] { hdCamera, renderGraph, "FSR2 Output" });
                if (result is TextureHandle h)
                {
                    output = h;
                    return output.IsValid();
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 GetPostprocessUpsampledOutputHandle failed: {e}");
            }

            return false;
        }

        /// <summary>
        /// Sets HDRP's current resolution group to AfterDynamicResUpscale once the FSR2 pass has
        /// been added. If reflection failed this does nothing, and exceptions are logged and
        /// swallowed.
        /// </summary>
        private static void MarkAfterDynamicResUpscale(HDRenderPipeline pipeline, RenderGraph renderGraph, HDCamera hdCamera)
        {
            if (_setCurrentResolutionGroup == null)
            {
                return;
            }
            try
            {
                _setCurrentResolutionGroup.Invoke(pipeline, new object[] { renderGraph, hdCamera, _afterDynamicResUpscaleValue });
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 SetCurrentResolutionGroup failed: {e}");
            }
        }

        /// <summary>
        /// Looks up the internal field once, logging once if it is absent. It returns false if the
        /// field is missing, the read throws, or the value is not a Rect.
        /// </summary>
        private static bool TryGetFinalViewport(HDCamera hdCamera, out Rect viewport)
        {
            viewport = default;
            if (!_finalViewportFieldInitialized)
            {
                _finalViewportField = typeof(HDCamera).GetField(
                    "finalViewport",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                _finalViewportFieldInitialized = true;
                if (_finalViewportField == null)
                {
                    Plugin.Log.LogError("FSR2 could not find HDCamera.finalViewport via reflection.");
                }
            }

            if (_finalViewportField == null)
            {
                return false;
            }

            try
            {
                object value = _finalViewportField.GetValue(hdCamera);
                if (value is Rect r)
                {
                    viewport = r;
                    return true;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 failed to read HDCamera.finalViewport: {e}");
            }

            return false;
        }

        /// <summary>
        /// Returns HDRP's per-camera history-reset flag. A missing field, a non-bool value or a
        /// failed read all return false, which means no reset.
        /// </summary>
        private static bool ReadHdrpResetSignal(HDCamera hdCamera)
        {
            if (!_resetFieldInitialized)
            {
                _resetPostProcessingHistoryField = typeof(HDCamera).GetField(
                    "resetPostProcessingHistory",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                _resetFieldInitialized = true;
                if (_resetPostProcessingHistoryField == null)
                {
                    Plugin.Log.LogWarning("FSR2 could not find HDCamera.resetPostProcessingHistory via reflection.");
                }
            }

            if (_resetPostProcessingHistoryField == null)
            {
                return false;
            }

            try
            {
                object value = _resetPostProcessingHistoryField.GetValue(hdCamera);
                if (value is bool flag)
                {
                    return flag;
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 failed to read resetPostProcessingHistory: {e}");
            }

            return false;
        }

        // Reflection lookup by name, fields first, then properties; HDRP renames/retypes these exposure members across versions.
        private static object GetMemberValue(object instance, string name)
        {
            if (instance == null) return null;
            Type t = instance.GetType();
            const BindingFlags f = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo fi = t.GetField(name, f);
            if (fi != null) return fi.GetValue(instance);
            PropertyInfo pi = t.GetProperty(name, f);
            if (pi != null) return pi.GetValue(instance);
            return null;
        }

        /// <summary>
        /// Checks the currentExposureTextures.current path once, against the first camera passed
        /// in. The result is cached for good, so one failure turns off exposure readback for every
        /// later camera.
        /// </summary>
        private static bool EnsureExposureReflection(HDCamera hdCamera)
        {
            if (_exposureReflectionInitialized)
            {
                return _exposureReflectionValid;
            }
            _exposureReflectionInitialized = true;

            // Walk: hdCamera.currentExposureTextures -> .current (RTHandle).
            object textureStore = GetMemberValue(hdCamera, "currentExposureTextures");
            if (textureStore == null)
            {
                Plugin.Log.LogWarning("FSR2 could not find HDCamera.currentExposureTextures via reflection - FSR2 will not receive HDRP's real exposure value.");
                return false;
            }

            object current = GetMemberValue(textureStore, "current");
            // The type test also rejects null, so a missing member and a wrong type are handled by
            // the same branch.
            if (!(current is RTHandle))
            {
                Plugin.Log.LogWarning("FSR2 could not find a valid 'current' RTHandle on HDCamera's exposure textures - FSR2 will not receive HDRP's real exposure value.");
                return false;
            }

            _exposureReflectionValid = true;
            return true;
        }

        /// <summary>
        /// Starts a readback of mip 0 of the camera's current exposure texture, unless one is
        /// already pending. It walks the member chain again on each call instead of keeping the
        /// RTHandle, so it reads whatever texture the camera holds at that moment.
        /// </summary>
        public static void RequestExposureReadback(HDCamera hdCamera)
        {
            if (_exposureReadbackPending)
            {
                return;
            }
            // Guard against a null HDCamera so exposure reflection isn't resolved (and permanently disabled) against a missing camera.
            if (hdCamera == null)
            {
                return;
            }
            if (!EnsureExposureReflection(hdCamera))
            {
                return;
            }

            object textureStore = GetMemberValue(hdCamera, "currentExposureTextures");
            if (!(GetMemberValue(textureStore, "current") is RTHandle current) || current == null)
            {
                return;
            }
            RenderTexture rt = current.rt;
            if (rt == null)
            {
                return;
            }
            // Set before the request is issued and cleared only in the callback. Until the
            // callback arrives, further calls return early.
            _exposureReadbackPending = true;
            AsyncGPUReadback.Request(rt, 0, OnExposureReadback);
        }

        /// <summary>
        /// Clears the pending flag first, so a failed or erroring readback still lets the next
        /// frame request again. Only the first float of the returned data is kept, and on an error
        /// the previous value stays.
        /// </summary>
        private static void OnExposureReadback(AsyncGPUReadbackRequest request)
        {
            _exposureReadbackPending = false;
            if (request.hasError)
            {
                return;
            }
            try
            {
                var data = request.GetData<float>();
                if (data.Length >= 1)
                {
                    _cachedHdrpExposure = data[0];
                }
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 exposure readback failed: {e}");
            }
        }

        /// <summary>
        /// Returns 1.0 until the first readback succeeds, and afterwards the latest value written
        /// by OnExposureReadback.
        /// </summary>
        public static float GetCachedHdrpExposure()
        {
            return _cachedHdrpExposure;
        }

        /// <summary>
        /// Turns on allowDynamicResolution once per camera. Only the last camera's instance ID is
        /// remembered, so switching between two cameras repeats the GetComponent lookup. A missing
        /// HDAdditionalCameraData records no ID, so the warning repeats every frame.
        /// </summary>
        private static void EnsureDynamicResolutionAllowed(Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            int instanceId = camera.GetInstanceID();
            if (_drsEnabledCameraInstanceId == instanceId)
            {
                return;
            }

            HDAdditionalCameraData hdrd = camera.GetComponent<HDAdditionalCameraData>();
            if (hdrd == null)
            {
                Plugin.Log.LogWarning($"FSR2 could not find HDAdditionalCameraData on '{camera.name}' to enable Dynamic Resolution.");
                return;
            }
            if (!hdrd.allowDynamicResolution)
            {
                // HDRP will not use DLSS/FSR2 unless HDRD.allowDynamicResolution is true.
                hdrd.allowDynamicResolution = true;
            }
            _drsEnabledCameraInstanceId = instanceId;
        }

        /// <summary>
        /// Every early exit and every exception returns the input color handle unchanged. Only a
        /// fully built FSR2 pass returns HDRP's upsampled output handle.
        /// </summary>
        public static TextureHandle Replace(
            RenderGraph renderGraph,
            HDCamera hdCamera,
            TextureHandle color,
            TextureHandle depthBuffer,
            TextureHandle motionVectors)
        {
            if (renderGraph == null)
            {
                return color;
            }

            if (hdCamera == null || hdCamera.camera == null)
            {
                return color;
            }

            // The camera named "UICamera" is matched by name and always skipped.
            if (hdCamera.camera.name == "UICamera")
            {
                return color;
            }

            if (!ExternalUpscalerManager.FSR2Requested)
            {
                return color;
            }

            if (!FSR2Runtime.Available)
            {
                return color;
            }

            // Runs before the handle checks, so the camera is set up for dynamic resolution even
            // on frames where FSR2 falls back.
            EnsureDynamicResolutionAllowed(hdCamera.camera);

            // Only color and depth are required. Missing motion vectors are allowed and give FSR2
            // a null motion texture.
            if (!color.IsValid() || !depthBuffer.IsValid())
            {
                Plugin.Log.LogWarning($"FSR2 source handles invalid: color={color.IsValid()}, depth={depthBuffer.IsValid()}, motionVectors={motionVectors.IsValid()}");
                return color;
            }

            try
            {
                HDRenderPipeline pipeline = RenderPipelineManager.currentPipeline as HDRenderPipeline;
                if (pipeline == null)
                {
                    Plugin.Log.LogWarning("FSR2 could not resolve the active HDRenderPipeline instance.");
                    return color;
                }

                // Render size is the camera's internal resolution, and display size comes from
                // finalViewport. For example, 1280x720 rendering with a 1920x1080 viewport
                // upscales by 1.5 on each axis.
                int renderWidth = hdCamera.actualWidth;
                int renderHeight = hdCamera.actualHeight;
                if (!TryGetFinalViewport(hdCamera, out Rect finalViewport))
                {
                    return color;
                }

                // Rounds to the nearest pixel, so a width of 1919.6 becomes 1920.
                int displayWidth = Mathf.RoundToInt(finalViewport.width);
                int displayHeight = Mathf.RoundToInt(finalViewport.height);
                if (renderWidth <= 0 || renderHeight <= 0 || displayWidth <= 0 || displayHeight <= 0)
                {
                    Plugin.Log.LogWarning($"FSR2 invalid dimensions: render={renderWidth}x{renderHeight}, display={displayWidth}x{displayHeight}");
                    return color;
                }

                // Pipeline initialization and scope setting must be completed before FSR2 has access to any buffers
                FSR2Runtime.Initialize(hdCamera, displayWidth, displayHeight, renderWidth, renderHeight);
                FSR2Runtime.NotifyCamera(hdCamera);

                // Propagate HDRP's history reset to FSR2
                if (ReadHdrpResetSignal(hdCamera))
                {
                    FSR2Runtime.RequestReset();
                }

                // HDRP's upsampled output texture, which the FSR2 pass writes into
                if (!TryGetUpsampledOutputHandle(pipeline, renderGraph, hdCamera, out TextureHandle upsampledOutput))
                {
                    Plugin.Log.LogWarning("FSR2 could not obtain the HDRP postprocess upsampled output handle.");
                    return color;
                }

                // For reactive mask
                bool hasReactiveMask = _colorOpaqueOnlyCaptured && _capturedColorOpaqueOnly.IsValid();
                _colorOpaqueOnlyCaptured = false;
                TextureHandle reactiveMask = TextureHandle.nullHandle;
                if (hasReactiveMask)
                {
                    // Starts from the color texture's description, so the mask matches the render
                    // resolution. It is then changed to a single 8-bit channel with no depth or
                    // MSAA, and random write is enabled.
                    TextureDesc reactiveDesc = renderGraph.GetTextureDesc(color);
                    reactiveDesc.colorFormat = GraphicsFormat.R8_UNorm;
                    reactiveDesc.depthBufferBits = DepthBits.None;
                    reactiveDesc.msaaSamples = MSAASamples.None;
                    reactiveDesc.enableRandomWrite = true;
                    reactiveDesc.clearBuffer = false;
                    reactiveDesc.name = "FSR2 Reactive Mask";
                    try
                    {
                        reactiveMask = renderGraph.CreateTexture(ref reactiveDesc);
                    }
                    catch (Exception e)
                    {
                        // Falls back to the same null-reactive path used when captured color-only inputs are unavailable.
                        Plugin.Log.LogError($"FSR2 failed to create reactive mask texture: {e}");
                        hasReactiveMask = false;
                    }
                }
                // The builder is released by the Dispose call after SetRenderFunc. If an exception
                // occurs between here and there, the catch returns color without disposing it.
                RenderGraphBuilder renderGraphBuilder = renderGraph.AddRenderPass<PassData>("FSR2", out PassData passData, ProfilingSampler);

                // Declaring each read lets the render graph keep these textures alive and ordered
                // up to this pass.
                passData.Color = renderGraphBuilder.ReadTexture(ref color);
                passData.Depth = renderGraphBuilder.ReadTexture(ref depthBuffer);
                if (motionVectors.IsValid())
                {
                    passData.MotionVectors = renderGraphBuilder.ReadTexture(ref motionVectors);
                }
                else
                {
                    passData.MotionVectors = TextureHandle.nullHandle;
                }
                passData.HasReactiveMask = hasReactiveMask;
                if (hasReactiveMask)
                {
                    passData.ColorOpaqueOnly = renderGraphBuilder.ReadTexture(ref _capturedColorOpaqueOnly);
                    passData.Reactive = renderGraphBuilder.WriteTexture(ref reactiveMask);
                }
                else
                {
                    passData.ColorOpaqueOnly = TextureHandle.nullHandle;
                    passData.Reactive = TextureHandle.nullHandle;
                }
                // Declares HDRP's upsampled output as the pass's color target at slot 0. This is
                // the handle Replace returns for later post processing.
                passData.Output = renderGraphBuilder.UseColorBuffer(ref upsampledOutput, 0);
                passData.RenderWidth = renderWidth;
                passData.RenderHeight = renderHeight;
                passData.DisplayWidth = displayWidth;
                passData.DisplayHeight = displayHeight;
                passData.CameraNear = hdCamera.camera.nearClipPlane;
                passData.CameraFar = hdCamera.camera.farClipPlane;
                // Unity's fieldOfView is in degrees, so 60 becomes about 1.0472 radians.
                passData.CameraFov = hdCamera.camera.fieldOfView * Mathf.Deg2Rad;
                passData.JitterX = hdCamera.taaJitter.x;
                passData.JitterY = hdCamera.taaJitter.y;
                passData.HdCamera = hdCamera;
                passData.DeltaTime = Time.deltaTime;

                // Request an async read of HDRP's actual exposure value for this frame, and
                // feed FSR2 whatever the most recent resolved value is.
                RequestExposureReadback(hdCamera);
                // Because the readback is asynchronous, this is the value from an earlier
                // completed request, not from the request just made.
                passData.PreExposure = GetCachedHdrpExposure();

                // Forces the pass to run even if the graph would otherwise judge its declared
                // outputs unused.
                renderGraphBuilder.AllowPassCulling(false);

                // Static, so the lambda captures no locals. Everything it needs comes from
                // PassData or the class's static fields.
                renderGraphBuilder.SetRenderFunc(static (PassData data, RenderGraphContext context) =>
                {
                    // The handles resolve to real textures only while the pass executes, which is
                    // why the null checks happen here and not at build time.
                    RenderTexture color = (RenderTexture)data.Color;
                    RenderTexture depth = (RenderTexture)data.Depth;
                    RenderTexture motion = data.MotionVectors.IsValid() ? (RenderTexture)data.MotionVectors : null;
                    RenderTexture hdrpOutput = (RenderTexture)data.Output;
                    RenderTexture colorOpaque = data.HasReactiveMask && data.ColorOpaqueOnly.IsValid() ? (RenderTexture)data.ColorOpaqueOnly : null;
                    RenderTexture reactive = data.HasReactiveMask && data.Reactive.IsValid() ? (RenderTexture)data.Reactive : null;

                    if (color == null)
                    {
                        Plugin.Log.LogError("FSR2 execution received null color texture.");
                        return;
                    }
                    if (depth == null)
                    {
                        Plugin.Log.LogError("FSR2 execution received null depth texture.");
                        return;
                    }
                    if (hdrpOutput == null)
                    {
                        Plugin.Log.LogError("FSR2 execution received null output texture.");
                        return;
                    }

                    if (DebugLogging)
                    {
                        Plugin.Log.LogInfo(
                            $"FSR2 Execute pass: color={data.RenderWidth}x{data.RenderHeight}, output={data.DisplayWidth}x{data.DisplayHeight}, " +
                            $"DRS.scale={DynamicResolutionHandler.instance.GetCurrentScale():F3}, " +
                            $"reactiveMask={reactive != null}, " +
                            $"JitterX={data.JitterX:F4}, JitterY={data.JitterY:F4}");
                    }

                    // Checked before any staging allocation, so a missing native entry point costs
                    // no textures.
                    IntPtr renderEvent = FSR2Runtime.GetRenderEventFunc();
                    if (renderEvent == IntPtr.Zero)
                    {
                        Plugin.Log.LogError("FSR2 dispatch not scheduled: render event function pointer is null.");
                        return;
                    }

                    RenderTexture privateColor = GetOrCreatePrivate(ref _privateColor, color, false, "FSR2 Private Color");
                    RenderTexture privateDepth = GetOrCreatePrivate(ref _privateDepth, depth, false, "FSR2 Private Depth");
                    RenderTexture privateMotion = motion != null
                        ? GetOrCreatePrivate(ref _privateMotion, motion, false, "FSR2 Private Motion")
                        : null;
                    RenderTexture privateOutput = GetOrCreatePrivate(ref _privateOutput, hdrpOutput, true, "FSR2 Private Output");

                    // Motion is optional, so a null privateMotion does not stop the pass.
                    if (privateColor == null || privateDepth == null || privateOutput == null)
                    {
                        Plugin.Log.LogError("FSR2 failed to allocate private staging textures.");
                        return;
                    }

                    // Copy color, depth and motion vectors into private staging
                    context.cmd.CopyTexture(color, privateColor);
                    context.cmd.CopyTexture(depth, privateDepth);
                    if (motion != null && privateMotion != null)
                    {
                        context.cmd.CopyTexture(motion, privateMotion);
                    }

                    // Reactive mask generation into private staging.
                    RenderTexture privateColorOpaqueOnly = null;
                    RenderTexture privateReactive = null;
                    // Both the captured opaque color and the reactive mask must have resolved.
                    // Otherwise FSR2 runs without a reactive texture.
                    if (colorOpaque != null && reactive != null)
                    {
                        privateColorOpaqueOnly = GetOrCreatePrivate(ref _privateColorOpaqueOnly, colorOpaque, false, "FSR2 Private ColorOpaqueOnly");
                        privateReactive = GetOrCreatePrivate(ref _privateReactive, reactive, true, "FSR2 Private Reactive");
                        if (privateColorOpaqueOnly != null && privateReactive != null)
                        {
                            context.cmd.CopyTexture(colorOpaque, privateColorOpaqueOnly);
                            // Runs on the private color copy made above, so the copy must be
                            // queued first. Plugin event 2 follows.
                            FSR2Runtime.GenerateReactiveMask(
                                privateColorOpaqueOnly,
                                privateColor,
                                privateReactive,
                                data.RenderWidth,
                                data.RenderHeight);
                            context.cmd.IssuePluginEvent(renderEvent, RenderEventGenerateReactiveMask);
                        }
                        else
                        {
                            // If either staging texture could not be made, FSR2 gets a null
                            // reactive mask and no generation event is issued.
                            privateReactive = null;
                        }
                    }

                    // All textures passed here are private staging copies, and the sizes are the
                    // render resolution captured at graph-build time.
                    FSR2Runtime.Execute(
                        privateColor,
                        privateDepth,
                        privateMotion,
                        privateOutput,
                        privateReactive,
                        data.RenderWidth,
                        data.RenderHeight,
                        data.CameraNear,
                        data.CameraFar,
                        data.CameraFov,
                        data.DeltaTime,
                        data.JitterX,
                        data.JitterY,
                        data.PreExposure);

                    // The upscale event follows Execute, and the copy back into hdrpOutput follows
                    // this event in the same command buffer.
                    context.cmd.IssuePluginEvent(renderEvent, RenderEventDispatchUpscale);

                    // Copy FSR2's private output into HDRP's upsampled output texture.
                    context.cmd.CopyTexture(privateOutput, hdrpOutput);
                });

                // Release the builder
                renderGraphBuilder.Dispose();

                // Called only after the pass has been added successfully, so on any fallback the
                // resolution group is left unchanged.
                MarkAfterDynamicResUpscale(pipeline, renderGraph, hdCamera);
                return upsampledOutput;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"FSR2 render bridge failed: {e}");
                return color;
            }
        }
    }
}
