/*
 * Declares shared file-transfer types: a format-string logging delegate, the stages a transfer
 * passes through, and the units a size can be expressed in.
 */
using System.IO;
using System.Net.Security;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.IO.Compression;

namespace EVTARA.FIT.FiberChek.Installer.WebTransfer
{
    #region File Transfer

    public delegate void LogDelegate(string msg, params object[] args);

    public enum TransferStatus { NotStarted, CalculatingSize, Transfering, Completed, Cancelled };

    public enum SizeUnit { Bytes, KB, MB, GB };
	
	#endregion // File Transfer

}
