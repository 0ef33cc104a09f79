using System;
using System.Runtime.InteropServices;

namespace LethalGraphics.Upscaling.FSR2
{
    /// <summary>
    /// P/Invoke declarations for the native FSR2 upscaler plug-in. The parameter structs are
    /// passed by value and copied by the native side, so they need not outlive the call.
    /// </summary>
    internal static class FSR2Native
    {
        private const string LibraryName = "FSR2UnityPlugin";

        [StructLayout(LayoutKind.Sequential)]
        public struct InitializeParam
        {
            public uint Flags;
            // Width, height.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public uint[] DisplaySize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct GenReactiveParam
        {
            public IntPtr ColorOpaqueOnly;
            public IntPtr ColorPreUpscale;
            public IntPtr OutReactive;
            // Width, height.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public uint[] RenderSize;
            public float Scale;
            public float CutoffThreshold;
            public float BinaryValue;
            public uint Flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ExecuteParam
        {
            public IntPtr Color;
            public IntPtr Depth;
            // Optional: zero when absent.
            public IntPtr MotionVectors;
            // Optional: zero when absent.
            public IntPtr Reactive;
            public IntPtr TransparencyAndComposition;
            public IntPtr Output;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] MotionVectorScale;
            // Width, height.
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public uint[] RenderSize;
            // One byte on the native side.
            [MarshalAs(UnmanagedType.U1)]
            public bool EnableSharpening;
            public float Sharpness;
            public float FrameTimeDeltaInSec;
            public float CameraNear;
            public float CameraFar;
            // Vertical, in radians.
            public float CameraFov;
            public float PreExposure;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public float[] JitterOffset;
            // 1 discards the history for this dispatch.
            public byte Reset;
        }

        /// <summary>
        /// Returns the native void(int eventId) callback for CommandBuffer.IssuePluginEvent.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr FSR2GetRenderEventFunc();

        /// <summary>
        /// Creates the context, replacing any earlier one.
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FSR2Initialize(InitializeParam param);

        /// <summary>
        /// Writes the next jitter offset, in render pixels, to output[0] and output[1].
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FSR2GetProjectionMatrixJitterOffset(uint renderWidth, uint renderHeight, uint displayWidth, [Out] float[] output);

        /// <summary>
        /// Stores the parameters for the next reactive-mask render event (2).
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FSR2GenReactiveMask(GenReactiveParam param);

        /// <summary>
        /// Stores the parameters for the next dispatch render event (1).
        /// </summary>
        [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FSR2Execute(ExecuteParam param);
    }
}
