using System;

namespace EVTARA.FIT.FiberChek.Application.Workflow
{
    /// <summary>
    /// What a job folder's JobProperties.json holds, with the folder and its result files' dates.
    /// </summary>
    public class JobInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// True when the name was generated rather than typed by the user.
        /// </summary>
        public bool HasGeneratedName { get; set; }

        public Guid UID { get; set; }

        public string Directory { get; set; }

        /// <summary>
        /// Name of the job definition the job was started from; null for a linear job.
        /// </summary>
        public string JobDefinition { get; set; }

        public int FormatVersion { get; set; }

        /// <summary>
        /// Number of test result files in the job folder.
        /// </summary>
        public int TestCount { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }
    }
}
