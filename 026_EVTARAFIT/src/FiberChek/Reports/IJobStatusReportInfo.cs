/*
 * Job status report data: job start and end, fiber total, and per-fiber tuples of name, pass/fail
 * and processing time.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Reports
{
    public interface IJobStatusReportInfo : IReportInfo
    {
        DateTime JobStart { get; }
        DateTime JobEnd { get; }
        int TotalFibers { get; }
        IList<Tuple<string/*fiber name*/, bool/*pass/fail*/, DateTime/*timeProcessed*/>> FiberSummary { get; }
    }
}
