/*
 * Sets up the engine, loads plug-ins and builds one round's scene for the plug-in to run in.
 * StartEngine sets a 1920x1080 full-screen mode and makes an HDRP asset the active pipeline.
 * LoadPlugins attaches every BepInPlugin-marked type as a component of one persistent manager
 * object. StartRound creates and wires a round's objects under a single root, giving every light
 * HDRP's per-light data. EndRound destroys that root, and RunFrames calls
 * StandInPlayerLoop.RunFrame the given number of times.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;

namespace LethalGraphics.Example
{
    /// <summary>
    /// The host's part: what the mod loader and the game do around the plug-in, and no more.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// Named after the loader, so the Loading lines are logged under the loader's source rather
        /// than a plug-in's.
        /// </summary>
        private static readonly ManualLogSource _loaderLog = new ManualLogSource("BepInEx");

        // The game's engine setup: a 1920x1080 screen rendered through an HDRP asset.
        public static void StartEngine()
        {
            Screen.SetResolution(1920, 1080, true);
            // Created in code rather than loaded, so the pipeline runs with the asset class's
            // default settings.
            GraphicsSettings.renderPipelineAsset = ScriptableObject.CreateInstance<HDRenderPipelineAsset>();
        }

        // The loader reads each plug-in's own attribute, then adds the plug-in to a persistent object.
        public static void LoadPlugins(Assembly assembly)
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            // Keeps the manager, and with it every plug-in component, alive across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(manager);
            foreach (Type type in assembly.GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
            {
                BepInPlugin metadata = type.GetCustomAttribute<BepInPlugin>();
                _loaderLog.LogInfo($"Loading [{metadata.Name} {metadata.Version}]");
                // AddComponent needs a Component type and runs the plug-in's Awake before
                // returning, so plug-ins start in the order GetTypes lists them.
                manager.AddComponent(type);
            }
        }

        /// <summary>
        /// MenuManager's Awake runs inside AddComponent, so the main-menu log line appears during
        /// this call.
        /// </summary>
        public static MenuManager LoadMainMenu() => new GameObject("MenuManager").AddComponent<MenuManager>();

        public static Round StartRound(string planetName, LevelWeatherType weather)
        {
            // Every object of the round hangs under Root, so EndRound's single Destroy removes
            // them all.
            Round round = new Round { Root = new GameObject("Environment") };
            round.StartOfRound = Add<StartOfRound>("StartOfRound", round.Root);

            round.RoundManager = Add<RoundManager>("RoundManager", round.Root);
            round.RoundManager.currentLevel = ScriptableObject.CreateInstance<SelectableLevel>();
            round.RoundManager.currentLevel.PlanetName = planetName;
            round.RoundManager.currentLevel.currentWeather = weather;

            // Tagging a Light tags its GameObject. RoundManager.RefreshLightsList finds these
            // three by that tag, while the untagged Sun and Window stay out of its list.
            round.PoweredLights = new Light[3];
            for (int i = 0; i < round.PoweredLights.Length; i++)
            {
                round.PoweredLights[i] = AddLight($"PoweredLight{i}", round.Root, LightType.Point, 4f);
                round.PoweredLights[i].tag = "PoweredLight";
            }
            round.Sun = AddLight("Sun", round.Root, LightType.Directional, 10f);
            round.Window = AddLight("Window", round.Root, LightType.Spot, 3f);

            round.HUD = Add<HUDManager>("HUDManager", round.Root);
            round.HUD.UICamera = Add<Camera>("UICamera", round.HUD.gameObject);
            // Only the UI camera gets HDRP camera data. Without it, HDCamera.Update keeps the main
            // camera at scale 1 and unjittered, so it renders at 860x520.
            round.HUD.UICamera.gameObject.AddComponent<HDAdditionalCameraData>();
            round.HUD.mainCustomPass = Add<CustomPassVolume>("Posterization", round.HUD.gameObject);
            round.HUD.playerScreenTexture = Add<RawImage>("PlayerScreen", round.HUD.gameObject);

            round.Player = Add<PlayerControllerB>("Player", round.Root);
            round.Player.IsOwner = true;
            round.Player.isPlayerControlled = true;
            round.Player.gameplayCamera = Add<Camera>("MainCamera", round.Player.gameObject);
            // HDCamera.Update sizes this camera from its target texture, not the 1920x1080 screen.
            // Create allocates the texture before the HUD image shows it.
            round.Player.gameplayCamera.targetTexture = new RenderTexture(860, 520, 24) { name = "PlayerScreen" };
            round.Player.gameplayCamera.targetTexture.Create();
            round.HUD.playerScreenTexture.texture = round.Player.gameplayCamera.targetTexture;
            round.Player.nightVision = AddLight("NightVision", round.Player.gameObject, LightType.Point, 1f);
            // Night vision and the flashlight bulb both start off. SetNightVisionEnabled and
            // SwitchFlashlight turn them on.
            round.Player.nightVision.enabled = false;
            round.Player.localVisor = new GameObject("ScavengerHelmet").transform;
            round.Player.localVisor.SetParent(round.Player.transform);

            round.Flashlight = Add<FlashlightItem>("FlashlightItem", round.Root);
            round.Flashlight.flashlightBulb = AddLight("FlashlightBulb", round.Flashlight.gameObject, LightType.Spot, 5f);
            round.Flashlight.flashlightBulb.spotAngle = 60f;
            round.Flashlight.flashlightBulb.enabled = false;
            return round;
        }

        public static void EndRound(Round round)
        {
            // Unity destroys the root and its children at the end of the frame. The Round keeps
            // its references, which then point at destroyed objects.
            UnityEngine.Object.Destroy(round.Root);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                StandInPlayerLoop.RunFrame();
            }
        }

        private static T Add<T>(string name, GameObject parent) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            return go.AddComponent<T>();
        }

        private static Light AddLight(string name, GameObject parent, LightType type, float intensity)
        {
            Light light = Add<Light>(name, parent);
            light.type = type;
            light.intensity = intensity;
            light.gameObject.AddComponent<HDAdditionalLightData>();
            return light;
        }
    }

    /// <summary>
    /// The objects of one round that the game creates.
    /// </summary>
    public sealed class Round
    {
        public GameObject Root;
        public StartOfRound StartOfRound;
        public RoundManager RoundManager;
        public Light[] PoweredLights;
        public Light Sun;
        public Light Window;
        public HUDManager HUD;
        public PlayerControllerB Player;
        public FlashlightItem Flashlight;
    }
}
