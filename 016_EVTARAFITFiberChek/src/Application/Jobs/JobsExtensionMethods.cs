using System.Xml;
using System.Xml.Linq;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Application.Jobs
{
	/// <summary>
	/// This static class provides a way to call methods on a Job Definition to get
	/// more complex XML forms of the job.
	/// </summary>
	public static class JobsExtensionMethods
	{
		/// <summary>
		/// Returns the job definition XML model to the caller as a single XElement.
		/// </summary>
		/// <param name="jobDefinition">This instance.</param>
		/// <returns>Result XML model.</returns>
		public static XElement ToXElement(this IJobDefinition jobDefinition)
		{
			// Delegates to the static serializer on JobDefinition, so every definition type
			// produces the same XML form.
			return JobDefinition.ToXElement(jobDefinition);
		}

        /// <summary>
        /// Returns the fiber map definition XML model to the caller as a single XElement.
        /// </summary>
        /// <param name="fiberMapDefinition">This instance.</param>
        /// <returns>Result XML model.</returns>
        public static XElement ToXElement(this IFiberMapDefinition fiberMapDefinition)
        {
            return FiberMapDefinition.ToXElement(fiberMapDefinition);
        }

		/// <summary>
		/// Returns an XElement as an XDocument to the caller.
		/// Warning: because of broken design guidelines of .NET, this is a heavy
		/// operation. This method should be avoided especially is performance is
		/// an issue.
		/// </summary>
		/// <param name="jobDefinition">This instance.</param>
		/// <returns>Result XML model.</returns>
		public static XDocument ToXDocument(this IJobDefinition jobDefinition)
		{
			XElement root = JobDefinition.ToXElement(jobDefinition);
			XDocument doc = new XDocument();
            // XDocument.Add copies an element that already has a parent. This one is freshly
            // built, so it is added as-is.
            doc.Add(root);// this adds a copy of root
			return doc;
		}

		/// <summary>
		/// Provides the ability to write this job definition to external files in a defined xml format.
		/// </summary>
		/// <param name="jobDefinition">This instance.</param>
		/// <param name="filePath">File path.</param>
		public static void SaveToXml(this IJobDefinition jobDefinition, string filePath)
		{
			XDocument doc = jobDefinition.ToXDocument();

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// This overload owns the file, so closing the writer also closes the file.
			settings.CloseOutput = true;
			settings.IndentChars = "\t";
			settings.Encoding = System.Text.UTF8Encoding.UTF8;

			XmlWriter w = XmlWriter.Create(filePath, settings);
			doc.Save(w);
			w.Close();
		}

		/// <summary>
		/// Provides the ability to write this job definition to a stream in a defined xml format.
		/// </summary>
		/// <param name="jobDefinition">This instance.</param>
		/// <param name="stream">Target stream.</param>
		public static void SaveToXml(this IJobDefinition jobDefinition, System.IO.Stream stream)
		{
			XDocument doc = jobDefinition.ToXDocument();

			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// CloseOutput is false because the stream belongs to the store, which keeps it open to
			// rewrite it on later saves.
			settings.CloseOutput = false;
			settings.IndentChars = "\t";
			settings.Encoding = System.Text.UTF8Encoding.UTF8;

			XmlWriter w = XmlWriter.Create(stream, settings);
			doc.Save(w);

			// flush, because we're leaving the JobDefinition...we are not in control of the stream:
			w.Flush();
		}

        /// <summary>
        /// Support for the ITestLabelProvider interface, the ability to
        /// get a count of the number of non-empty labels in the associated job definition.
        /// </summary>
        /// <param name="labelProvider"></param>
        /// <returns></returns>
        public static int? GetNonEmptyLabelCount(this ITestLabelProvider labelProvider)
        {
            // Job definitions and grid navigators are both supported. Any other provider returns
            // null rather than 0.
            IFiberMapDefinition fmDef = null;
            var jobDef = labelProvider as IJobDefinition;
            if (jobDef != null)
            {
                fmDef = jobDef.FiberMapDefinition;
            }
            else
            {
                var navigator = labelProvider as ITestGridNavigator;
                if (navigator != null)
                {
                    fmDef = navigator.Definition;
                }
            }
            if (fmDef != null && fmDef.Cells != null)
            {
                int nonEmpties = 0;
                var cells = fmDef.Cells;
                // Dimension 0 is rows and dimension 1 is columns. Example: a 2x3 grid with 4
                // filled cells returns 4.
                var rows = cells.GetLength(0);
                var cols = cells.GetLength(1);
                for (int r = 0; r < rows; r++)
                {
                    for (int c = 0; c < cols; c++)
                    {
                        if (!cells[r, c].IsEmpty)
                        {
                            nonEmpties++;
                        }
                    }
                }
                return nonEmpties;
            }
            return null;
        }
    }
}
