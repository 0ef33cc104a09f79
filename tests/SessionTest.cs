using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using LethalGraphics.Core;
using LethalGraphics.Example;
using LethalGraphics.Lighting;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The plug-in is loaded once per process, so the tests share it and run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LethalGraphics.Tests
{
    /// <summary>
    /// Loads the plug-in once through the example host, against a config file that already holds
    /// saved values. Each test starts as the game does before its first round, and gets a round and
    /// config changes that are undone after it.
    /// </summary>
    public abstract class SessionTest : IDisposable
    {
        public static readonly string ConfigFolder = Path.Combine(Path.GetTempPath(), "lethalgraphics-tests-" + Guid.NewGuid().ToString("N"));
        private static bool _loaded;
        private readonly List<Action> _undo = new List<Action>();
        private Round _round;

        protected SessionTest()
        {
            if (!_loaded)
            {
                _loaded = true;
                Directory.CreateDirectory(ConfigFolder);
                File.WriteAllText(Path.Combine(ConfigFolder, "melvezo.LethalGraphics.cfg"),
                    "[Resolution]\nResolutionScale = 3.0\nAntiAliasingType = smaa\n\n[Weather]\nStormExposureOffset = -0.5\n");
                Paths.ConfigPath = ConfigFolder;
                GameHost.StartEngine();
                GameHost.LoadPlugins(typeof(Plugin).Assembly);
            }

            // No lighting manager, no round manager and no camera switch seen yet.
            UnityEngine.Object.Destroy(LightingManager.Instance?.gameObject);
            typeof(LightingManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(RoundManager).GetProperty(nameof(RoundManager.Instance)).SetValue(null, null);
            typeof(CameraSwitchTracker).GetProperty(nameof(CameraSwitchTracker.CurrentCameraName)).SetValue(null, null);
        }

        protected Round StartRound(string planetName = "Experimentation", LevelWeatherType weather = LevelWeatherType.None, int frames = 1)
        {
            _round = GameHost.StartRound(planetName, weather);
            GameHost.RunFrames(frames);
            return _round;
        }

        protected static T VolumeComponent<T>() where T : VolumeComponent =>
            LightingManager.Instance.GetComponent<Volume>().sharedProfile.components.OfType<T>().Single();

        protected void Set<T>(ConfigEntry<T> entry, T value)
        {
            T previous = entry.Value;
            _undo.Add(() => entry.Value = previous);
            entry.Value = value;
        }

        protected void Undo(Action action) => _undo.Add(action);

        protected static string CaptureConsole(Action action)
        {
            TextWriter previous = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(previous);
            }
            return writer.ToString();
        }

        public void Dispose()
        {
            if (_round != null)
            {
                GameHost.EndRound(_round);
            }
            for (int i = _undo.Count - 1; i >= 0; i--)
            {
                _undo[i]();
            }
        }
    }
}
