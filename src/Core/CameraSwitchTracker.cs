/*
 * Captures the active camera name from the game's log. A Harmony prefix runs before each
 * Debug.Log(object) call. When the message is a string that starts with the switch prefix, the
 * text up to the next single quote is stored in CurrentCameraName. The name stays null until such
 * a message is seen.
 */
using HarmonyLib;
using LethalGraphics.Configuration;

namespace LethalGraphics.Core
{
    // Tracks the name of the camera that the game's "Switch camera to '...'"
    // Debug.Log message currently reports as active.
    internal static class CameraSwitchTracker
    {
        public static string CurrentCameraName { get; private set; }

        private const string SwitchMessagePrefix = "Switch camera to '";

        [HarmonyPatch(typeof(UnityEngine.Debug), nameof(UnityEngine.Debug.Log), new System.Type[] { typeof(object) })]
        internal static class DebugLogPatch
        {
            private static void Prefix(object message)
            {
                if (!(message is string text))
                {
                    return;
                }

                if (!text.StartsWith(SwitchMessagePrefix))
                {
                    return;
                }

                int nameStart = SwitchMessagePrefix.Length;
                int nameEnd = text.IndexOf('\'', nameStart);
                // Rejects a missing closing quote (-1) and an empty name such as "Switch camera to
                // ''", which keeps the previous name.
                if (nameEnd <= nameStart)
                {
                    return;
                }

                string parsedName = text.Substring(nameStart, nameEnd - nameStart);
                CurrentCameraName = parsedName;

                if (ModConfig.Debug.Value)
                {
                    Plugin.Log.LogInfo($"CameraSwitchTracker observed active camera: '{parsedName}'.");
                }
            }
        }
    }
}
