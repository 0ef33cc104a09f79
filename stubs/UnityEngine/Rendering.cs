// Stand-in for Unity's scriptable render pipeline core: pipeline hooks, command buffers, readbacks, dynamic resolution.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8_UNorm = 1,
        R8G8B8A8_UNorm = 8,
        R16G16_SFloat = 46,
        R16G16B16A16_SFloat = 48,
        R32G32_SFloat = 50,
        D24_UNorm_S8_UInt = 92,
        D32_SFloat_S8_UInt = 94
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Vulkan = 21
    }

    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public enum DepthBits
    {
        None = 0,
        Depth32 = 32
    }

    public enum MSAASamples
    {
        None = 1
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
    }

    public struct ScriptableRenderContext
    {
    }

    public struct CullingResults
    {
    }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
        protected internal abstract RenderPipeline CreatePipeline();
    }

    public abstract class RenderPipeline
    {
        protected internal abstract void Render(ScriptableRenderContext context, Camera[] cameras);

        protected static void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
        {
            RenderPipelineManager.BeginCameraRendering(context, camera);
        }
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        public static RenderPipeline currentPipeline { get; internal set; }

        internal static RenderPipelineAsset currentAsset;

        internal static void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
        {
            beginCameraRendering?.Invoke(context, camera);
        }
    }

    public class ProfilingSampler
    {
        /// <summary>
        /// The name is dropped in this stub; Unity's ProfilingSampler keeps it for the profiler
        /// sampler it creates.
        /// </summary>
        public ProfilingSampler(string name)
        {
        }
    }

    public class RTHandle
    {
        internal RTHandle(RenderTexture rt)
        {
            this.rt = rt;
        }

        public RenderTexture rt { get; }
    }

    public class CommandBuffer
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PluginEvent(int eventId);

        private readonly List<Action> _commands = new List<Action>();

        public void CopyTexture(Texture src, Texture dst)
        {
            _commands.Add(() =>
            {
                if (src.width != dst.width || src.height != dst.height)
                {
                    throw new ArgumentException($"CopyTexture: {src.name} {src.width}x{src.height} and {dst.name} {dst.width}x{dst.height} differ in size.");
                }
                dst.data = (float[])src.data?.Clone();
            });
        }

        public void IssuePluginEvent(IntPtr callback, int eventID)
        {
            _commands.Add(() => Marshal.GetDelegateForFunctionPointer<PluginEvent>(callback)(eventID));
        }

        /// <summary>
        /// Runs the recorded commands in order and then empties the list, so each filling runs
        /// once; Unity keeps a command buffer's commands after it is executed until Clear is
        /// called.
        /// </summary>
        internal void Execute()
        {
            foreach (Action command in _commands)
            {
                command();
            }
            _commands.Clear();
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        private readonly float[] _data;

        internal AsyncGPUReadbackRequest(float[] data)
        {
            _data = data;
        }

        public bool hasError => _data == null;

        public NativeArray<T> GetData<T>() where T : struct
        {
            return new NativeArray<T>(MemoryMarshal.Cast<float, T>(_data).ToArray());
        }
    }

    public static class AsyncGPUReadback
    {
        // The data is taken now and handed to the callback on the next frame.
        public static void Request(Texture src, int mipIndex, Action<AsyncGPUReadbackRequest> callback)
        {
            float[] data = src is RenderTexture rt && !rt.IsCreated()
                ? null
                : (float[])(src.data ?? new float[src.width * src.height * 4]).Clone();
            StandInPlayerLoop.nextFrame.Add(() => callback(new AsyncGPUReadbackRequest(data)));
        }
    }

    public enum DynamicResolutionType
    {
        Software,
        Hardware
    }

    public enum DynamicResUpscaleFilter
    {
        CatmullRom,
        EdgeAdaptiveScalingUpres = 2
    }

    public enum DynamicResScalePolicyType
    {
        ReturnsPercentage
    }

    public delegate float PerformDynamicRes();

    public class DynamicResolutionHandler
    {
        private static PerformDynamicRes _scaler;
        private float _currentScale = 1f;

        public enum UpsamplerScheduleType
        {
            BeforePost,
            AfterPost = 2
        }

        public static DynamicResolutionHandler instance { get; } = new DynamicResolutionHandler();

        public UpsamplerScheduleType upsamplerSchedule { get; set; } = UpsamplerScheduleType.AfterPost;

        // Only scalers that return a percentage are taken here.
        public static void SetDynamicResScaler(PerformDynamicRes scaler, DynamicResScalePolicyType scalerType)
        {
            _scaler = scaler;
        }

        public float GetCurrentScale() => _currentScale;

        // Asks the registered scaler for this frame's scale, kept within the asset's percentages.
        internal float Update(float minPercentage, float maxPercentage)
        {
            float percentage = _scaler != null ? _scaler() : maxPercentage;
            _currentScale = Mathf.Clamp(percentage, minPercentage, maxPercentage) / 100f;
            return _currentScale;
        }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
        private readonly T[] _items;

        internal NativeArray(T[] items)
        {
            _items = items;
        }

        public int Length => _items.Length;

        /// <summary>
        /// Read-only here and with no Dispose, whereas Unity's NativeArray also lets elements be
        /// written and must be disposed.
        /// </summary>
        public T this[int index] => _items[index];
    }
}
