/*
 * Drives the PDF-XChange 3.0 printer through per-user registry values and Win32 calls.
 * SetupPDFExchange runs first: it records a window handle and returns the ids of two registered
 * window messages. When the start message arrives, SetPDFInstanceSettings writes save options for
 * that print job. SetPrinterDefault swaps the system default printer and hands back the name of
 * the previous one so it can be restored.
 */
using Microsoft.Win32;
using System;

namespace EVTARA.FIT.FiberChek {
    public class PDFExchangeController {
        public const string PDF_PRINTER = "PDF-XChange 3.0";

        [System.Runtime.InteropServices.DllImport("Winspool.drv", EntryPoint = "SetDefaultPrinter",
           SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto,
           CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern bool SetDefaultPrinter(string printerName);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "RegisterWindowMessage",
            SetLastError = true, CharSet=System.Runtime.InteropServices.CharSet.Auto,
            CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern UInt32 RegisterWindowMessage(string lpString);

        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        /// <summary>
        /// To set pdf instance settings for printing
        /// </summary>
        public static void SetPDFInstanceSettings(Int64 messageParam, string outputFileName) {
            // The job's subkey is named from the message parameter as eight zero-padded digits,
            // e.g. 42 becomes 00000042. The save options below make the job write straight to the
            // given file, overwriting any existing one, without a dialog.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(string.Format("Software\\Tracker Software\\PDF-XChange 3.0\\Drivers\\Control\\{0:D8}", messageParam));
            key.SetValue("Save.FullFileName", outputFileName);
            key.SetValue("Save.ShowSaveDialog", "No");
            key.SetValue("Save.WhenExists", "Overwrite");
            key.SetValue("Save.App.Run", "None");
            key.SetValue("Reg.Key", "<PDF-XCHANGE-REG-KEY>");
            key.SetValue("Reg.DevCode", "<PDF-XCHANGE-DEV-CODE>");
        }

        /// <summary>
        /// To setup for PDF printing
        /// </summary>
        public static void SetupPDFExchange(IntPtr hwnd, ref uint docStart, ref uint docSaved) {
            // Sets the driver's HideProgressWindow value to 1.
            RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Tracker Software\\PDF-XChange 3.0\\Drivers\\pdfSaver");
            key.SetValue("HideProgressWindow", 1, RegistryValueKind.DWord);
            // The window handle is stored as a DWORD under the value name FiberChek2.
            key = Registry.CurrentUser.CreateSubKey("Software\\Tracker Software\\PDF-XChange 3.0\\Drivers\\Control\\Receips");
            key.SetValue("FiberChek2", hwnd.ToInt32(), RegistryValueKind.DWord);

            // RegisterWindowMessage returns the same id for the same string across processes, so
            // these ids match what the form's WndProc compares against.
            docStart = RegisterWindowMessage("PDFXC3_StartDoc");
            docSaved = RegisterWindowMessage("PDFXC3_DocSaved");
        }

        /// <summary>
        /// To set printer default to the given list of printers
        /// </summary>
        public static void SetPrinterDefault(string newPrinter, ref string oldPrinter) {
            // The current default is read before it is changed, so the caller gets back the
            // printer to restore.
            oldPrinter = GetPrinterDefault();
            SetDefaultPrinter(newPrinter);
        }

        /// <summary>
        /// To get default printer
        /// </summary>
        static string GetPrinterDefault() {
            String pkInstalledPrinters;

            // A new PrinterSettings starts on the system default printer, so its PrinterName is
            // the current default.
            System.Drawing.Printing.PrinterSettings settings = new System.Drawing.Printing.PrinterSettings();
            pkInstalledPrinters = settings.PrinterName;
            return pkInstalledPrinters;
        }
     }
}
