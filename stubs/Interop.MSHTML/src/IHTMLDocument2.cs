// Stand-in for the MSHTML COM interop (MSHTML.IHTMLDocument2): the browser engine's HTML document is not rebuilt.
// No document here implements this interface, so a cast of the browser's document to it yields null.
namespace MSHTML
{
    /// <summary>An HTML document loaded in the browser control.</summary>
    public interface IHTMLDocument2
    {
        /// <summary>Runs a command of the document (e.g. "Print"); showUI shows its dialog.</summary>
        bool execCommand(string cmdID, bool showUI, object value);
    }
}
