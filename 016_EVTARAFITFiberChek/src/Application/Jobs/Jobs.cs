using System;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{

    /// <summary>
    /// The map defining the grid of fibers to test
    /// </summary>
    public interface IFiberMap : Workflow.IMultiFiberTestConfiguration
    {
        /// <summary>
        /// The definition this map is based on
        /// </summary>
        IFiberMapDefinition Definition { get; }

        /// <summary>
        /// The column which coincides with CurrentIndex
        /// </summary>
        int CurrentColumn { get; }

        /// <summary>
        /// The row which coincides with CurrentIndex
        /// </summary>
        int CurrentRow { get; }

        /// <summary>
        /// Sets the current column and row
        /// </summary>
        /// <param name="column">column index</param>
        /// <param name="row">row index</param>
        void SetCurrentPosition(int column, int row);

        /// <summary>
        /// The index of the test currently being run
        /// </summary>
        int CurrentIndex { get; set; }

        /// <summary>
        /// Collection of cells in the grid
        /// </summary>
        IFiberMapCell[,] Cells { get; }
    }

    /// <summary>
    /// Interface describing a single cell of the fiber map grid
    /// </summary>
    public interface IFiberMapCell
    {
        /// <summary>
        /// Failed (true), passed (false), or not yet tested (null)
        /// </summary>
        bool? TestResult { get; set; }

        /// <summary>
        /// The column in the grid. Zero based.
        /// </summary>
        int Column { get; }

        /// <summary>
        /// The row in the grid. Zero based
        /// </summary>
        int Row { get; }

        /// <summary>
        /// The test name this cell is associated with. This will be
        /// the same name found on the FiberTestResult.
        /// </summary>
        string TestName { get; }

        /// <summary>
        /// If true, this cell will never be tested. 
        /// </summary>
        bool IsEmpty { get; }
    }

    /// <summary>
    /// A running job: it ties a job definition and its fiber map to the multi-fiber workflow that
    /// tests it.
    /// </summary>
    public interface IJobWorkflow
    {
        /// <summary>
        /// The test workflow is settable, so it can be attached after the job has been created.
        /// </summary>
        Workflow.IMultiFiberWorkflow TestWorkflow { get; set; }

        IJobDefinition Definition { get; }

        IFiberMap FiberMap { get; }

        /// <summary>
        /// Close ends the job, and Closed then tells listeners the job has ended.
        /// </summary>
        void Close();

        event EventHandler Closed;
    }
}
