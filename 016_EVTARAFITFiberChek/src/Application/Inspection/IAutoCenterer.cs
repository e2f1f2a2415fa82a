using System;
using System.Linq;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// An interface for the type that manages a thread that polls
    /// the circle finder and centers the microscope stage to the circle.
    /// </summary>
    public interface IAutoCenterer : IDisposable
    {
        /// <summary>
        /// Gets the microscope.
        /// </summary>
        /// <value>
        /// The microscope.
        /// </value>
        IMicroscope Microscope { get; }

        /// <summary>
        /// Gets the circle finder.
        /// </summary>
        /// <value>
        /// The circle finder.
        /// </value>
        ICircleFinder CircleFinder { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets the update interval in ms.
        /// </summary>
        /// <value>
        /// The update interval in ms.
        /// </value>
        int UpdateIntervalMS { get; set; }

        /// <summary>
        /// Gets or sets the stop radius in px from center.
        /// </summary>
        /// <value>
        /// The stop radius.
        /// </value>
        int ToleranceRadiusPx { get; set; }
    }
}
