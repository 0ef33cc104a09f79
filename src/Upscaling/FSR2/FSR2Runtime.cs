/*
 * Wraps the native FSR2 calls around one static state object. Initialize creates or rebuilds the
 * context when display size, render size or HDR changes, and the jitter, reactive-mask and upscale
 * calls do nothing until it has succeeded. Camera changes and explicit requests set a pending
 * history reset, which the next successful Execute passes to the native side and then clears.
 * Native exceptions are caught and logged rather than propagated, and only Direct3D 11 counts as
 * available.
 */
using System;
using LethalGraphics.Configuration;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Upscaling.FSR2
{
    /// <summary>
    /// High-level FSR2 runtime management.
    /// </summary>
    internal static class FSR2Runtime
    {
        /// <summary>
        /// One state object is shared by all callers, so the context tracks a single camera and a
        /// single set of sizes at a time.
        /// </summary>
        private static readonly FSR2State State = new FSR2State();
        private static bool _renderEventFuncFetched = false;
        private static IntPtr _renderEventFunc = IntPtr.Zero;

        private static bool DebugLogging => ModConfig.UpscalerDebug != null && ModConfig.UpscalerDebug.Value;

        public static IntPtr GetRenderEventFunc()
        {
            // The lookup runs only once. After a failure the zero pointer is cached and returned
            // on every later call, and the error is logged only that one time.
            if (!_renderEventFuncFetched)
            {
                try
                {
                    _renderEventFunc = FSR2Native.FSR2GetRenderEventFunc();
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogError($"FSR2 failed to fetch render event function pointer: {ex}");
                    _renderEventFunc = IntPtr.Zero;
                }

                _renderEventFuncFetched = true;

                if (_renderEventFunc == IntPtr.Zero)
                {
                    Plugin.Log.LogError("FSR2 render event function pointer is null - FSR2 dispatch will never actually run.");
                }
            }

            return _renderEventFunc;
        }

        /// <summary>
        /// When this is false, Initialize returns at once, so State never becomes initialized and
        /// the other methods return early too.
        /// </summary>
        public static bool Available => SystemInfo.graphicsDeviceType == GraphicsDeviceType.Direct3D11;

        public static bool Initialized => State.Initialized;

        public static FSR2State GetState() => State;

        public static void Initialize(HDCamera hdCamera, int displayWidth, int displayHeight, int renderWidth, int renderHeight)
        {
            if (!Available)
            {
                return;
            }

            if (hdCamera == null || hdCamera.camera == null)
            {
                Plugin.Log.LogError("FSR2 cannot initialize because the camera is null.");
                return;
            }

            if (displayWidth <= 0 || displayHeight <= 0 || renderWidth <= 0 || renderHeight <= 0)
            {
                Plugin.Log.LogError($"FSR2 received invalid dimensions: display={displayWidth}x{displayHeight}, render={renderWidth}x{renderHeight}.");
                return;
            }

            bool hdr = hdCamera.camera.allowHDR;

            // Calls with unchanged parameters return here, so Initialize can be called every
            // frame. Any difference, including the camera's HDR setting, rebuilds the context.
            if (State.Initialized &&
                State.DisplayWidth == displayWidth &&
                State.DisplayHeight == displayHeight &&
                State.RenderWidth == renderWidth &&
                State.RenderHeight == renderHeight &&
                State.Hdr == hdr)
            {
                return;
            }

            if (State.Initialized)
            {
                // Clearing first means that if native initialization throws, later calls see an
                // uninitialized state rather than the previous sizes.
                State.Reset();
            }

            // Only the display size is passed to the native side; the render size is stored in
            // State and decides only whether a later call rebuilds.
            FSR2Native.InitializeParam param = new FSR2Native.InitializeParam
            {
                Flags = 0x00000000,
                DisplaySize = new uint[] { (uint)displayWidth, (uint)displayHeight },
            };

            // Three fixed flag bits are always set, and one more is added below only when the
            // camera allows HDR.
            param.Flags |= 8u;
            param.Flags |= 16u;
            param.Flags |= 64u;

            if (hdr)
            {
                param.Flags |= 1u;
            }

            try
            {
                FSR2Native.FSR2Initialize(param);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"FSR2 native initialization failed: {ex}");
                State.Reset();
                return;
            }

            State.Initialized = true;
            State.DisplayWidth = displayWidth;
            State.DisplayHeight = displayHeight;
            State.RenderWidth = renderWidth;
            State.RenderHeight = renderHeight;
            State.Hdr = hdr;
            State.LastFrame = -1;
            // A new context starts with a pending history reset, so the first Execute sends the
            // reset flag.
            State.PendingReset = true;
            State.LastCameraInstanceId = hdCamera.camera.GetInstanceID();

            if (DebugLogging)
            {
                Plugin.Log.LogInfo($"FSR2 context initialized: {renderWidth}x{renderHeight} -> {displayWidth}x{displayHeight}");
            }
        }

        public static void NotifyCamera(HDCamera hdCamera)
        {
            if (!State.Initialized)
            {
                return;
            }

            if (hdCamera == null || hdCamera.camera == null)
            {
                return;
            }

            int instanceId = hdCamera.camera.GetInstanceID();
            // The stored ID is the camera from Initialize, or int.MinValue after a reset, so only
            // a switch to a different camera object requests a reset.
            if (State.LastCameraInstanceId != instanceId)
            {
                if (DebugLogging)
                {
                    Plugin.Log.LogInfo($"FSR2 camera identity changed ({State.LastCameraInstanceId} -> {instanceId}), requesting history reset.");
                }
                State.LastCameraInstanceId = instanceId;
                State.PendingReset = true;
            }
        }

        public static void RequestReset()
        {
            if (!State.Initialized)
            {
                return;
            }

            State.PendingReset = true;
        }

        /// <summary>
        /// Writes two jitter components into output. When the context is not initialized, a size is
        /// not positive, or the array holds fewer than two elements, output keeps whatever it
        /// already held.
        /// </summary>
        public static void GetJitter(int renderWidth, int renderHeight, int displayWidth, float[] output)
        {
            if (!State.Initialized)
            {
                return;
            }

            if (renderWidth <= 0 || renderHeight <= 0 || displayWidth <= 0)
            {
                return;
            }

            if (output == null || output.Length < 2)
            {
                return;
            }

            try
            {
                FSR2Native.FSR2GetProjectionMatrixJitterOffset((uint)renderWidth, (uint)renderHeight, (uint)displayWidth, output);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"FSR2 jitter generation failed: {ex}");
            }
        }

        public static void GenerateReactiveMask(
            RenderTexture colorOpaqueOnly,
            RenderTexture colorPreUpscale,
            RenderTexture outReactive,
            int renderWidth,
            int renderHeight)
        {
            if (!State.Initialized)
            {
                return;
            }

            if (colorOpaqueOnly == null || colorPreUpscale == null || outReactive == null)
            {
                return;
            }

            // The native GPU resource pointers of the render textures are handed directly to the
            // plugin.
            IntPtr opaquePtr = colorOpaqueOnly.GetNativeTexturePtr();
            IntPtr preUpscalePtr = colorPreUpscale.GetNativeTexturePtr();
            IntPtr reactivePtr = outReactive.GetNativeTexturePtr();

            if (opaquePtr == IntPtr.Zero || preUpscalePtr == IntPtr.Zero || reactivePtr == IntPtr.Zero)
            {
                Plugin.Log.LogWarning("FSR2 GenerateReactiveMask received an invalid texture pointer.");
                return;
            }

            // Scale, cutoff, binary value and flag bits are fixed; only the textures and the
            // render size change between calls.
            FSR2Native.GenReactiveParam param = new FSR2Native.GenReactiveParam
            {
                ColorOpaqueOnly = opaquePtr,
                ColorPreUpscale = preUpscalePtr,
                OutReactive = reactivePtr,
                RenderSize = new uint[] { (uint)renderWidth, (uint)renderHeight },
                Scale = 1.0f,
                CutoffThreshold = 0.2f,
                BinaryValue = 0.9f,
                Flags = 5u,
            };

            try
            {
                FSR2Native.FSR2GenReactiveMask(param);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"FSR2 native GenerateReactiveMask failed: {ex}");
            }
        }

        public static void Execute(
            RenderTexture color,
            RenderTexture depth,
            RenderTexture motionVectors,
            RenderTexture output,
            RenderTexture reactive,
            int renderWidth,
            int renderHeight,
            float cameraNear,
            float cameraFar,
            float cameraFov,
            float deltaTime,
            float jitterX,
            float jitterY,
            float preExposure)
        {
            if (!State.Initialized)
            {
                Plugin.Log.LogWarning("FSR2 Execute requested before initialization.");
                return;
            }

            if (color == null || depth == null || output == null)
            {
                Plugin.Log.LogError("FSR2 Execute received null render textures.");
                return;
            }

            if (renderWidth <= 0 || renderHeight <= 0)
            {
                Plugin.Log.LogError($"FSR2 received invalid render dimensions: {renderWidth}x{renderHeight}.");
                return;
            }

            IntPtr colorPtr = color.GetNativeTexturePtr();
            IntPtr depthPtr = depth.GetNativeTexturePtr();
            // Motion vectors and the reactive mask are optional and become zero pointers when
            // absent, while color, depth and output must all resolve to valid pointers.
            IntPtr motionVectorsPtr = motionVectors != null ? motionVectors.GetNativeTexturePtr() : IntPtr.Zero;
            IntPtr reactivePtr = reactive != null ? reactive.GetNativeTexturePtr() : IntPtr.Zero;
            IntPtr outputPtr = output.GetNativeTexturePtr();

            if (colorPtr == IntPtr.Zero)
            {
                Plugin.Log.LogWarning("FSR2 received an invalid color texture pointer.");
                return;
            }

            if (depthPtr == IntPtr.Zero)
            {
                Plugin.Log.LogWarning("FSR2 received an invalid depth texture pointer.");
                return;
            }

            if (outputPtr == IntPtr.Zero)
            {
                Plugin.Log.LogWarning("FSR2 received an invalid output texture pointer.");
                return;
            }

            // The reset flag is read before the call but cleared only after it succeeds, so a
            // throwing Execute sends the reset again on the next call.
            bool reset = State.PendingReset;

            // Motion vectors are scaled by the render size with X negated, so 1280x720 gives
            // {-1280, 720}, and the jitter's Y is negated. Sharpening is on only for a positive
            // setting, and the value is clamped, so 1.5 becomes 1. A zero delta time becomes
            // 0.0001 s, and a pre-exposure of zero or less becomes 1.
            FSR2Native.ExecuteParam param = new FSR2Native.ExecuteParam
            {
                Color = colorPtr,
                Depth = depthPtr,
                MotionVectors = motionVectorsPtr,
                Reactive = reactivePtr,
                TransparencyAndComposition = IntPtr.Zero,
                Output = outputPtr,
                MotionVectorScale = new float[] { -renderWidth, renderHeight },
                RenderSize = new uint[] { (uint)renderWidth, (uint)renderHeight },
                EnableSharpening = ModConfig.UpscalerSharpness != null && ModConfig.UpscalerSharpness.Value > 0.0f,
                Sharpness = ModConfig.UpscalerSharpness != null ? Mathf.Clamp01(ModConfig.UpscalerSharpness.Value) : 0.0f,
                FrameTimeDeltaInSec = Mathf.Max(deltaTime, 0.0001f),
                CameraNear = cameraNear,
                CameraFar = cameraFar,
                CameraFov = cameraFov,
                PreExposure = preExposure > 0.0f ? preExposure : 1.0f,
                JitterOffset = new float[] { jitterX, -jitterY },
                Reset = (byte)(reset ? 1 : 0),
            };

            try
            {
                FSR2Native.FSR2Execute(param);
                State.PendingReset = false;
                State.LastFrame++;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"FSR2 native execution failed: {ex}");
            }
        }

        /// <summary>
        /// Only the managed state is cleared, so the next Initialize builds a new context even when
        /// the sizes are unchanged.
        /// </summary>
        public static void Cleanup()
        {
            if (!State.Initialized)
            {
                return;
            }

            State.Reset();
        }
    }

    /// <summary>
    /// Mutable record of the current context's sizes, HDR mode, frame counter, pending reset and
    /// camera identity, held by FSR2Runtime.
    /// </summary>
    internal sealed class FSR2State
    {
        public bool Initialized;
        public int DisplayWidth;
        public int DisplayHeight;
        public int RenderWidth;
        public int RenderHeight;
        public bool Hdr;
        /// <summary>
        /// Counts successful Execute calls, starting from -1 after each Initialize or Reset.
        /// </summary>
        public int LastFrame = -1;
        public bool PendingReset = true;
        public int LastCameraInstanceId = int.MinValue;

        public readonly float[] JitterOffset = new float[2];

        /// <summary>
        /// Returns every field to its initializer value, so a reset instance matches a newly
        /// constructed one. The readonly jitter array is zeroed in place.
        /// </summary>
        public void Reset()
        {
            Initialized = false;
            DisplayWidth = 0;
            DisplayHeight = 0;
            RenderWidth = 0;
            RenderHeight = 0;
            Hdr = false;
            LastFrame = -1;
            PendingReset = true;
            LastCameraInstanceId = int.MinValue;
            JitterOffset[0] = 0.0f;
            JitterOffset[1] = 0.0f;
        }
    }
}
