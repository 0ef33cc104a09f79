/*
 * Replaces HDRP's DLSS upscaling pass with the FSR2 bridge for the primary view camera. Harmony
 * calls TargetMethod to find the internal DoDLSSPasses method, and the prefix then runs before
 * each call to it. For the primary view camera, the prefix takes over only when the call uses the
 * BeforePost schedule, FSR2 is requested and FSR2Runtime is available. In that case it returns the
 * texture made by FSR2RenderBridge.Replace and skips the original. In every other case HDRP's own
 * pass runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using LethalGraphics.Configuration;
using LethalGraphics.Core;
using UnityEngine.Experimental.Rendering.RenderGraphModule;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Upscaling.FSR2
{
    [HarmonyPatch]
    internal static class FSR2DLSSPassPatch
    {
        private static MethodBase _targetMethod;
        /// <summary>
        /// Names of non-primary cameras already logged, so each name is reported at most once.
        /// </summary>
        private static readonly HashSet<string> _loggedOtherCameras = new();

        /// <summary>
        /// The result is cached after the first match. The signature check picks the overload
        /// taking a RenderGraph, an HDCamera, the upsampler schedule and three TextureHandles, in
        /// that order.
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
                if (method.Name != "DoDLSSPasses")
                {
                    continue;
                }

                ParameterInfo[] p = method.GetParameters();

                if (p.Length != 6)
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

                if (p[2].ParameterType !=
                    typeof(DynamicResolutionHandler.UpsamplerScheduleType))
                {
                    continue;
                }

                if (p[3].ParameterType != typeof(TextureHandle))
                {
                    continue;
                }

                if (p[4].ParameterType != typeof(TextureHandle))
                {
                    continue;
                }

                if (p[5].ParameterType != typeof(TextureHandle))
                {
                    continue;
                }

                _targetMethod = method;

                return _targetMethod;
            }

            // Reached only when no method matches, and the null result is handed back to Harmony.
            Plugin.Log.LogError(
                "FSR2 could not find HDRenderPipeline.DoDLSSPasses.");

            return null;
        }

        /// <summary>
        /// Harmony binds these parameters by name to those of DoDLSSPasses, and binds __result to
        /// its return value. Returning true runs the original; returning false skips it and keeps
        /// the __result set here.
        /// </summary>
        public static bool Prefix(
            RenderGraph renderGraph,
            HDCamera hdCamera,
            DynamicResolutionHandler.UpsamplerScheduleType upsamplerSchedule,
            TextureHandle source,
            TextureHandle depthBuffer,
            TextureHandle motionVectors,
            ref TextureHandle __result)
        {
            if (upsamplerSchedule !=
                DynamicResolutionHandler.UpsamplerScheduleType.BeforePost)
            {
                return true;
            }

            if (renderGraph == null)
            {
                return true;
            }

            if (hdCamera == null || hdCamera.camera == null)
            {
                return true;
            }

            if (!CameraIdentity.IsPrimaryViewCamera(hdCamera.camera))
            {
                if (ModConfig.Debug.Value &&
                    _loggedOtherCameras.Add(hdCamera.camera.name))
                {
                    Plugin.Log.LogInfo(
                        $"FSR2 DoDLSSPasses(BeforePost) reached for a camera not in the primary-view allowlist '{hdCamera.camera.name}'.");
                }

                return true;
            }

            if (!ExternalUpscalerManager.FSR2Requested)
            {
                return true;
            }

            if (!FSR2Runtime.Available)
            {
                return true;
            }

            // The source, depth and motion vector handles HDRP passed to its own pass go to the
            // bridge instead.
            __result =
                FSR2RenderBridge.Replace(
                    renderGraph,
                    hdCamera,
                    source,
                    depthBuffer,
                    motionVectors
                );

            return false;
        }
    }
}
