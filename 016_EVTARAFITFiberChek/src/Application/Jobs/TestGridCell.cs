using System.ComponentModel;
using System.Runtime.Serialization;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
    /// <summary>
    /// Represents a cell in the Photo Grid Definition
    /// Photo cells are defined by an XML data contract
    /// </summary>
    [DataContract(IsReference = true, Name = "TestGridCell", Namespace = "")]
    public class TestGridCell : ITestGridCell
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        public TestGridCell(int colIndex, int rowIndex, string testName)
        {
            Column = colIndex;
            Row = rowIndex;
            TestName = testName;
        }

        bool? _testResult;
        public bool? TestResult
        {
            get { return _testResult; }
            set
            {
                // Raises the change only on a real change, including a change to or from null.
                if (((_testResult == null) && (value != null))
                    || ((_testResult != null) && (value == null))
                    || ((_testResult != null) && (value != _testResult)))
                {
                    _testResult = value;
                    NotifyPropertyChanged("TestResult");
                }
            }
        }
        /// <summary>
        /// Gets the zero based column index
        /// </summary>
        public int Column { get; private set; }
        /// <summary>
        /// Gets the zero based row index
        /// </summary>
        public int Row { get; private set; }
        /// <summary>
        /// Gets the test name
        /// </summary>
        public string TestName { get; private set; }
        /// <summary>
        /// Gets the empty indicator
        /// </summary>
        public bool IsEmpty { get { return MiscUtils.IsNullOrWhiteSpace(TestName); } }
    }
}
