// Stand-in for Syncfusion Essential PDF (Syncfusion.Pdf.Security): the encryption settings a loaded document is
// saved with; PDFsharp does the encryption.
using System;

namespace Syncfusion.Pdf.Security
{
    public enum PdfEncryptionKeySize
    {
        Key40Bit = 1,
        Key128Bit = 2,
        Key256Bit = 3
    }

    public enum PdfEncryptionAlgorithm
    {
        RC4,
        AES
    }

    [Flags]
    public enum PdfPermissionsFlags
    {
        Default = 0,
        Print = 4,
        EditContent = 8,
        CopyContent = 16,
        EditAnnotations = 32,
        FillFields = 256,
        AccessibilityCopyContent = 512,
        AssembleDocument = 1024,
        FullQualityPrint = 2048
    }

    /// <summary>Passwords, permissions and cipher of a document; encryption is on once a password is set.</summary>
    public class PdfSecurity
    {
        public PdfSecurity()
        {
            KeySize = PdfEncryptionKeySize.Key128Bit;
            Algorithm = PdfEncryptionAlgorithm.RC4;
            OwnerPassword = string.Empty;
            UserPassword = string.Empty;
        }

        public PdfEncryptionKeySize KeySize { get; set; }

        public PdfEncryptionAlgorithm Algorithm { get; set; }

        public string OwnerPassword { get; set; }

        public string UserPassword { get; set; }

        public PdfPermissionsFlags Permissions { get; set; }

        internal bool IsEncrypted
        {
            get { return !string.IsNullOrEmpty(OwnerPassword) || !string.IsNullOrEmpty(UserPassword); }
        }

        /// <summary>Sets these passwords, permissions and cipher on the PDFsharp document before it is saved.</summary>
        internal void ApplyTo(PdfSharp.Pdf.PdfDocument document)
        {
            if (!IsEncrypted)
                return;
            var settings = document.SecuritySettings;
            settings.OwnerPassword = string.IsNullOrEmpty(OwnerPassword) ? UserPassword : OwnerPassword;
            settings.UserPassword = UserPassword ?? string.Empty;
            // Of the permission flags, only AccessibilityCopyContent is not passed on, so setting
            // it has no effect in this stub, whereas Syncfusion writes it into the saved
            // document's permissions.
            settings.PermitPrint = (Permissions & PdfPermissionsFlags.Print) != 0;
            settings.PermitFullQualityPrint = (Permissions & PdfPermissionsFlags.FullQualityPrint) != 0;
            settings.PermitExtractContent = (Permissions & PdfPermissionsFlags.CopyContent) != 0;
            settings.PermitModifyDocument = (Permissions & PdfPermissionsFlags.EditContent) != 0;
            settings.PermitAnnotations = (Permissions & PdfPermissionsFlags.EditAnnotations) != 0;
            settings.PermitFormsFill = (Permissions & PdfPermissionsFlags.FillFields) != 0;
            settings.PermitAssembleDocument = (Permissions & PdfPermissionsFlags.AssembleDocument) != 0;
            var handler = document.SecurityHandler;
            if (Algorithm == PdfEncryptionAlgorithm.AES)
            {
                if (KeySize == PdfEncryptionKeySize.Key256Bit)
                    handler.SetEncryptionToV5();
                else
                    handler.SetEncryptionToV4UsingAES();
            }
            else if (KeySize == PdfEncryptionKeySize.Key40Bit)
                handler.SetEncryptionToV1();
            else
                handler.SetEncryptionToV2With128Bits();
        }
    }
}
