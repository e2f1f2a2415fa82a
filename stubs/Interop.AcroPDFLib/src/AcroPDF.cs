// Stand-in for the PDF reader's browser control COM interop (AcroPDFLib.AcroPDF): the reader is not rebuilt.
// No document here implements this interface, so a cast of the browser's document to it yields null.
namespace AcroPDFLib
{
    /// <summary>A PDF document shown by the reader's control in the browser.</summary>
    public interface AcroPDF
    {
        /// <summary>Prints the document after the print dialog.</summary>
        void printWithDialog();
    }
}
