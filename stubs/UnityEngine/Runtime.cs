// Stand-in for Unity's runtime globals (time, screen, device, settings, log) and its frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;

        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        // The game's device. Stand-in only: settable so a test can pick another device.
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Direct3D11;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static class QualitySettings
    {
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class Debug
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Stand-in only, no Unity API: the player loop that the engine runs by itself. RunFrame
    /// advances time, delivers last frame's GPU readbacks, calls Start once and then Update on
    /// active, enabled behaviours, and renders each enabled camera through the current pipeline.
    /// </summary>
    public static class StandInPlayerLoop
    {
        internal static readonly List<Action> nextFrame = new List<Action>();

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;

            Action[] callbacks = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action callback in callbacks)
            {
                callback();
            }

            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b != null && b.isActiveAndEnabled && !b.started))
            {
                behaviour.started = true;
                behaviour.SendMessage("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b != null && b.isActiveAndEnabled && b.started))
            {
                behaviour.SendMessage("Update");
            }

            RenderPipelineAsset asset = QualitySettings.renderPipeline ?? GraphicsSettings.renderPipelineAsset;
            if (asset == null)
            {
                return;
            }
            if (RenderPipelineManager.currentPipeline == null || RenderPipelineManager.currentAsset != asset)
            {
                RenderPipelineManager.currentAsset = asset;
                RenderPipelineManager.currentPipeline = asset.CreatePipeline();
            }
            Camera[] cameras = Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray();
            RenderPipelineManager.currentPipeline.Render(new ScriptableRenderContext(), cameras);
        }
    }
}
