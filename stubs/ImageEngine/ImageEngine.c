/*
 * Stand-in for ImageEngine.dll, the native fiber image analysis engine of FiberChekPRO (not in the repo).
 * It exports the functions that EVTARA.FIT.FiberChek.Inspection.PInvokeSupport.CLibEvaluationAPI calls,
 * with the same structures. FindHole finds the fiber as the bright disk of the image (threshold halfway
 * between the mean and the brightest gray level; centre of gravity, or the centre the caller gives when
 * FindCenter is 0, and the diameter of a disk of the same area). AnalyzeFiber then, except on the
 * low-magnification pass (which only finds the cladding), finds the dark features inside the disk:
 * pixels darker than the mean of the disk around them by more than a share of it that the dirt
 * sensitivity sets (a quarter at 0.5), joined into blobs. A blob is a dark particle (dirt) with its
 * centroid, radial extent, area and the diameter of a disk of the same area; a blob at least five
 * times as long as it is wide is a dark scratch when the caller asks for scratches (up to MaxScratches);
 * FindDarkScratches is not read, as every feature found is dark.
 * Positions are micrometres from the fiber centre, x to the right and y down the image. The feature map
 * holds -1 outside the disk, 1 inside it and n + 2 on the pixels of feature n.
 * Build: cc -shared -fPIC -O2 -o ImageEngine.dll ImageEngine.c -lm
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
/* EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature: 52 bytes, the union at offset 16. */
typedef struct { int32_t Kind; float XCentroidUM, YCentroidUM, MinRadiusHoleUM, MaxRadiusHoleUM, DiameterUM, AreaUM2, Contrast; } PARTICLE_DATA;
typedef struct { int32_t Polarity; float X1UM, Y1UM, X2UM, Y2UM, LengthUM, WidthUM, Quality; uint8_t IntersectsCore, Zones; } SCRATCH_DATA;
typedef struct { uint8_t Passes; float MinRadiusUM, MaxRadiusUM; int32_t Type;
                 union { PARTICLE_DATA Particle; SCRATCH_DATA Scratch; } Data; } FEATURE;
_Static_assert(sizeof(FEATURE) == 52, "FEATURE must match the managed Feature");

enum { IMAGE_SUCCESS = 0, IMAGE_FAIL = -1, FIBER_NOT_FOUND = -2 };
enum { TYPE_PARTICLE = 1, TYPE_SCRATCH = 2, KIND_DIRT = 0, POLARITY_DARK = 1 };
#define MAX_CONTEXTS 64
#define MAX_FEATURES 256

typedef struct { int used; int maxPixels; uint32_t width, height; float umPerPixel; unsigned char *pixels;
                 int numFeatures; FEATURE features[MAX_FEATURES]; } CONTEXT;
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
    c->umPerPixel = header->NMPerPixel / 1000;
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
    results->XCenterPix = control.FindCenter ? (float)(sx / count) : control.XCenterPix;
    results->YCenterPix = control.FindCenter ? (float)(sy / count) : control.YCenterPix;
    results->FiberDiameterPix = (float)(2.0 * sqrt(count / M_PI));
    results->CoreSaturation = (float)(100.0 * saturated / count);
    return IMAGE_SUCCESS;
}

/* Mean of the disk pixels in the square of half-size k around (x, y), from the integral images of their values and count. */
static double surroundings(const double *sum, const double *count, int w, int h, int k, int x, int y)
{
    int x0 = x > k ? x - k : 0, y0 = y > k ? y - k : 0, x1 = x + k + 1 < w ? x + k + 1 : w, y1 = y + k + 1 < h ? y + k + 1 : h;
    size_t a = (size_t)y0 * (w + 1) + x0, b = (size_t)y0 * (w + 1) + x1, c = (size_t)y1 * (w + 1) + x0, d = (size_t)y1 * (w + 1) + x1;
    double n = count[d] - count[b] - count[c] + count[a];
    return n > 0 ? (sum[d] - sum[b] - sum[c] + sum[a]) / n : 0;
}

/* Joins the dark pixels (map 0) 8-connected to pixel i into one blob labelled label and lists it as a feature. */
static void addBlob(CONTEXT *c, ANALYSIS_CONTROL *control, ANALYSIS_RESULTS *results, int32_t *map, int *stack, size_t i,
                    const double *sum, const double *count, int k, int *numScratches)
{
    int w = (int)c->width, h = (int)c->height, top = 0;
    int32_t label = c->numFeatures < MAX_FEATURES ? c->numFeatures + 2 : 1;
    double cx = results->XCenterPix, cy = results->YCenterPix, um = c->umPerPixel;
    double n = 0, sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0, contrast = 0, r2min = 1e30, r2max = 0;
    map[i] = label;
    stack[top++] = (int)i;
    while (top > 0)
    {
        int p = stack[--top], x = p % w, y = p / w;
        double r2 = (x - cx) * (x - cx) + (y - cy) * (y - cy);
        n++; sx += x; sy += y; sxx += (double)x * x; syy += (double)y * y; sxy += (double)x * y;
        contrast += surroundings(sum, count, w, h, k, x, y) - c->pixels[p];
        if (r2 < r2min) r2min = r2;
        if (r2 > r2max) r2max = r2;
        for (int dy = -1; dy <= 1; dy++)
            for (int dx = -1; dx <= 1; dx++)
                if (x + dx >= 0 && x + dx < w && y + dy >= 0 && y + dy < h && map[p + dy * w + dx] == 0)
                {
                    map[p + dy * w + dx] = label;
                    stack[top++] = p + dy * w + dx;
                }
    }
    if (label == 1) return;

    /* Length along the main axis from the spread of the pixels (exact for a straight line of pixels), width from the area. */
    double mx = sx / n, my = sy / n, vxx = sxx / n - mx * mx, vyy = syy / n - my * my, vxy = sxy / n - mx * my;
    double spread = (vxx + vyy) / 2 + sqrt((vxx - vyy) * (vxx - vyy) / 4 + vxy * vxy);
    double angle = atan2(2 * vxy, vxx - vyy) / 2, length = sqrt(12 * spread + 1), width = n / length;
    FEATURE *f = &c->features[c->numFeatures++];
    memset(f, 0, sizeof(*f));
    f->MinRadiusUM = (float)(sqrt(r2min) * um);
    f->MaxRadiusUM = (float)(sqrt(r2max) * um);
    if (control->FindScratches && length >= 5 * width && *numScratches < control->MaxScratches)
    {
        SCRATCH_DATA *s = &f->Data.Scratch;
        double hx = cos(angle) * length / 2, hy = sin(angle) * length / 2;
        (*numScratches)++;
        f->Type = TYPE_SCRATCH;
        s->Polarity = POLARITY_DARK;
        s->X1UM = (float)((mx - hx - cx) * um);
        s->Y1UM = (float)((my - hy - cy) * um);
        s->X2UM = (float)((mx + hx - cx) * um);
        s->Y2UM = (float)((my + hy - cy) * um);
        s->LengthUM = (float)(length * um);
        s->WidthUM = (float)(width * um);
        s->Quality = (float)(contrast / n);
        s->IntersectsCore = f->MinRadiusUM < control->CoreDiamUM / 2;
    }
    else
    {
        PARTICLE_DATA *d = &f->Data.Particle;
        f->Type = TYPE_PARTICLE;
        d->Kind = KIND_DIRT;
        d->XCentroidUM = (float)((mx - cx) * um);
        d->YCentroidUM = (float)((my - cy) * um);
        d->MinRadiusHoleUM = f->MinRadiusUM;
        d->MaxRadiusHoleUM = f->MaxRadiusUM;
        d->DiameterUM = (float)(2 * sqrt(n / M_PI) * um);
        d->AreaUM2 = (float)(n * um * um);
        d->Contrast = (float)(contrast / n);
    }
}

int AnalyzeFiber(uint32_t handle, ANALYSIS_CONTROL control, ANALYSIS_RESULTS *results, int32_t *featureMap)
{
    int rc = FindHole(handle, control, results);
    CONTEXT *c = context(handle);
    if (rc != IMAGE_SUCCESS) return rc;
    int w = (int)c->width, h = (int)c->height, k, numScratches = 0;
    size_t n = (size_t)w * h, i;
    double cx = results->XCenterPix, cy = results->YCenterPix, r = results->FiberDiameterPix / 2;
    double sensitivity = control.DirtSensitivity < 0 ? 0 : control.DirtSensitivity > 1 ? 1 : control.DirtSensitivity;
    int32_t *map = malloc(n * sizeof(int32_t));
    int *stack = malloc(n * sizeof(int));
    double *sum = calloc((size_t)(w + 1) * (h + 1), sizeof(double)), *count = calloc((size_t)(w + 1) * (h + 1), sizeof(double));
    if (!map || !stack || !sum || !count) { free(map); free(stack); free(sum); free(count); return IMAGE_FAIL; }

    /* The disk (1) and what lies outside it (-1), and the integral images of the disk pixels. */
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++)
        {
            int inside = (x - cx) * (x - cx) + (y - cy) * (y - cy) < r * r;
            size_t at = (size_t)(y + 1) * (w + 1) + x + 1;
            map[(size_t)y * w + x] = inside ? 1 : -1;
            sum[at] = sum[at - 1] + sum[at - w - 1] - sum[at - w - 2] + (inside ? c->pixels[(size_t)y * w + x] : 0);
            count[at] = count[at - 1] + count[at - w - 1] - count[at - w - 2] + inside;
        }

    /* Dark pixels (0), two pixels in from the rim; then each blob of them becomes a feature. */
    c->numFeatures = 0;
    k = r / 3 > 3 ? (int)(r / 3) : 3;
    if (!control.IsLowMagPass)
    {
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                if ((x - cx) * (x - cx) + (y - cy) * (y - cy) < (r - 2) * (r - 2) &&
                    c->pixels[(size_t)y * w + x] < surroundings(sum, count, w, h, k, x, y) * (1 - (1 - sensitivity) / 2) - 1)
                    map[(size_t)y * w + x] = 0;
        for (i = 0; i < n; i++)
            if (map[i] == 0) addBlob(c, &control, results, map, stack, i, sum, count, k, &numScratches);
    }
    if (featureMap) memcpy(featureMap, map, n * sizeof(int32_t));
    results->NumFeatures = c->numFeatures;
    free(map); free(stack); free(sum); free(count);
    return IMAGE_SUCCESS;
}

int GetFeatureList(uint32_t handle, int maxNumFeatures, FEATURE *featureList)
{
    CONTEXT *c = context(handle);
    int n;
    if (!c) return IMAGE_FAIL;
    n = maxNumFeatures < c->numFeatures ? maxNumFeatures : c->numFeatures;
    if (n > 0) memcpy(featureList, c->features, (size_t)n * sizeof(FEATURE));
    return n;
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
