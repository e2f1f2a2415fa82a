/*
 * A WPF window that shows a report inside a browser control, loaded either from a file path or
 * from an HTML string, with menu items to save and print it and a back button. Setting FilePath
 * navigates the browser, sets the window title and records the report format from the file
 * extension; print and save are enabled only once a format has been recorded. Saving converts HTML
 * to PDF through PDFEngine, refuses PDF-to-HTML with a translated message, or otherwise copies the
 * shown file. Printing uses the recorded format to choose between the HTML document's print
 * command and the PDF control's print dialog; failures are shown to the user and logged. The
 * browser is disposed both when the window closes and in Dispose.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using EVTARA.FIT.Logging;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.Applications;

namespace EVTARA.FIT.FiberChek.UI
{
	/// <summary>
	/// Interaction logic for ReportViewerWindow.xaml
	/// </summary>
	public partial class ReportViewerWindow : CustomWindow, IDisposable
	{
		
		private string filePath;
		private ReportFormat? format;
		ILogger _logger = null;
		internal bool IsDetailsWindow { get; set; }
		private string m_HTMLContent = null;

		private bool m_showMenuBar = true;

		// "Get me a WebBrowser2 (aka InternetExplorer.Application) object, please"
		private static readonly Guid SID_SWebBrowserApp = new Guid("0002DF05-0000-0000-C000-000000000046");

		/// <summary>
		/// A null logger is replaced with a NullLogger, so the error logging in printMI_Click needs
		/// no null check.
		/// </summary>
		public ReportViewerWindow(ILogger logger)
		{
			InitializeComponent();
			_logger = logger;
			if (_logger == null)
			{
				_logger = new NullLogger();
			}
		}

		public string FilePath
		{
			get { return filePath; }
			set
			{
				// Assigning the same path again does nothing, so the browser is not reloaded.
				if (filePath != value)
				{
					filePath = value;
					Title = System.IO.Path.GetFileName(filePath);
					browser.Source = new Uri(Path.Combine("file:///", filePath));
					// The extension is lowercased before comparing, so ".PDF" also counts as PDF;
					// any other extension leaves format as it was.
					if (Path.GetExtension(filePath).ToLower() == ".html")
					{
						format = ReportFormat.HTML;
					}
					else if (Path.GetExtension(filePath).ToLower() == ".pdf")
					{
						format = ReportFormat.PDF;
					}

					 
					 
					// Save and print both read format, so they stay disabled until a path with a
					// known extension has been set.
					printMI.IsEnabled = saveAsMI.IsEnabled = (filePath != null && format.HasValue);
					

					backBtn.IsEnabled = browser.CanGoBack;

				}
			}
		}

		public string HTMLContent
		{
			get { return m_HTMLContent; }
			set 
			{ 
				m_HTMLContent = value;
				if(value != null)
				{ 
					// A null value is stored but the browser keeps showing what it already had;
					// browser.Source and filePath are not updated here.
					browser.NavigateToString(m_HTMLContent);
				}

			}
		}

		public bool ShowMenuBar
		{
			get { return m_showMenuBar; }
			set 
			{
				m_showMenuBar = value;
				if (m_showMenuBar)
				{
					menuBar.Visibility = Visibility.Visible;
				}
				else
				{
					menuBar.Visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Keeps the browser filling its container by copying the container's actual size on every
		/// resize.
		/// </summary>
		private void browserContainer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			browser.Width = browserContainer.ActualWidth;
			browser.Height = browserContainer.ActualHeight;
		}

		private void this_Closed(object sender, EventArgs e)
		{
			this.browser.Dispose();
		} 

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void saveAsMI_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			if (this.format == ReportFormat.HTML)
			{
				// HTML reports can be saved as HTML or converted to PDF; PDF reports can only be
				// saved as PDF.
				sfd.Filter = "Html Files (*.html)|*.html|PDF Files (*.pdf)|*.pdf";
			}
			else
			{
				sfd.Filter = "PDF Files (*.pdf)|*.pdf";
			}
			sfd.OverwritePrompt = true;
			bool? result = sfd.ShowDialog();
			if (result == true)
			{
				// Content loaded from a string has no source; the last file is saved then.
				string sourcePath = this.browser.Source != null ? this.browser.Source.LocalPath : this.filePath;
				// The target type is taken from the chosen file name's extension, not from the
				// filter index, so a typed ".pdf" name picks the conversion.
				if (this.format == ReportFormat.HTML && Path.GetExtension(sfd.FileName).ToLower() == ".pdf")
				{
					PDFEngine.Current.HtmlToPdf(sourcePath, sfd.FileName);
				}
				else if (this.format == ReportFormat.PDF && Path.GetExtension(sfd.FileName).ToLower() == ".html")
				{
					// Cannot save as html with embedded html!
					(System.Windows.Application.Current as IMessageBoxService).Show(TranslationTables.Lookup("CannotSaveHTMLError"), "",
						MessageBoxResponse.Yes, MessageBoxType.ExclamationMark);
				}
				else // Do Copy
				{
					// Copies whatever file the browser is showing now, which may differ from
					// FilePath after navigating. The last argument overwrites an existing file,
					// matching the dialog's overwrite prompt.
					System.IO.File.Copy(sourcePath, sfd.FileName, true);
				}

			}


		}

		private void printMI_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// With no recorded format, nothing is printed and no message is shown.
				if (format != null)
				{
					switch (format.Value)
					{
						case ReportFormat.HTML:
							// If the document cannot be cast to the expected interface, the cast
							// gives null and the click does nothing.
							MSHTML.IHTMLDocument2 doc = browser.Document as MSHTML.IHTMLDocument2;
							if (doc != null)
							{
								doc.execCommand("Print", true, null);
							}

							break;
						case ReportFormat.PDF:
							AcroPDFLib.AcroPDF pdf = browser.Document as AcroPDFLib.AcroPDF;
							if (pdf != null)
							{
								pdf.printWithDialog();
							}

							break;
					}

				}
			}
			catch(Exception exc)
			{
				(System.Windows.Application.Current as IMessageBoxService).Show(TranslationTables.Lookup("CannotPrintError"), "",
						MessageBoxResponse.Yes, MessageBoxType.ExclamationMark);
				// Only reached after the message box has been shown, so the user sees the failure
				// before it is logged.
				_logger.Error(exc.Message, exc);
			}
		}

 

		public void Dispose()
		{
			this.browser.Dispose();
			System.GC.Collect();
		}
 
		#region Back Navigation

		/// <summary>
		/// The three listed exception types from going back are ignored; the button's enabled state
		/// is refreshed in browser_Navigated.
		/// </summary>
		private void backBtn_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				browser.GoBack();
			}
			catch(System.ObjectDisposedException){}
			catch (InvalidOperationException) { }
			catch (COMException) { }
		}

		/// <summary>
		/// Runs after every navigation, including ones started by links inside the report, so the
		/// back button tracks the browser's history.
		/// </summary>
		private void browser_Navigated(object sender, NavigationEventArgs e)
		{
			backBtn.IsEnabled = browser.CanGoBack;
		}

		#endregion

		/// <summary>
		/// This IServiceProvider redefinition is made for the web browser control we're using: we need the one generic method exposed.
		/// </summary>
		[ComImport, Guid("6d5140c1-7436-11ce-8034-00aa006009fa"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IServiceProvider
		{
			[return: MarshalAs(UnmanagedType.IUnknown)]
			object QueryService(ref Guid guidService, ref Guid riid);
		}
	}
}
