/*
 * Makes HDCamera.RequiresCameraJitter report true for the primary view camera while FSR2 is
 * requested and FSR2Runtime is available, since ResolutionManager sets that camera's anti-aliasing
 * to None under FSR2. A result that is already true is left unchanged.
 */
using HarmonyLib;
using LethalGraphics.Core;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace LethalGraphics.Upscaling.FSR2
{
    [HarmonyPatch(typeof(HDCamera), "RequiresCameraJitter")]
    internal static class FSR2ForceCameraJitterPatch
    {
        public static void Postfix(HDCamera __instance, ref bool __result)
        {
            if (__result)
            {
                return;
            }

            if (__instance == null || __instance.camera == null)
            {
                return;
            }

            if (!CameraIdentity.IsPrimaryViewCamera(__instance.camera))
            {
                return;
            }

            if (!ExternalUpscalerManager.FSR2Requested)
            {
                return;
            }

            if (!FSR2Runtime.Available)
            {
                return;
            }

            __result = true;
        }
    }
}
