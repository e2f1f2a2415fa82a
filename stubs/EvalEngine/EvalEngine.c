/*
 * Stand-in for EvalEngine.dll, the native pass/fail rule engine of FiberChekPRO (not in the repo).
 * It exports what EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.CLibEvaluationEngine calls, with the
 * same structures. EvaluateZoneRules counts the features in each active zone by the limits the caller
 * gives (the profile's): a feature lies in a zone when its radial extent overlaps the zone's ring and
 * is not wholly inside the zone's exclusion ring. A particle below a zone's minimum size, or a scratch
 * narrower than its minimum width, is counted as ignored; the others count as dirt or chip and as
 * defects, with their sums, and each one over a per-feature maximum counts as over the maximum. Every
 * limit broken sets its bit (ZoneResultInfo) in the zone's IsFail. A feature passes unless it counts in a
 * zone that fails; a scratch gets the bits of the zones it lies in. GetFeatures hands out a copy of the
 * features of the last evaluation.
 * Build: cc -shared -fPIC -O2 -o EvalEngine.dll EvalEngine.c
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.Feature: 52 bytes, the union at offset 16. */
typedef struct { int32_t Kind; float XCentroidUM, YCentroidUM, MinRadiusHoleUM, MaxRadiusHoleUM, DiameterUM, AreaUM2, Contrast; } PARTICLE_DATA;
typedef struct { int32_t Polarity; float X1UM, Y1UM, X2UM, Y2UM, LengthUM, WidthUM, Quality; uint8_t IntersectsCore, Zones; } SCRATCH_DATA;
typedef struct { uint8_t Passes; float MinRadiusUM, MaxRadiusUM; int32_t Type;
                 union { PARTICLE_DATA Particle; SCRATCH_DATA Scratch; } Data; } FEATURE;

typedef struct { int32_t IsActive; char Name[41]; float IdUM, OdUM; int32_t Color, HasExclusionZone; float ExclusionIdUM, ExclusionOdUM;
                 float MaxDirtDiamUM, MaxDirtAreaUM2, MaxSumDirtDiamUM, MaxSumDirtAreaUM2, MinDirtDiamUM, MinDirtAreaUM2; int32_t MaxNumDirt;
                 float MaxChipExtentUM, MaxChipDiamUM, MaxChipAreaUM2, MaxSumChipExtentUM, MaxSumChipDiamUM, MaxSumChipAreaUM2,
                       MinChipExtentUM, MinChipDiamUM, MinChipAreaUM2; int32_t MaxNumChip;
                 float MaxDefectDiamUM, MaxSumDefectAreaUM2, MinDefectDiamUM; int32_t MaxNumDefect;
                 float MaxScratchWidthUM, MinScratchWidthUM; int32_t MaxNumScratch; } ZONE;

typedef struct { int32_t IsFail; float SumDirtDiam, SumDirtArea; int32_t NumDirt, NumOverMaxDirt, NumIgnoredDirt;
                 float SumChipExtent, SumChipDiam, SumChipArea; int32_t NumChip, NumOverMaxChip, NumIgnoredChip;
                 float SumDefectArea; int32_t NumDefect, NumOverMaxDefect, NumIgnoredDefect;
                 int32_t NumScratch, NumOverMaxScratch, NumIgnoredScratch; } ZONE_RESULT;
_Static_assert(sizeof(FEATURE) == 52 && sizeof(ZONE) == 168 && sizeof(ZONE_RESULT) == 76, "layouts must match the managed structs");

enum { TYPE_PARTICLE = 1, TYPE_SCRATCH = 2, KIND_CHIP = 1 };
/* ZoneResultInfo bits */
enum { MAX_DIRT_DIAM = 0x1, MAX_DIRT_AREA = 0x2, SUM_DIRT_DIAM = 0x4, SUM_DIRT_AREA = 0x8, NUM_DIRT = 0x10,
       MAX_CHIP_EXTENT = 0x20, MAX_CHIP_DIAM = 0x40, MAX_CHIP_AREA = 0x80, SUM_CHIP_EXTENT = 0x100, SUM_CHIP_DIAM = 0x200,
       SUM_CHIP_AREA = 0x400, NUM_CHIP = 0x800, MAX_DEFECT_DIAM = 0x1000, SUM_DEFECT_AREA = 0x2000, NUM_DEFECT = 0x4000,
       NUM_SCRATCH = 0x8000, MAX_SCRATCH_WIDTH = 0x10000 };

static FEATURE *lastFeatures;
static int lastNumFeatures;

static int inZone(const FEATURE *f, const ZONE *z)
{
    if (f->MaxRadiusUM < z->IdUM / 2 || f->MinRadiusUM >= z->OdUM / 2) return 0;
    return !(z->HasExclusionZone && f->MinRadiusUM >= z->ExclusionIdUM / 2 && f->MaxRadiusUM <= z->ExclusionOdUM / 2);
}

/* Counts one feature in a zone; returns 1 when it counts (is not ignored). */
static int count(const FEATURE *f, const ZONE *z, ZONE_RESULT *r)
{
    if (f->Type == TYPE_SCRATCH)
    {
        float width = f->Data.Scratch.WidthUM;
        if (width < z->MinScratchWidthUM) { r->NumIgnoredScratch++; return 0; }
        r->NumScratch++;
        if (width > z->MaxScratchWidthUM) { r->NumOverMaxScratch++; r->IsFail |= MAX_SCRATCH_WIDTH; }
        return 1;
    }
    const PARTICLE_DATA *p = &f->Data.Particle;
    float diam = p->DiameterUM, area = p->AreaUM2, extent = f->MaxRadiusUM - f->MinRadiusUM;
    int counts = 0;
    if (diam < z->MinDefectDiamUM) r->NumIgnoredDefect++;
    else
    {
        counts = 1;
        r->NumDefect++;
        r->SumDefectArea += area;
        if (diam > z->MaxDefectDiamUM) { r->NumOverMaxDefect++; r->IsFail |= MAX_DEFECT_DIAM; }
    }
    if (p->Kind == KIND_CHIP)
    {
        if (diam < z->MinChipDiamUM || area < z->MinChipAreaUM2 || extent < z->MinChipExtentUM) { r->NumIgnoredChip++; return counts; }
        int over = (diam > z->MaxChipDiamUM ? MAX_CHIP_DIAM : 0) | (area > z->MaxChipAreaUM2 ? MAX_CHIP_AREA : 0) |
                   (extent > z->MaxChipExtentUM ? MAX_CHIP_EXTENT : 0);
        r->NumChip++;
        r->SumChipDiam += diam;
        r->SumChipArea += area;
        r->SumChipExtent += extent;
        if (over) { r->NumOverMaxChip++; r->IsFail |= over; }
        return 1;
    }
    if (diam < z->MinDirtDiamUM || area < z->MinDirtAreaUM2) { r->NumIgnoredDirt++; return counts; }
    int over = (diam > z->MaxDirtDiamUM ? MAX_DIRT_DIAM : 0) | (area > z->MaxDirtAreaUM2 ? MAX_DIRT_AREA : 0);
    r->NumDirt++;
    r->SumDirtDiam += diam;
    r->SumDirtArea += area;
    if (over) { r->NumOverMaxDirt++; r->IsFail |= over; }
    return 1;
}

int EvaluateZoneRules(FEATURE *features, int numFeatures, ZONE *zones, ZONE_RESULT *zoneResults, int numZones)
{
    char *counted = calloc((size_t)numFeatures + 1, 1);
    if (numFeatures < 0 || numZones < 0 || !counted) { free(counted); return -1; }
    for (int i = 0; i < numFeatures; i++) features[i].Passes = 1;
    for (int z = 0; z < numZones; z++)
    {
        ZONE *zone = &zones[z];
        ZONE_RESULT *r = &zoneResults[z];
        memset(r, 0, sizeof(*r));
        if (!zone->IsActive) continue;
        for (int i = 0; i < numFeatures; i++)
        {
            counted[i] = inZone(&features[i], zone) && count(&features[i], zone, r);
            if (inZone(&features[i], zone) && features[i].Type == TYPE_SCRATCH && z < 8) features[i].Data.Scratch.Zones |= 1 << z;
        }
        r->IsFail |= (r->SumDirtDiam > zone->MaxSumDirtDiamUM ? SUM_DIRT_DIAM : 0) | (r->SumDirtArea > zone->MaxSumDirtAreaUM2 ? SUM_DIRT_AREA : 0) |
                     (r->NumDirt > zone->MaxNumDirt ? NUM_DIRT : 0) | (r->SumChipExtent > zone->MaxSumChipExtentUM ? SUM_CHIP_EXTENT : 0) |
                     (r->SumChipDiam > zone->MaxSumChipDiamUM ? SUM_CHIP_DIAM : 0) | (r->SumChipArea > zone->MaxSumChipAreaUM2 ? SUM_CHIP_AREA : 0) |
                     (r->NumChip > zone->MaxNumChip ? NUM_CHIP : 0) | (r->SumDefectArea > zone->MaxSumDefectAreaUM2 ? SUM_DEFECT_AREA : 0) |
                     (r->NumDefect > zone->MaxNumDefect ? NUM_DEFECT : 0) | (r->NumScratch > zone->MaxNumScratch ? NUM_SCRATCH : 0);
        for (int i = 0; i < numFeatures; i++)
            if (r->IsFail && counted[i]) features[i].Passes = 0;
    }
    free(counted);
    free(lastFeatures);
    lastNumFeatures = 0;
    lastFeatures = numFeatures > 0 ? malloc((size_t)numFeatures * sizeof(FEATURE)) : NULL;
    if (lastFeatures)
    {
        memcpy(lastFeatures, features, (size_t)numFeatures * sizeof(FEATURE));
        lastNumFeatures = numFeatures;
    }
    return 0;
}

int GetFeatures(FEATURE **features)
{
    *features = lastNumFeatures > 0 ? malloc((size_t)lastNumFeatures * sizeof(FEATURE)) : NULL;
    if (!*features) return 0;
    memcpy(*features, lastFeatures, (size_t)lastNumFeatures * sizeof(FEATURE));
    return lastNumFeatures;
}

void ReleaseFeatures(FEATURE **features)
{
    free(*features);
    *features = NULL;
}
