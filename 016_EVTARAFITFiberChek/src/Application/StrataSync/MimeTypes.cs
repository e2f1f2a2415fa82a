/*
 * MIME content-type strings used when sending or labelling content. Each one is a standard
 * media-type name.
 */
namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public static class MimeTypes
    {
        public const string Text = "text/plain";

        public const string Html = "text/html";

        public const string Pdf = "application/pdf";

        public const string Json = "application/json";

        public const string Multipart = "multipart/form-data";

        public const string Binary = "application/octet-stream";

        public const string Png = "image/png";

        public const string Csv = "text/csv";
        
        /// <summary>
        /// This is text/xml. A comparison against application/xml will not match it.
        /// </summary>
        public const string Xml = "text/xml";
    }
}
