/*
 * Stand-in for ImageEngine.dll, the native fiber image analysis engine of FiberChekPRO (not in the repo).
 * It exports the functions that EVTARA.FIT.FiberChek.Inspection.PInvokeSupport.CLibEvaluationAPI calls,
 * with the same structures, and does the plainest work that lets the inspection pipeline run:
 * it finds the fiber as the bright disk of the image (threshold halfway between the mean and the
 * brightest gray level; centre of gravity and the diameter of a disk of the same area) and reports
 * no defects or scratches. Build: cc -shared -fPIC -O2 -o ImageEngine.dll ImageEngine.c
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>

typedef struct { float DirtSensitivity, ChipSensitivity, FerruleSensitivity, ScratchSensitivity, CoreDiamUM,
                 CladdingDiamUM, MaxZoneDiamUM, MinCentrationUM;
                 int32_t ShowOutlinePixels, FindScratches, FindDarkScratches, MaxScratches, FiberKind, IsLowMagPass, FindCenter;
                 float XCenterPix, YCenterPix; int32_t MicroscopeType; } ANALYSIS_CONTROL;
typedef struct { float XCenterPix, YCenterPix, FiberDiameterPix, CoreSaturation; int32_t NumFeatures; } ANALYSIS_RESULTS;
typedef struct { uint32_t Width, Height; float NMPerPixel; int32_t Flags; void *DataHandle; } IMAGE;

enum { IMAGE_SUCCESS = 0, IMAGE_FAIL = -1, FIBER_NOT_FOUND = -2 };
#define MAX_CONTEXTS 64

typedef struct { int used; int maxPixels; uint32_t width, height; unsigned char *pixels; } CONTEXT;
static CONTEXT contexts[MAX_CONTEXTS];

static CONTEXT *context(uint32_t handle)
{
    return handle >= 1 && handle <= MAX_CONTEXTS && contexts[handle - 1].used ? &contexts[handle - 1] : NULL;
}

uint32_t NewProcContext(int maxImagePixels)
{
    for (uint32_t i = 0; i < MAX_CONTEXTS; i++)
    {
        if (!contexts[i].used)
        {
            memset(&contexts[i], 0, sizeof(CONTEXT));
            contexts[i].used = 1;
            contexts[i].maxPixels = maxImagePixels;
            return i + 1;
        }
    }
    return 0;
}

int ReleaseProcContext(uint32_t handle)
{
    CONTEXT *c = context(handle);
    if (!c) return IMAGE_FAIL;
    free(c->pixels);
    memset(c, 0, sizeof(CONTEXT));
    return IMAGE_SUCCESS;
}

int EnhanceImageContrast(uint32_t width, uint32_t height, const unsigned char *lookupTable, const unsigned char *src, unsigned char *dst)
{
    for (size_t i = 0; i < (size_t)width * height; i++) dst[i] = lookupTable[src[i]];
    return IMAGE_SUCCESS;
}

int LoadInputImage(uint32_t handle, IMAGE *header, const unsigned char *data)
{
    CONTEXT *c = context(handle);
    size_t n = (size_t)header->Width * header->Height;
    if (!c || !data || n == 0) return IMAGE_FAIL;
    free(c->pixels);
    c->pixels = malloc(n);
    if (!c->pixels) return IMAGE_FAIL;
    memcpy(c->pixels, data, n);
    c->width = header->Width;
    c->height = header->Height;
    return IMAGE_SUCCESS;
}

int FindHole(uint32_t handle, ANALYSIS_CONTROL control, ANALYSIS_RESULTS *results)
{
    CONTEXT *c = context(handle);
    size_t n, i;
    double sum = 0, sx = 0, sy = 0, count = 0, saturated = 0;
    int max = 0, threshold;
    memset(results, 0, sizeof(*results));
    if (!c || !c->pixels) return IMAGE_FAIL;
    n = (size_t)c->width * c->height;
    for (i = 0; i < n; i++) { sum += c->pixels[i]; if (c->pixels[i] > max) max = c->pixels[i]; }
    threshold = (int)((sum / n + max) / 2);
    for (i = 0; i < n; i++)
    {
        if (c->pixels[i] > threshold)
        {
            sx += i % c->width; sy += i / c->width; count++;
            if (c->pixels[i] == 255) saturated++;
        }
    }
    if (count < 16 || max - sum / n < 16) return FIBER_NOT_FOUND;
    results->XCenterPix = (float)(sx / count);
    results->YCenterPix = (float)(sy / count);
    results->FiberDiameterPix = (float)(2.0 * sqrt(count / M_PI));
    results->CoreSaturation = (float)(100.0 * saturated / count);
    return IMAGE_SUCCESS;
}

int AnalyzeFiber(uint32_t handle, ANALYSIS_CONTROL control, ANALYSIS_RESULTS *results, int32_t *featureMap)
{
    int rc = FindHole(handle, control, results);
    CONTEXT *c = context(handle);
    if (rc == IMAGE_SUCCESS && featureMap && c) memset(featureMap, 0, (size_t)c->width * c->height * sizeof(int32_t));
    results->NumFeatures = 0;
    return rc;
}

int GetFeatureList(uint32_t handle, int maxNumFeatures, void *featureList)
{
    return context(handle) ? 0 : IMAGE_FAIL;
}

static int blank(uint32_t handle, int32_t *image)
{
    CONTEXT *c = context(handle);
    if (!c) return IMAGE_FAIL;
    if (image) memset(image, 0, (size_t)c->width * c->height * sizeof(int32_t));
    return IMAGE_SUCCESS;
}

int HoughImage(uint32_t handle, ANALYSIS_CONTROL control, int32_t *image, int dir) { return blank(handle, image); }
int ShowAnalysisImage(uint32_t handle, ANALYSIS_CONTROL control, int index, int32_t *image) { return blank(handle, image); }
int ThinnedStrengthImage(uint32_t handle, ANALYSIS_CONTROL control, int32_t *image) { return blank(handle, image); }
int FeatureMap2Image(uint32_t handle, ANALYSIS_CONTROL control, int32_t *image) { return blank(handle, image); }
int GetProcBuffer(uint32_t handle, int index, int32_t *image) { return blank(handle, image); }
int GetScratchImageBuffer(uint32_t handle, int index, int32_t *image) { return blank(handle, image); }

int FindScratchImage(uint32_t handle, ANALYSIS_CONTROL control, ANALYSIS_RESULTS *results, int32_t *image, int scratchIndex)
{
    int rc = FindHole(handle, control, results);
    blank(handle, image);
    return rc;
}
