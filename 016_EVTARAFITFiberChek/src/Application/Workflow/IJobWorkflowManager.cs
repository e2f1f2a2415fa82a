using System;
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.FiberChek.Database;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// Creates, resumes, imports, exports and deletes jobs.
    /// </summary>
    public interface IJobWorkflowManager
    {
        IEnumerable<IJobDefinition> GetLabelGridProviders();

        IEnumerable<JobInfo> GetExistingJobs();

        /// <summary>
        /// Start a job without a label grid. The job workflow will not provide fiber identifiers with the job.
        /// Results will have Fiber_1, Fiber_2, etc. as their names.
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="labelProvider"></param>
        void StartNewJob(string jobName, ITestLabelProvider labelProvider);

        /// <summary>
        /// The fiber labels come from the job definition.
        /// </summary>
        void StartNewJob(string jobName, IJobDefinition labelGridProvider);

        void ResumeExistingJob(JobInfo jobInfo);

        /// <summary>
        /// Imports a job from an external zip archive
        /// </summary>
        /// <param name="srcZipFile"></param>
        JobInfo ImportJob(string srcZipFile);

        /// <summary>
        /// Performs an export of a job to a zip archive.
        /// </summary>
        /// <param name="jobDirectory"></param>
        void ExportJob(string jobDirectory, string destZipFile);

        event EventHandler<ExportJobProgressEventArgs> ExportJobProgress;

        event EventHandler<ImportJobProgressEventArgs> ImportJobProgress;

        /// <summary>
        /// The bool reports whether the delete happened.
        /// </summary>
        bool DeleteJob(JobInfo jobInfo);
    }
}
