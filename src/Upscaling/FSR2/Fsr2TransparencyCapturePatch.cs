/*
 * Passes the color texture handle that reaches HDRP's transparency rendering for the primary view
 * camera to FSR2RenderBridge.CaptureColorOpaqueOnly. TargetMethod finds the internal
 * RenderTransparency method for Harmony. The prefix runs before each call, so the handle it
 * captures is the one passed in before transparent objects are drawn.
 */
using System.Reflection;
using HarmonyLib;
using LethalGraphics.Core;
using UnityEngine;
using UnityEngine.Experimental.Rendering.RenderGraphModule;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Upscaling.FSR2
{
    [HarmonyPatch]
    internal static class FSR2TransparencyCapturePatch
    {
        private static MethodBase _targetMethod;

        /// <summary>
        /// Matches by name, by a count of sixteen parameters and by the types at indices 0 to 3 and
        /// 8. The first match is cached for later calls.
        /// </summary>
        public static MethodBase TargetMethod()
        {
            if (_targetMethod != null)
            {
                return _targetMethod;
            }

            MethodInfo[] methods =
                typeof(HDRenderPipeline).GetMethods(
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.Public);

            foreach (MethodInfo method in methods)
            {
                if (method.Name != "RenderTransparency")
                {
                    continue;
                }

                ParameterInfo[] p = method.GetParameters();

                if (p.Length != 16)
                {
                    continue;
                }

                if (p[0].ParameterType != typeof(RenderGraph))
                {
                    continue;
                }

                if (p[1].ParameterType != typeof(HDCamera))
                {
                    continue;
                }

                if (p[2].ParameterType != typeof(TextureHandle))
                {
                    continue;
                }

                if (p[3].ParameterType != typeof(TextureHandle))
                {
                    continue;
                }

                if (p[8].ParameterType != typeof(Texture))
                {
                    continue;
                }

                _targetMethod = method;

                return _targetMethod;
            }

            Plugin.Log.LogError(
                "FSR2 could not find HDRenderPipeline.RenderTransparency.");

            return null;
        }

        /// <summary>
        /// Reads the arguments by position: index 1 must be the HDCamera and index 2 the
        /// TextureHandle source, and the length check guards both. On any mismatch it returns
        /// without capturing. The original always runs because this prefix returns void.
        /// </summary>
        public static void Prefix(object[] __args)
        {
            if (__args == null || __args.Length < 3)
            {
                return;
            }

            if (__args[1] is not HDCamera hdCamera)
            {
                return;
            }

            if (hdCamera.camera == null)
            {
                return;
            }

            if (!CameraIdentity.IsPrimaryViewCamera(hdCamera.camera))
            {
                return;
            }

            if (__args[2] is not TextureHandle source)
            {
                return;
            }

            FSR2RenderBridge.CaptureColorOpaqueOnly(source);
        }
    }
}
