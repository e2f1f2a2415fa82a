/*
 * Stand-in for EvalEngine.dll, the native pass/fail rule engine of FiberChekPRO (not in the repo).
 * It exports what EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport.CLibEvaluationEngine calls. The image
 * engine stand-in reports no features, so every zone result stays as the caller passed it in
 * (zero counts, passing); the feature list it keeps is empty.
 * Build: cc -shared -fPIC -O2 -o EvalEngine.dll EvalEngine.c
 */
#include <stddef.h>

int EvaluateZoneRules(void *features, int numFeatures, void *zones, void *zoneResults, int numZones)
{
    return numZones >= 0 && numFeatures >= 0 ? 0 : -1;
}

int GetFeatures(void **features)
{
    *features = NULL;
    return 0;
}

void ReleaseFeatures(void **features)
{
    *features = NULL;
}
