/*
 * Five upscaler quality levels, numbered 0 (NativeAA) to 4 (UltraPerformance).
 */
namespace LethalGraphics.Configuration
{
    public enum UpscalerQuality
    {
        NativeAA,
        Quality,
        Balanced,
        Performance,
        UltraPerformance
    }
}
