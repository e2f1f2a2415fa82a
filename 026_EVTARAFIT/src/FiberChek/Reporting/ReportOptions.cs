using EVTARA.FIT.DotNetCommons.Collections;
using System.Globalization;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Reporting
{
	/// <summary>
	/// This is a way for a client (UI or web service) generating a report to specify options for how the report is generated.
	/// Each kind of report has its own requirements, but there is a set of common options
	/// that can be used to abstract a lot of irrelevant info away from the reports themselves.
	/// </summary>
	public class ReportOptions
	{
		/// <summary>
		/// Created lazily by the AuxInfo getter.
		/// </summary>
		IPropertyBag _auxInfo;

		/// <summary>
		/// The format of the output report file.
		/// </summary>
		public ReportFormat Format
		{
			get;
			set;
		}

		/// <summary>
		/// DateTimes in the report based will be formatted according to this culture.
		/// </summary>
		public CultureInfo Culture
		{
			get;
			set;
		}

		/// <summary>
		/// Not copied by CopyFrom.
		/// </summary>
		public CultureInfo Language
		{
			get;
			set;
		}

		/// <summary>
		/// An optional password to protect a PDF report.
		/// </summary>
		public string PDFPassword
		{
			get;
			set;
		}

		/// <summary>
		/// If present, this specifies a top-level folder under which image overlay data can be cached. The image overlay data is derived from the 
		/// FIT.Graphix types which are updated rarely; the image overlay data can be cached in the filesystem to speed up report generation.
		/// </summary>
		public string ImageDataCacheDir
		{
			get;
			set;
		}

		/// <summary>
		/// Specify whether the report should include the pass/fail criteria for profiles
		/// that were used in the test
		/// </summary>
		public bool IncludeProfileCriteria
		{
			get;
			set;
		}

		/// <summary>
		/// Specify whether or not FCIR, XML, and analysis image support files should be saved in the report folder.
		/// </summary>
		public bool SaveSupportFiles
		{
			get;
			set;
		}

		/// <summary>
		/// This is a general purpose property bag that can be used to give the report generator auxiliary options. For instance, the temp dir
		/// to be used for document files.
		/// </summary>
		public IPropertyBag AuxInfo
		{
			// Never returns null; the first access creates an empty bag.
			get
			{
				if (_auxInfo == null)
					_auxInfo = new PropertyBag();
				return _auxInfo;
			}
		}

		/// <summary>
		/// Copies Format, Culture, PDFPassword, ImageDataCacheDir and IncludeProfileCriteria, then
		/// merges the AuxInfo entries. other must not be null. The cast holds because only this
		/// class's getter creates the bag.
		/// </summary>
		public void CopyFrom(ReportOptions other)
		{
			Format = other.Format;
			Culture = other.Culture;
			PDFPassword = other.PDFPassword;
			ImageDataCacheDir = other.ImageDataCacheDir;
			IncludeProfileCriteria = other.IncludeProfileCriteria;

			((PropertyBag)AuxInfo).CopyFrom(other.AuxInfo);
		}
	}
}
