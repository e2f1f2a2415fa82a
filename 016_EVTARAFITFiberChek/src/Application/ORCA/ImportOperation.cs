/*
 * Holds the state shared by one import run: the lists of items to import, per-category progress
 * counters, failure records, status and user options. The input lists are public fields. The
 * counters and failure lists are created with the object and exposed through getters that return
 * those same instances, so callers update them in place.
 */
using System;
using System.Collections.Generic;

using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Import;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.FiberChek.Application.ORCA
{
	/// <summary>
	/// Object containing all info necessary to import a set of tests and test groups.
	/// </summary>
	class ImportOperation
	{
		// The lists of a data objects to import (set upon creation)
		public IList<StoredImageInfo> SingleInspections;
		public IList<StoredGroupInfo> InspectionGroups;
		public IList<StoredImageInfo> CapturedImages;
		public IList<String> NewOPMRecords;
		public IList<OPMRecord> OPMRecords; 

		// Progress info
		private ImportCounts _singleInspectionCounts = new ImportCounts();
		private ImportCounts _groupedInspectionCounts = new ImportCounts();
		private ImportCounts _inspectionGroupCounts = new ImportCounts();
		private ImportCounts _captureImageCounts = new ImportCounts();
		private ImportCounts _opmRecordCounts = new ImportCounts();
		/// <summary>
		/// A sixth counter set, exposed as AllItemsCounts, kept separate from the five per-category
		/// counters.
		/// </summary>
		private ImportCounts _allItemsCounts = new ImportCounts();

		// Failure info
		private IList<String> _failures = new List<String>();
		/// <summary>
		/// Filled by callers through FailedItems and Exceptions; both start empty.
		/// </summary>
		private IList<Exception> _exceptions = new List<Exception>();

		public ImportCounts SingleInspectionCounts
		{
			get { return _singleInspectionCounts; }
		}

		public ImportCounts GroupedInspectionCounts
		{
			get { return _groupedInspectionCounts; }
		}

		public ImportCounts GroupCounts
		{
			get { return _inspectionGroupCounts; }
		}

		public ImportCounts CaptureImageCounts
		{
			get { return _captureImageCounts; }
		}

		public ImportCounts OPMRecordCounts
		{
			get { return _opmRecordCounts; }
		}

		public ImportCounts AllItemsCounts
		{
			get { return _allItemsCounts; }
		}

		public IList<String> FailedItems
		{
			get { return _failures; }
		}

		public IList<Exception> Exceptions
		{
			get { return _exceptions; }
		}

		// Progress
		public int FileNameConflictCount = 0;

		// Status
		public DataOperationStatus Status;

		// Options
		public bool Cancel = false;
		/// <summary>
		/// Nullable and null at creation, so no conflict resolution is set until one is assigned.
		/// </summary>
		public NameConflictResolution? FileConflictResolution = null;

		public PseudoWaitHandle OperationCompletedHandle;
	}
}
