/*
 * Holds one fiber-map position, with its fixed column, row and test name, plus a nullable test
 * result that raises PropertyChanged when it changes.
 */
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	public class FiberMapCell : IFiberMapCell, INotifyPropertyChanged
	{
		#region INotifyPropertyChanged members

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		private bool? _testResult;

		public FiberMapCell(int colIndex, int rowIndex, string testName)
		{
			Column = colIndex;
			Row = rowIndex;
			TestName = testName;
		}

		#region IFiberMapCell Members

		/// <summary>
		/// Null means not yet tested. A notification is raised only when the stored value actually
		/// changes, including a change between null and a value.
		/// </summary>
		public bool? TestResult
		{
			get { return _testResult; }
			set
			{
				bool? b = _testResult;

				if (b != value || b.HasValue != value.HasValue)
				{
					_testResult = value;
					NotifyPropertyChanged("TestResult");
				}
			}
		}

		public int Column
		{
			get;
			private set;
		}

		public int Row
		{
			get;
			private set;
		}

		public string TestName
		{
			get;
			private set;
		}

		/// <summary>
		/// JobWorkflow counts only cells for which this is false as tests.
		/// </summary>
		public bool IsEmpty
		{
			get { return TestName.IsNullOrWhiteSpace(); }
		}

		#endregion
	}
}
