/*
 * Result of one test: status, time, comment, location, and a free-form data object that subclasses
 * narrow to a typed form.
 */
using System;

namespace EVTARA.FIT.Zalronex.Cdm
{
    public class CdmResults : JsonObject
    {
        public CdmResultStatus Status { get; set; }
        public DateTimeOffset TestTime { get; set; }
        public String Comment { get; set; }
        public GeolocationInfo GeoLocation { get; set; }
        public JsonObject Data { get; set; }
    }
}
