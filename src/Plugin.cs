/*
 * Entry point of the plugin. On load it reads the configuration, registers the dynamic resolution
 * scaler, applies the Harmony patches and hooks HDRP's per-camera render callback. Each frame,
 * Update lets the upscaler manager react to configuration changes. The render callback acts only
 * on a Game camera that passes CameraIdentity's primary-view check while a StartOfRound instance
 * exists: it enables dynamic resolution on that camera and hands it to ResolutionManager for
 * anti-aliasing and resolution settings.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalGraphics.Core;
using LethalGraphics.Configuration;
using LethalGraphics.Upscaling;
using LethalGraphics.Upscaling.FSR2;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace LethalGraphics
{
    [BepInPlugin("melvezo.LethalGraphics", "LethalGraphics", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // Config is loaded first because the upscaler manager reads its mode and quality from
            // ModConfig during Initialize.
            ModConfig.Init(Config);
            ExternalUpscalerManager.Initialize();

            _harmony = new Harmony("drabeto.lethallightning");
            // PatchAll applies every [HarmonyPatch] class in this assembly, including the FSR2
            // render pipeline patches.
            _harmony.PatchAll();

            RenderPipelineManager.beginCameraRendering += OnBeginCameraRendering;

            if (ModConfig.UpscalerDebug.Value)
            {
                Log.LogInfo($"LethalLightning initialized. Render pipeline: {GraphicsSettings.renderPipelineAsset}");
            }
        }

        private void Update()
        {
            ExternalUpscalerManager.Update();
        }

        private static void OnBeginCameraRendering(ScriptableRenderContext context, Camera camera)
        {
            if (camera == null)
            {
                return;
            }

            if (camera.cameraType != CameraType.Game)
            {
                return;
            }

            if (!CameraIdentity.IsPrimaryViewCamera(camera))
            {
                return;
            }

            if (StartOfRound.Instance == null)
            {
                return;
            }

            HDAdditionalCameraData cameraData = camera.GetComponent<HDAdditionalCameraData>();

            if (cameraData == null)
            {
                cameraData = camera.gameObject.AddComponent<HDAdditionalCameraData>();

                if (ModConfig.Debug.Value)
                {
                    Log.LogInfo($"Added missing HDAdditionalCameraData to camera '{camera.name}'.");
                }
            }

            // Without this per-camera opt-in, the camera does not use the scaler that
            // ExternalUpscalerManager registered.
            cameraData.allowDynamicResolution = true;
            ResolutionManager.Apply(camera);
        }
    }
}
