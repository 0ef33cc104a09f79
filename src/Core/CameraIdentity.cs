using UnityEngine;

namespace LethalGraphics.Core
{
    // Resolves whether a given Unity camera is the primary view camera.
    //
    // The active camera name is the one last reported by the game's
    // camera-switch log message, as observed by CameraSwitchTracker. Until a
    // switch has been observed, a camera named "MainCamera" is treated as the
    // primary view.
    internal static class CameraIdentity
    {
        public static bool IsPrimaryViewCamera(Camera camera)
        {
            if (camera == null)
            {
                return false;
            }

            string current = CameraSwitchTracker.CurrentCameraName;
            // A null or empty name means no switch has been observed yet.
            if (string.IsNullOrEmpty(current))
            {
                return camera.name == "MainCamera";
            }

            // Matching is exact and case-sensitive. Every camera sharing the reported name counts
            // as primary.
            return camera.name == current;
        }
    }
}
