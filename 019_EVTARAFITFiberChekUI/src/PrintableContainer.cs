using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Printing;
using System.IO.Packaging;
using System.IO;
using System.Windows.Xps.Packaging;
using System.Windows.Xps;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.Logging;

using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Provides a container that can be prepared for printing (using WPF printing mechanism).  Also Print Preview is supported.
    /// </summary>
    [System.Windows.Markup.ContentProperty("Child")]
    public class PrintableContainer : ProtectedContentControl
    {
        /// <summary>
        /// Falls back to a no-op logger until a container is created while
        /// ExceptionUtils.ExceptionLogger is set; the field is static, so one assignment serves
        /// every instance.
        /// </summary>
        private static ILogger Logger = new NullLogger();

        public event EventHandler PrintStarted;
        public event EventHandler PrintFinished;
        public event EventHandler<EventArgs<Exception>> PrintError;

        private PrintDialog _printDialog;
        private PrintablePageCreator _creator;
        private DocumentPaginator _docToPrint;
        private String _documentName;
        private Decorator _childHost;

        public PrintableContainer()
            : base()
        {           
            // The child lives in a Decorator rather than directly in ProtectedChild so the page
            // creator can detach this one host and re-parent it into the print page, then hand it
            // back.
            _childHost = new Decorator();
            // Keeps the child's bindings working while it is moved into the print page, where it
            // would otherwise inherit no DataContext from this control.
            _childHost.SetupBinding(FrameworkElement.DataContextProperty, this, "DataContext");
            ProtectedChild = _childHost;
            if (ExceptionUtils.ExceptionLogger != null)
            {
                Logger = ExceptionUtils.ExceptionLogger;
            }
        }

        /// <summary>
        /// The visual the printable container holds and makes printable or previewable.  The visual should have a size set to represent
        /// the desired size to be printed in WPF units - for instance with a 96dpi screen with 0 dpi scaling, setting a width and height of 500 on Child will mean the visual is printed or previewed at 500 WPF device-independent pixels wide and tall.  
        /// </summary>
        public UIElement Child
        {
            get
            {
                return _childHost.Child;
            }
            set
            {
                _childHost.Child = value;
            }
        }

        /// <summary>
        /// Starts the printing process.
        /// </summary>
        /// <param name="margin">Margin values of left, top, right, and bottom on the printed page.  Margins are in inches.</param>
        /// <param name="printTicket">PrintTicket used for printing.  If the user confirms the print dialog box, this may be updated with the user's printer settings.  You should apply this to
        /// future print commands so the user doesn't have to set the same print settings each time.</param>
        /// <param name="documentName">The name of the document to pass to the print queue.</param>
        /// <returns>true if the printing operation has started.  false if the user has cancelled the printing operation.</returns>
        public bool BeginPrint(Thickness margin, ref PrintTicket printTicket, String documentName)
        {
            _documentName = documentName;
            _printDialog = new PrintDialog();
            _printDialog.PrintTicket = printTicket;
            // The queue's user ticket is seeded too, so the dialog opens with the caller's earlier
            // settings rather than the printer defaults.
            _printDialog.PrintQueue.UserPrintTicket = printTicket;

            var dialogResult = _printDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit false counts as a cancel here,
            // so a null result carries on as if confirmed.
            if (dialogResult == false)
            {
                _printDialog = null;
                return false;
            }

            // The user's choices are read back from the queue ticket and returned through the ref
            // parameter so the next call can reuse them.
            printTicket = _printDialog.PrintQueue.UserPrintTicket;
            
            double horizScale, vertScale;
            this.GetScreenDPIScale(out horizScale, out vertScale);
            // A zero or negative scale would collapse every margin to nothing or flip its sign, so
            // a scale of 1 is used instead.
            if (horizScale <= 0 || vertScale <= 0)
            {
                horizScale = vertScale = 1; // assume no scale
            }

            // Converts inches to device-independent units, e.g. 0.5 inch at scale 1.25 gives 0.5 *
            // 96 * 1.25 = 60.
            margin.Left *= 96 * horizScale; // margin is in 1/96 of an inch
            margin.Top *= 96 * vertScale; 
            margin.Right *= 96 * horizScale;
            margin.Bottom *= 96 * vertScale;
            
            // The page is rendered to an in-memory XPS document now, while the child is laid out,
            // so printing later does not depend on the live visual.
            _creator = new PrintablePageCreator(_printDialog.PrintableAreaWidth, _printDialog.PrintableAreaHeight, margin, this);
            XpsDocument printableDoc = _creator.PrintableXpsPage;
            _docToPrint = printableDoc.GetFixedDocumentSequence().DocumentPaginator;

            // Printing is queued at Background priority so this method returns and the dialog can
            // close before the PrintDocument call blocks the UI thread.
            Dispatcher.BeginInvoke(new Action(BegingPrintImpl), System.Windows.Threading.DispatcherPriority.Background);

            return true;
        }

        /// <summary>
        /// Runs once per confirmed print or preview; PrintFinished is raised and the creator
        /// disposed whether or not printing threw.
        /// </summary>
        private void BegingPrintImpl()
        {
            if (PrintStarted != null)
            {
                PrintStarted(this, EventArgs.Empty);
            }

            try
            {
                _printDialog.PrintDocument(_docToPrint, _documentName);
            }
            catch (Exception exc)
            {
                Logger.Error(exc.ToString());
                if (PrintError != null)
                {
                    PrintError(this, new EventArgs<Exception>(exc));
                }
            }
            // Disposing closes the XPS package and removes it from the PackageStore; the paginator
            // refers to it, so this must come after PrintDocument.
            _creator.Dispose();
            _creator = null;
            _docToPrint = null;            

            if (PrintFinished != null)
            {
                PrintFinished(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Preview viewer whose Print button only records the choice and closes its window; the
        /// real print is started by the caller once ShowDialog returns.
        /// </summary>
        private class DocumentViewerEx:DocumentViewer
        {
            public DocumentViewerEx() : base()
            {
                Loaded += this_Loaded;
            }

            public DocumentViewerEx(Visual visualForPrint, PrintTicket ticketMemento)
                : base()
            {
                Loaded += this_Loaded;
                this.visualForPrint = visualForPrint;
                this.ticketMemento = ticketMemento;
            }

            private Visual visualForPrint;
            private Window parentWindow;
            private PrintTicket ticketMemento;

            private void this_Loaded(object sender, RoutedEventArgs e)
            {
                // The search toolbar part of the template is disabled; it is looked up by its
                // template name, so a viewer template without that part simply skips this step.
                FrameworkElement toolBarObj = FindToolBarHost(this);
                if (toolBarObj != null)
                {
                    toolBarObj.IsEnabled = false;
                }
                // Shows one whole page across the viewer width.
                FitToMaxPagesAcross(1);
                parentWindow = this.GetParentWindow();
            }

            protected override void OnPrintCommand()
            {
                DoPrint = true;

                // parentWindow is only set in the Loaded handler, so this relies on the viewer
                // having loaded inside a window before Print can be clicked.
                parentWindow.Close();
            }


            /// <summary>
            /// Depth-first search through the visual tree. A match is returned at once; otherwise
            /// the result of the last branch searched is returned, which need not be the named
            /// part, so callers should not rely on a non-null result being the toolbar host.
            /// </summary>
            private static FrameworkElement FindToolBarHost(DependencyObject obj)
            {
                FrameworkElement ret = null;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    ret = child as FrameworkElement;
                    if (ret != null && ret.Name == "PART_FindToolBarHost")
                    {
                        return ret;
                    }
                    ret = FindToolBarHost(child);
                    if (ret != null && ret.Name == "PART_FindToolBarHost")
                    {
                        return ret;
                    }
                }

                return ret;
            }

            public bool DoPrint
            {
                get;
                private set;
            }
        }

        /// <summary>
        /// Builds a one-page XPS document from the container's child. The child is borrowed for the
        /// duration of the constructor and handed back before it returns.
        /// </summary>
        private class PrintablePageCreator
        {
            private PrintableContainer parent;
            private XpsDocument xpsDocument;
            private Package package;
            private MemoryStream memStream;
            private System.Windows.Controls.Border visualContainer;

            public PrintablePageCreator(double pageWidthPx, double pageHeightPx, Thickness marginPx, PrintableContainer parent)
                : base()
            {
                this.parent = parent;
                // The host must be removed from this control first, since a WPF element can have
                // only one visual parent.
                parent.ProtectedChild = null;
                visualContainer = new Border {Child = parent._childHost};
                // The visual is sized to the printable area less the margins, e.g. a width of 816
                // less margins of 48 and 48 gives 720.
                visualContainer.Width = pageWidthPx - marginPx.Left - marginPx.Right;
                visualContainer.Height = pageHeightPx - marginPx.Top - marginPx.Bottom;

                FlowDocument pageContent = new FlowDocument(new BlockUIContainer(visualContainer));
                pageContent.PageWidth = pageWidthPx;
                pageContent.PageHeight = pageHeightPx;
                // The column width equals the content width so the flow document does not split
                // the block into several columns.
                pageContent.ColumnWidth = pageContent.PageWidth - marginPx.Left - marginPx.Right;
                pageContent.PagePadding = marginPx;

                // The hidden window far off screen forces measure and layout of the page content
                // before it is written to XPS; it is shown and never seen.
                var printPreviewWindow = new Window();
                printPreviewWindow.Left = -5000;
                printPreviewWindow.Top = -5000;
                printPreviewWindow.Content = pageContent;
                printPreviewWindow.Show();

                // The window is made larger than the page so that layout does not clip the
                // content.
                printPreviewWindow.Width = pageContent.PageWidth + 100;
                printPreviewWindow.Height = pageContent.PageHeight + 100;
 
                memStream = new MemoryStream();
                package = Package.Open(memStream, FileMode.Create, FileAccess.ReadWrite);
                // The same fixed URI is registered on every call. AddPackage throws if that URI is
                // already registered, so only one creator may be alive at a time; Dispose must run
                // before the next print or preview begins.
                Uri packageUri = new Uri("pack://InMemoryDocument.xps");
                PackageStore.AddPackage(packageUri, package);
                xpsDocument = new XpsDocument(package, System.IO.Packaging.CompressionOption.Fast, packageUri.AbsoluteUri);
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(xpsDocument);

                writer.Write(((IDocumentPaginatorSource)pageContent).DocumentPaginator);

                // The child is detached from the print border and returned to this control before
                // the off-screen window closes.
                visualContainer.Child = null;
                parent.ProtectedChild = parent._childHost;
                printPreviewWindow.Close();

                PrintableXpsPage = xpsDocument;
            }

            public XpsDocument PrintableXpsPage
            {
                get;
                private set;
            }

            /// <summary>
            /// Guards against a second disposal; the flag is set before closing, so a failure part
            /// way through is logged and not retried.
            /// </summary>
            private bool disposed = false;
            public void Dispose()
            {
                if (disposed)
                {
                    return;
                }
                try
                {
                    disposed = true;
                    xpsDocument.Close();
                    PackageStore.RemovePackage(xpsDocument.Uri);
                    package.Close();
                    memStream.Close();
                }
                catch(Exception exc)
                {
                    Logger.Error(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Starts the print preview process.
        /// </summary>
        /// <param name="margin">Margin values of left, top, right, and bottom on the printed page.  Margins are in inches.</param>
        /// <param name="printTicket">PrintTicket used for printing.  If the user confirms the print dialog box, this may be updated with the user's printer settings.  You should apply this to
        /// future print commands so the user doesn't have to set the same print settings each time.</param>
        /// <param name="documentName">The name of the document to pass to the print queue.</param>
        /// <returns>true if the user confirmed the printing after visualizing the printing, false if the user cancelled the operation.</returns>
        public bool BeginPrintPreview(Thickness margin, ref PrintTicket printTicket, String documentName)
        {
            _documentName = documentName;
            _printDialog = new PrintDialog();
            _printDialog.PrintTicket = printTicket;
            _printDialog.PrintQueue.UserPrintTicket = printTicket;

            var dialogResult = _printDialog.ShowDialog();
            if (dialogResult == false)
            {
                _printDialog = null;
                return false;
            }

            printTicket = _printDialog.PrintQueue.UserPrintTicket;

            
            double horizScale, vertScale;
            this.GetScreenDPIScale(out horizScale, out vertScale);
            if (horizScale <= 0 || vertScale <= 0)
            {
                horizScale = vertScale = 1; // assume no scale
            }

            margin.Left *= 96 * horizScale; // margin is in 1/96 of an inch
            margin.Top *= 96 * vertScale;
            margin.Right *= 96 * horizScale;
            margin.Bottom *= 96 * vertScale;

            _creator = new PrintablePageCreator(_printDialog.PrintableAreaWidth, _printDialog.PrintableAreaHeight, margin, this);
            XpsDocument printableDoc = _creator.PrintableXpsPage;
            _docToPrint = printableDoc.GetFixedDocumentSequence().DocumentPaginator;

            var documentViewer = new DocumentViewerEx();
            documentViewer.Document = printableDoc.GetFixedDocumentSequence();
            var previewWindow = new Window
            {
                Content = documentViewer,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true,
                Height = SystemParameters.PrimaryScreenHeight - Win32Invoke.TaskbarHeight,
                Top = 0,
            };            
            previewWindow.ShowDialog();

            if (documentViewer.DoPrint)
            {
                // The XPS document made for the preview is reused for printing, and
                // BegingPrintImpl disposes it afterwards.
                Dispatcher.BeginInvoke(new Action(BegingPrintImpl), System.Windows.Threading.DispatcherPriority.Background);
                return true;
            }
            // On cancel the creator is disposed here, since no print will run to release the
            // package.
            _creator.Dispose();
            _creator = null;
            _docToPrint = null;
            return false;
        }
    }
}
