/*
 * Sample project with record counts per category, kept in a static list that is built once when
 * the type is first used.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    class MockProjectInfo
    {
        /// <summary>
        /// Every Counts instance is created here because the static initializer fills them with
        /// nested initializers such as InspectionCounts = { All = 5, New = 2 }. Those set
        /// properties on the existing object rather than creating one, so a NullReferenceException
        /// would follow without these.
        /// </summary>
        public MockProjectInfo(string name)
        {
            Name = name;
            InspectionCounts = new Counts();
            CapturedImageCounts = new Counts();
            OPMRecordCounts = new Counts();
            PONRecordCounts = new Counts();
            LossRecordCounts = new Counts();
            ReturnLossRecordCounts = new Counts();
            Tier1RecordCounts = new Counts();
            AllRecordCounts = new Counts();
        }

        public string Name { get; private set; }
        public Counts InspectionCounts { get; set; }
        public Counts CapturedImageCounts { get; set; }
        public Counts OPMRecordCounts { get; set; }
        public Counts PONRecordCounts { get; set; }
        public Counts LossRecordCounts { get; set; }
        public Counts ReturnLossRecordCounts { get; set; }
        public Counts Tier1RecordCounts { get; set; }
        public Counts AllRecordCounts { get; set; }

        /// <summary>
        /// All and New counts for one category of record.
        /// </summary>
        public class Counts
        {
            public int All { get; set; }

            public int New { get; set; }
        }

        static MockProjectInfo()
        {
            MockData = new List<MockProjectInfo>();
            // AllRecordCounts is not set here, so it keeps the zero values from the constructor.
            var p = new MockProjectInfo("Project ABC")
            {
                InspectionCounts = { All = 5, New = 2 },
                OPMRecordCounts = { All = 58, New = 50 },
                CapturedImageCounts = { All = 3, New = 2 },
                PONRecordCounts = { All = 12, New = 12 },
                LossRecordCounts = { All = 5, New = 0 },
                ReturnLossRecordCounts = { All = 5, New = 0 },
                Tier1RecordCounts = { All = 1, New = 1 }
            };

            MockData.Add(p);

        }

        public static IList<MockProjectInfo> MockData { get; private set; }


    }
}
