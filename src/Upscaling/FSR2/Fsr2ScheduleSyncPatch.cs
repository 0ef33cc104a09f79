/*
 * Sets DynamicResolutionHandler's upsampler schedule just before HDRP post-processes the primary
 * view camera. It uses the same rule as ExternalUpscalerManager.Update: BeforePost while FSR2 is
 * requested, AfterPost otherwise. TargetMethod finds the internal RenderPostProcess method for
 * Harmony. The prefix then applies the rule at that point of each primary-camera render, not only
 * once per frame in Update.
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
    internal static class FSR2ScheduleSyncPatch
    {
        private static MethodBase _targetMethod;

        /// <summary>
        /// Only some of the eleven parameters are checked: a RenderGraph first, a by-ref second, a
        /// TextureHandle third, CullingResults at index 7 and HDCamera at index 8. The first match
        /// is cached.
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
                if (method.Name != "RenderPostProcess")
                {
                    continue;
                }

                ParameterInfo[] p = method.GetParameters();

                if (p.Length != 11)
                {
                    continue;
                }

                if (p[0].ParameterType != typeof(RenderGraph))
                {
                    continue;
                }

                if (!p[1].ParameterType.IsByRef)
                {
                    continue;
                }

                if (p[2].ParameterType != typeof(TextureHandle))
                {
                    continue;
                }

                if (p[7].ParameterType != typeof(CullingResults))
                {
                    continue;
                }

                if (p[8].ParameterType != typeof(HDCamera))
                {
                    continue;
                }

                _targetMethod = method;

                return _targetMethod;
            }

            Plugin.Log.LogError(
                "FSR2 could not find HDRenderPipeline.RenderPostProcess for schedule sync.");

            return null;
        }

        /// <summary>
        /// __args gives the arguments as an object array, so the prefix need not declare all eleven
        /// parameters. Index 8 is the HDCamera that TargetMethod matched, and the length check
        /// guards that index.
        /// </summary>
        public static void Prefix(object[] __args)
        {
            if (__args == null || __args.Length < 9)
            {
                return;
            }

            if (__args[8] is not HDCamera hdCamera)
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

            DynamicResolutionHandler.instance.upsamplerSchedule =
                ExternalUpscalerManager.FSR2Requested
                    ? DynamicResolutionHandler.UpsamplerScheduleType.BeforePost
                    : DynamicResolutionHandler.UpsamplerScheduleType.AfterPost;
        }
    }
}
