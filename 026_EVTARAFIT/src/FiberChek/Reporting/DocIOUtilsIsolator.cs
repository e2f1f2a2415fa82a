/*
 * Runs a document-to-PDF conversion inside a separate AppDomain so that an OutOfMemoryException
 * raised there can be handled by unloading that domain and trying again in a fresh one. The static
 * entry point lazily creates the domain and a proxy instance of this class inside it. It then
 * calls the private instance method through the proxy, which forwards to DocIOUtils. The domain
 * and proxy are static, so all callers share them.
 */
using System;
using System.IO;
using System.Xml.XPath;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Evaluation;
using EVTARA.FIT.FiberChek.Inspection;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.DotNetCommons;
using System.Reflection;
using EVTARA.FIT.FiberChek.Graphix;
using Newtonsoft.Json;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Reporting {
    public class DocIOUtilsIsolator : MarshalByRefObject {
        // The AppDomain for our cross domain helper object.
        private static AppDomain _Domain;
        /// <summary>
        /// Proxy to the instance living inside _Domain; null means a new domain must be built on
        /// the next attempt.
        /// </summary>
        private static DocIOUtilsIsolator _CrossDomainHelper;

        public static void ConvertDocToPDF(string docFilePath, string pdfFilePath, int imageQuality, Syncfusion.Pdf.PdfCompressionLevel compressionLevel, PdfFontEmbedding fontEmbedding) {
            const int MAX_ATTEMPTS = 2;
            // At most two attempts: an OutOfMemoryException on the first tears the domain down and
            // rebuilds it, and one on the second is rethrown.
            for (int i = 1; i <= MAX_ATTEMPTS; i++) {
                if (_CrossDomainHelper == null) {
                    AppDomainSetup setup = new AppDomainSetup();
                    // The new domain resolves assemblies from the folder holding this assembly, so
                    // CreateInstanceAndUnwrap can load this type there.
                    setup.ApplicationBase = Path.GetDirectoryName(typeof(DocIOUtilsIsolator).Assembly.Location);
                    _Domain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, setup);
                    _CrossDomainHelper =
                        (DocIOUtilsIsolator)_Domain.CreateInstanceAndUnwrap(typeof(DocIOUtilsIsolator).Assembly.FullName,
                            typeof(DocIOUtilsIsolator).FullName);
                }
                try {
                    _CrossDomainHelper.ConvertDocToPDFPrivate(docFilePath, pdfFilePath, imageQuality, compressionLevel, fontEmbedding);
                } catch (OutOfMemoryException ex) {
                    FCProCore.Logger.Warn(string.Format("Caught {0} in DocUIUtils isolated domain. Unloading domain and retrying...", ex.GetType().Name), ex);
                    AppDomain.Unload(_Domain);
                    _CrossDomainHelper = null;
                    if (i == MAX_ATTEMPTS) {
                        throw;
                    }
                    continue;
                }
                // Success leaves the loop at once; exception types other than OutOfMemoryException
                // propagate on the first attempt without a retry.
                break;
            }
        }

        /// <summary>
        /// Runs inside the isolated domain, because it is only invoked through the proxy.
        /// </summary>
        private void ConvertDocToPDFPrivate(string docFilePath, string pdfFilePath, int imageQuality, Syncfusion.Pdf.PdfCompressionLevel compressionLevel, PdfFontEmbedding fontEmbedding) {
            DocIOUtils.ConvertDocToPDF(docFilePath, pdfFilePath, imageQuality, compressionLevel, fontEmbedding);
        }


        public override object InitializeLifetimeService() {
            // By default MarshalByRefObject has a 5 minute (300,000 ms) lease time.
            // If the lease expires a RemotingException will be thrown when the client
            // attempts to communicate with the sponsor.
            // By overriding InitializeLifetimeService and returning null, we make sure
            // the lease will never expire.
            return null;
        }

    }
}
