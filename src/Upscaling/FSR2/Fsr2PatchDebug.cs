/*
 * Reports whether upscaler debug logging is on, treating a missing config entry as off.
 */
using LethalGraphics.Configuration;

namespace LethalGraphics.Upscaling.FSR2
{
    internal static class FSR2PatchDebug
    {
        public static bool Enabled =>
            ModConfig.UpscalerDebug != null &&
            ModConfig.UpscalerDebug.Value;
    }
}
