/*
 * Upscaler choice: Off for none, or FSR2.
 */
namespace LethalGraphics.Configuration
{
    public enum UpscalerMode
    {
        Off,
        FSR2
    }
}
