/*
 * Converts an HTML report to PDF in an invisible form. Load registers the form for the driver
 * messages, makes the PDF printer the default and navigates the WebBrowser to HTMLFile. Printing
 * is started by a private message sent to the form itself. It is sent after the second
 * image-loaded event once the page is complete, or five seconds after DocumentCompleted if
 * printing has not started by then. When the saved message arrives, the previous default printer
 * is restored, OnPDFComlete receives (PDFFile, HTMLFile), and the form closes.
 */
using System;
using System.Windows.Forms;

namespace EVTARA.FIT.FiberChek
{
	public partial class PDFHiddenWindow : Form
	{
		private const int WM_PRINTPDF = 0x8001;
		private string m_SaveDefaultPrinter;
		UInt32 PDFDocStart;
		UInt32 PDFDocEnd;

		public Action<string, string> OnPDFComlete { get; set; }
		public string HTMLFile { get; set; }
		public string PDFFile { get; set; }
		int imageLoadedCount = 0;
		bool printInvoked = false;
		public PDFHiddenWindow() {
			InitializeComponent();
		}

		public PDFHiddenWindow(string html, string pdf)
		{
			InitializeComponent();
			HTMLFile = html;
			PDFFile = pdf;
			this.Visible = false;
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == PDFDocStart)
			{
				PDFExchangeController.SetPDFInstanceSettings(m.LParam.ToInt64(), PDFFile);
				m.Result = new IntPtr(1);
			}
			else if (m.Msg == PDFDocEnd)
			{
				// Restores the printer saved at Load. The same field is also the ref output, so
				// afterwards it holds the default printer that was current before the restore.
				PDFExchangeController.SetPrinterDefault(m_SaveDefaultPrinter, ref m_SaveDefaultPrinter);
				if (OnPDFComlete != null) {
					OnPDFComlete(PDFFile, HTMLFile);
				}
				UI.FCProImageViewAxCtrl.OnImageLoaded -= FCProImageViewAxCtrl_OnImageLoaded;
				this.Close();
			}
			else if (WM_PRINTPDF == m.Msg)
			{
				// Pending messages are processed before the browser prints.
				Application.DoEvents();
				reportViewer.Print();
			}

			base.WndProc(ref m);
		}

		private void PDFHiddenWindow_Load(object sender, EventArgs e) 
		{
			PDFExchangeController.SetupPDFExchange(this.Handle, ref PDFDocStart, ref PDFDocEnd);
			PDFExchangeController.SetPrinterDefault(PDFExchangeController.PDF_PRINTER, ref m_SaveDefaultPrinter);
			imageLoadedCount = 0;
            UI.FCProImageViewAxCtrl.OnImageLoaded += FCProImageViewAxCtrl_OnImageLoaded;
            reportViewer.Navigate(this.HTMLFile);

		}

		void FCProImageViewAxCtrl_OnImageLoaded() {
			// The pre-increment means the second image-loaded event is the first one that can
			// trigger printing. printInvoked stops later events from printing again.
			if (++imageLoadedCount >= 2 && !printInvoked) {
				if (reportViewer.ReadyState == WebBrowserReadyState.Complete) {
					printInvoked = true;
					Win32Invoke.SendMessage(this.Handle, WM_PRINTPDF, 0, 0);
				}
			}
		}

		private void reportViewer_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			// The fallback waits five seconds and sends the print message only if no image event
			// has started printing.
			FCProCore.App.ThreadMarshaller.DelayInvoke(() =>
			{
				if (!printInvoked)
				{
					Win32Invoke.SendMessage(this.Handle, WM_PRINTPDF, 0, 0);
				}
			}, new TimeSpan(0, 0, 5)); // sometimes we get the Document Completed message and the window isn't quite finished loading
		}

		private void reportViewer_Navigated(object sender, WebBrowserNavigatedEventArgs e) {

		}


	}
}
