/* Stand-in for the native FSR2 upscaler plug-in (FSR2UnityPlugin): checks what it is given, counts the
   render events that pass and fail (FSR2StandInGetEventCounts, stand-in only), draws nothing. */
#include <stdint.h>
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))

/* Layouts mirror LethalGraphics.Upscaling.FSR2.FSR2Native (LayoutKind.Sequential). */
typedef struct
{
    uint32_t flags;
    uint32_t displaySize[2];
} InitializeParam;

typedef struct
{
    void *colorOpaqueOnly;
    void *colorPreUpscale;
    void *outReactive;
    uint32_t renderSize[2];
    float scale;
    float cutoffThreshold;
    float binaryValue;
    uint32_t flags;
} GenReactiveParam;

typedef struct
{
    void *color;
    void *depth;
    void *motionVectors;  /* optional */
    void *reactive;       /* optional */
    void *transparencyAndComposition;
    void *output;
    float motionVectorScale[2];
    uint32_t renderSize[2];
    uint8_t enableSharpening; /* C# bool marshalled as U1 */
    float sharpness;
    float frameTimeDeltaInSec;
    float cameraNear;
    float cameraFar;
    float cameraFov;
    float preExposure;
    float jitterOffset[2];
    uint8_t reset;
} ExecuteParam;

enum { EVENT_DISPATCH = 1, EVENT_GEN_REACTIVE = 2 };

static struct
{
    int created;
    uint32_t flags;
    uint32_t displaySize[2];
} g_context;

static GenReactiveParam g_reactive;
static ExecuteParam g_execute;
static uint32_t g_jitterIndex;

/* Render events that passed their checks, by event id, those that failed, and the last id that passed. */
static int32_t g_passed[3], g_failed, g_lastPassed;

static void fail(const char *what)
{
    g_failed++;
    fprintf(stderr, "FSR2 stand-in: %s\n", what);
}

static void OnRenderEvent(int eventId)
{
    int32_t failed = g_failed;
    if (eventId == EVENT_GEN_REACTIVE)
    {
        if (!g_context.created)
            fail("reactive mask without context");
        else if (!g_reactive.colorOpaqueOnly || !g_reactive.colorPreUpscale || !g_reactive.outReactive)
            fail("reactive mask with a null texture");
    }
    else if (eventId == EVENT_DISPATCH)
    {
        const ExecuteParam *p = &g_execute;
        if (!g_context.created)
            fail("dispatch without context");
        else if (!p->color || !p->depth || !p->output)
            fail("dispatch with a null color, depth or output texture");
        else if (p->renderSize[0] == 0 || p->renderSize[1] == 0 ||
                 p->renderSize[0] > g_context.displaySize[0] || p->renderSize[1] > g_context.displaySize[1])
            fail("dispatch with a render size that is zero or larger than the display size");
    }
    else
    {
        fail("unknown render event");
    }
    if (g_failed == failed)
    {
        g_passed[eventId]++;
        g_lastPassed = eventId;
    }
}

/* Stand-in only, not an export of the real plug-in: writes the reactive-mask events that passed,
   the dispatches that passed, the events that failed and the id of the last one that passed. */
EXPORT void FSR2StandInGetEventCounts(int32_t *counts)
{
    counts[0] = g_passed[EVENT_GEN_REACTIVE];
    counts[1] = g_passed[EVENT_DISPATCH];
    counts[2] = g_failed;
    counts[3] = g_lastPassed;
}

EXPORT void *FSR2GetRenderEventFunc(void)
{
    return (void *)&OnRenderEvent;
}

EXPORT void FSR2Initialize(InitializeParam param)
{
    g_context.flags = param.flags;
    g_context.displaySize[0] = param.displaySize[0];
    g_context.displaySize[1] = param.displaySize[1];
    g_context.created = 1;
    g_jitterIndex = 0;
}

/* Radical inverse of index in the given base, in [0, 1). */
static float halton(uint32_t index, uint32_t base)
{
    float result = 0.0f, f = 1.0f;
    while (index > 0)
    {
        f /= (float)base;
        result += f * (float)(index % base);
        index /= base;
    }
    return result;
}

EXPORT void FSR2GetProjectionMatrixJitterOffset(uint32_t renderWidth, uint32_t renderHeight, uint32_t displayWidth, float *output)
{
    if (renderWidth == 0 || renderHeight == 0 || displayWidth == 0 || !output)
        return; /* output keeps the caller's values */

    float ratio = (float)displayWidth / (float)renderWidth;
    float phases = 8.0f * ratio * ratio;
    uint32_t count = (uint32_t)phases;
    if ((float)count < phases)
        count++; /* ceil */
    if (count == 0)
        count = 1;

    uint32_t index = g_jitterIndex % count;
    g_jitterIndex = index + 1;
    output[0] = halton(index + 1, 2) - 0.5f;
    output[1] = halton(index + 1, 3) - 0.5f;
}

EXPORT void FSR2GenReactiveMask(GenReactiveParam param)
{
    g_reactive = param;
}

EXPORT void FSR2Execute(ExecuteParam param)
{
    g_execute = param;
}
