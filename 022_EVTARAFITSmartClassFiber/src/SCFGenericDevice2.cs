/*
 * Wraps a device link that arrives as a binary message stream and builds a string command stream
 * and a request/reply synchronizer on top of it. Incoming binary messages are routed by their
 * header byte to the video, image, text, inspection and file events. Incoming string messages fill
 * the identity properties, drive the unlock challenge/response and record upload acknowledgements.
 * Two wait handles link the message handlers, which run whenever the streams deliver, to the
 * blocking Unlock and Upload calls. Detach and Dispose are the two ways to end the instance.
 */
using System;
using System.Text;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Communication;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// Once Detach has run, the stream fields are null, so the other members must not be called.
    /// </summary>
    public class SCFGenericDevice2 : IDisposable, IDetachable
    {
        /// <summary>
        /// One logger is shared by all instances; only Upload writes to it.
        /// </summary>
        private static ILogger Logger = LoggingService.GetLogger(typeof(SCFGenericDevice2));

        /// <summary>
        /// Fired by the SCFBinaryMessageStream when it receives a new notification 
        /// </summary>
        public event EventHandler<NotificationEventArgs> Notification;

        /// <summary>
        /// Fired by the SCFBinaryMessageStream when it receives a new text message 
        /// </summary>
        public event EventHandler<NotificationEventArgs> TextMessage;

        /// <summary>
        /// Fired by the SCFBinaryMessageStream when it receives a new video frame
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewVideoFrame;

        /// <summary>
        /// Fired by the SCFBinaryMessageStream when it receives a new image frame (high resolution)
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewStillImage;

        /// <summary>
        /// Fired by the SCFBinaryMessageStream when it receives a new feature map frame
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewFeatureMap;

        /// <summary>
        /// Fired by the SCFBinaryMessageStream when it receives a frame of the device's display
        /// (sent after "LCD SENDFRAMES" until "LCD STOPFRAMES")
        /// </summary>
        public event EventHandler<VideoImageEventArgs> NewLCDFrame;

        /// <summary>
        /// Receives the UTF-8 text of a binary message whose header is 'I'.
        /// </summary>
        public event EventHandler45<string> NewInspectionXml;

        /// <summary>
        /// Receives a SmartFiberFile parsed from a binary message whose header is 'L'.
        /// </summary>
        public event EventHandler45<SmartFiberFile> FileMessage;

        /// <summary>
        /// The binary stream is the source; the string stream is built on it and the synchronizer
        /// on the string stream, so all three share one connection.
        /// </summary>
        private SCFBinaryMsgStream _binaryMsgStream;
        private SCFStringMsgStream _stringMsgStream;
        private SCFStringMsgSynchronizer _stringMsgSynchronizer;
        /// <summary>
        /// Unlock resets this before sending ULK; it is set by an "ULK UNLOCKED" reply or by any
        /// RSP reply.
        /// </summary>
        private ManualResetEvent _chgResponseWait = new ManualResetEvent(false);
        /// <summary>
        /// Each UPL reply sets this. Upload resets it after every wait so that each wait sees a
        /// fresh reply.
        /// </summary>
        private ManualResetEvent _uploadWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Holds the first token of the latest UPL reply. Upload treats 1 as success.
        /// </summary>
        private int _lastUploadStatus = 0;
        /// <summary>
        /// The size is summed across UPL replies that carry a size field. The checksum is summed
        /// the same way, or becomes -1 when a reply ends in "bytes" instead of a hex value.
        /// </summary>
        private int _lastUploadSize = 0;
        private int _lastUploadChecksum = 0;

        #region Construction

        /// <summary>
        /// Subscribes to the given stream before building the layers on it. Dispose later disposes
        /// this same stream.
        /// </summary>
        public SCFGenericDevice2(SCFBinaryMsgStream msgStream)
        {
            _binaryMsgStream = msgStream;
            _binaryMsgStream.MessageReceived += msgStream_DeviceMessageReceived;

            _stringMsgStream = new SCFStringMsgStream(_binaryMsgStream);
            _stringMsgStream.MessageReceived += OnStringMsgReceived;
            _stringMsgSynchronizer = new SCFStringMsgSynchronizer(_stringMsgStream);
        }

        public string ConnectionString
        {
            get { return _binaryMsgStream.ConnectionString; }
        }

        /// <summary>
        /// Model, SerialNumber and FirmwareVersion are set only by the first non-empty MOD, SNO or
        /// VER reply; later replies do not overwrite them.
        /// </summary>
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }

        public bool IsUnlocked { get; private set; }
        /// <summary>
        /// Returns true at once if already unlocked. Otherwise it sends ULK and waits for the
        /// handler to report the outcome. With a timeout of zero or less it returns the current
        /// state without waiting.
        /// </summary>
        public bool Unlock(int timeout)
        {
            if (!IsUnlocked)
            {
                if (SerialNumber == null)
                {
                    // SNO is required for CHG/RSP sequence during the unlock process to compute a response.
                    SendAndReceive("SNO", 1000);
                }

                _chgResponseWait.Reset();
                Send("ULK");
                if (timeout > 0)
                {
                    // The wait result is ignored; the return value is whatever the handlers have
                    // set. On a timeout that is usually false.
                    _chgResponseWait.WaitOne(timeout);
                }
            }
            return IsUnlocked;
        }

        public void Send(string msg)
        {
            _stringMsgStream.Send(msg);
        }

        /// <summary>
        /// Raw bytes skip the string stream and go out as a binary message labelled
        /// "UploadPayload". Upload uses this for block bodies.
        /// </summary>
        public void Send(byte[] data)
        {
            SCFBinaryMessage msg = new SCFBinaryMessage("UploadPayload", data);
            _binaryMsgStream.Send(msg);
        }

        /// <summary>
        /// These overloads only forward to the synchronizer; a timeout of -1 is passed through
        /// unchanged.
        /// </summary>
        public SCFCmdResponse SendAndReceive(string cmd, int timeout = -1)
        {
            return _stringMsgSynchronizer.SendAndReceive(cmd, null, timeout);
        }

        public SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1)
        {
            return _stringMsgSynchronizer.SendAndReceive(cmd, arg, timeout);
        }

        public SCFCmdResponse Receive(string cmd, int timeout = -1)
        {
            return _stringMsgSynchronizer.Receive(cmd, timeout);
        }

        /// <summary>
        /// Sends a command whose answer comes in several replies, then an echo ("ECH completionEcho").
        /// Every reply to receiveCmd is collected until the echo comes back, which the device answers
        /// after the last part, or until the timeout (-1 waits without limit) passes.
        /// </summary>
        public SCFMultiPartResponse SendAndReceiveMultiPart(string sendCmd, string receiveCmd, string completionEcho, int timeout)
        {
            SCFMultiPartResponse response = new SCFMultiPartResponse();
            response.SendCmd = sendCmd;
            response.ReceiveCmd = receiveCmd;
            response.CompletionEcho = completionEcho;
            response.TimeOut = timeout;

            // The echo command name comes from the shared command map, so the sent echo and the
            // matched reply use the same text.
            string echoCmd = SCFMessageTypes.DeviceCommandMap[SCFMessageTypes.Echo];
            using (ManualResetEvent completed = new ManualResetEvent(false))
            {
                // The collector is attached before anything is sent, so early replies are not
                // missed. It drops error messages and messages without a command.
                EventHandler45<SCFStringMessage> collect = (sender, msg) =>
                {
                    if (msg.CmdError || msg.Cmd == null)
                    {
                        return;
                    }
                    // Only an echo whose payload equals completionEcho exactly ends the wait. An
                    // echo carrying another token, for example from an earlier call, counts as
                    // neither a part nor the end.
                    if (string.Equals(msg.Cmd, echoCmd, StringComparison.OrdinalIgnoreCase) && msg.Response == completionEcho)
                    {
                        completed.Set();
                    }
                    else if (string.Equals(msg.Cmd, receiveCmd, StringComparison.OrdinalIgnoreCase))
                    {
                        // Parts are added under a lock on the list because the handler runs on
                        // whatever thread the stream delivers on.
                        lock (response.Responses)
                        {
                            response.Responses.Add(msg);
                        }
                    }
                };

                _stringMsgStream.MessageReceived += collect;
                try
                {
                    Send(sendCmd);
                    Send(echoCmd + " " + completionEcho);
                    // WaitOne(-1) blocks until the echo arrives; TimedOut is true only if the echo
                    // did not come in time.
                    response.TimedOut = !completed.WaitOne(timeout);
                }
                finally
                {
                    // Removed in finally so the collector stops even when Send throws.
                    _stringMsgStream.MessageReceived -= collect;
                }
            }
            return response;
        }

        public bool QueueSentMessages
        {
            get { return _binaryMsgStream.QueueSentMessages; }
            set { _binaryMsgStream.QueueSentMessages = value; }
        }

        /// <summary>
        /// A null message or payload is ignored. A header that is not a byte leaves msgId at 0,
        /// which matches no case, so the message is dropped. Frames are decoded only when the
        /// matching event has subscribers.
        /// </summary>
        private void msgStream_DeviceMessageReceived(object sender, SCFBinaryMessage e)
        {
            if (e == null || e.Payload == null)
            {
                return;
            }

            // The first byte of the payload represents the id of the message type being received.
            byte msgId = 0;
            if (e.Header is byte)
            {
                msgId = (byte)e.Header;
            }

            String value = null;

            switch (msgId)
            {
                case (byte)'N':
                    value = Encoding.UTF8.GetString(e.Payload);
                    if (Notification != null)
                    {
                        Notification(this, new NotificationEventArgs(value));
                    }
                    break;
                case (byte)'T':
                    value = Encoding.UTF8.GetString(e.Payload);
                    if (TextMessage != null)
                    {
                        TextMessage(this, new NotificationEventArgs(value));
                    }
                    break;
                case (byte)'V':
                    if (NewVideoFrame != null)
                    {
                        VideoImageEventArgs ev = new VideoImageEventArgs(SCFMessageProcessor.CreateVideoFrame(e.Payload));
                        NewVideoFrame(this, ev);
                    }
                    break;
                case (byte)'S':
                    if (NewStillImage != null)
                    {
                        VideoImageEventArgs ev = new VideoImageEventArgs(SCFMessageProcessor.CreateVideoFrame(e.Payload));
                        NewStillImage(this, ev);
                    }
                    break;
                case (byte)'F':
                    if (NewFeatureMap != null)
                    {
                        VideoImageEventArgs ev = new VideoImageEventArgs(SCFMessageProcessor.CreateFeatureMap(e.Payload));
                        NewFeatureMap(this, ev);
                    }
                    break;
                // This constant must differ from the other case bytes, or the switch would not
                // compile.
                case DeviceMessageTypes.LCDFrame:
                    if (NewLCDFrame != null)
                    {
                        VideoImageEventArgs ev = new VideoImageEventArgs(SCFMessageProcessor.CreateVideoFrame(e.Payload));
                        NewLCDFrame(this, ev);
                    }
                    break;
                case (byte)'I':
                    if (NewInspectionXml != null)
                    {
                        NewInspectionXml(this, Encoding.UTF8.GetString(e.Payload));
                    }
                    break;
                // Payload layout: byte 0 is the file type, bytes 1 to 13 hold the name, and the
                // data starts at byte 14. A payload shorter than 14 bytes is dropped without an
                // event. For example, a 20-byte payload yields 6 data bytes.
                case (byte)'L':
                    if (FileMessage != null)
                    {
                        byte[] data = e.Payload;

                        int HdrSize = 14;
                        int nameSubStrSize = 13;

                        if (data.Length < HdrSize)
                        {
                            break;
                        }

                        SmartFiberFile file = new SmartFiberFile();
                        file.Status = SmartFiberFileStatus.Success;
                        file.Type = data[0];

                        //retrieve Name into file.Name
                        String ascii_name = Encoding.UTF8.GetString(data, 1, nameSubStrSize);
                        // The name is cut at the first NUL. With no NUL, all 13 characters are
                        // kept.
                        int nameEnd = ascii_name.IndexOf('\0');
                        file.Name = nameEnd >= 0 ? ascii_name.Substring(0, nameEnd) : ascii_name;

                        //retrieve Data into file.Data
                        file.Data = new byte[data.Length - HdrSize];
                        for (int i = 0, j = HdrSize; i < file.Data.Length; i++, j++)
                        {
                            file.Data[i] = data[j];
                        }

                        FileMessage(this, file);
                    }
                    break;
            }
        }

        /// <summary>
        /// Error messages and messages without a payload are ignored. The space-split tokens, with
        /// empty entries removed, are used only by the UPL case.
        /// </summary>
        private void OnStringMsgReceived(object sender, SCFStringMessage msg)
        {
            if (msg.CmdError)
            {
                return;
            }
            if (msg.Payload == null)
            {
                return;
            }

            string cmd = msg.Header;
            string payload = msg.Payload;

            string[] payloadTokens = payload.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);


            switch (cmd)
            {
                case "SNO":
                    // Only the first non-empty serial is kept. Unlock depends on it because the
                    // challenge response is derived from it.
                    if (string.IsNullOrEmpty(SerialNumber) && !string.IsNullOrEmpty(payload))
                    {
                        SerialNumber = payload;
                    }
                    break;
                case "MOD":
                    if (string.IsNullOrEmpty(Model) && !string.IsNullOrEmpty(payload))
                    {
                        Model = payload;
                    }
                    break;
                case "VER":
                    if (string.IsNullOrEmpty(FirmwareVersion) && !string.IsNullOrEmpty(payload))
                    {
                        FirmwareVersion = payload;
                    }
                    break;
                // A challenge is answered at once with RSP, using the serial number known at that
                // moment.
                case "CHG":
                    OnUnlockChallengeReceived(payload);
                    break;
                case "ULK":
                    // Any other ULK payload clears IsUnlocked but does not wake Unlock, which
                    // keeps waiting for a CHG/RSP exchange.
                    IsUnlocked = payload == "UNLOCKED";
                    if (IsUnlocked)
                    {
                        _chgResponseWait.Set();
                    }
                    break;
                case "RSP":
                    // RSP wakes Unlock whether the device accepted the response or not.
                    IsUnlocked = payload == "1";
                    _chgResponseWait.Set();
                    break;
                // Expected form is "status : size checksum". For example, "1 : 1024 0x1F4" gives
                // status 1, adds 1024 to the size and adds 500 to the checksum. A non-numeric
                // status token, or an empty payload, makes this handler throw.
                case "UPL":
                    _lastUploadStatus = Int32.Parse(payloadTokens[0]);
                    if (payloadTokens.Length >= 4 && payloadTokens[1] == ":")
                    {
                        _lastUploadSize += Int32.Parse(payloadTokens[2]);
                        if (payloadTokens[3] == "bytes")
                        {
                            _lastUploadChecksum = -1;
                        }
                        else
                        {
                            // An optional "0x" prefix is stripped because NumberStyles.HexNumber
                            // does not accept it.
                            string hex = payloadTokens[3].StartsWith("0x") ? payloadTokens[3].Substring(2): payloadTokens[3];
                            _lastUploadChecksum += Int32.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                        }
                    }

                    // Set after every UPL reply, including status-only replies, so Upload wakes
                    // for header acks and block acks alike.
                    _uploadWaitHandle.Set();
                    break;
                default:
                    break;
            }
        }

        private void OnUnlockChallengeReceived(string challenge)
        {
            uint response = ComputeChallengeResponse(challenge, SerialNumber);
            Send("RSP " + response);
        }

        /// <summary>
        /// Both strings are parsed as hex with a fallback of 0. If either value is 0, the response
        /// is 0.
        /// </summary>
        private static uint ComputeChallengeResponse(string challengeStr, string snoStr)
        {
            int challenge = MiscUtils.TryParseHexInt( challengeStr, 0 );
            int sno = MiscUtils.TryParseHexInt( snoStr, 0 );

            if ((challenge == 0) || (sno == 0))
            {
                return 0;
            }

            return ComputeChallengeResponse(challenge, sno);
        }

        /// <summary>
        /// XORs the constant with the serial number, rotates the low 16 bits right by the
        /// challenge's low byte mod 16, and rotates the high 16 bits left by its top byte mod 16.
        /// It then XORs the result with the challenge. Example: sno 1 gives 0x5553444B; with
        /// challenge 0x03000004, 0x444B rotated right by 4 is 0xB444 and 0x5553 rotated left by 3
        /// is 0xAA9A, so the result is 0xAA9AB444 ^ 0x03000004 = 0xA99AB440.
        /// </summary>
        private static uint ComputeChallengeResponse(int challenge, int sno)
        {
            int response = 0x5553444A;
            response ^= sno;

            int rollCount1 = (challenge >> 00) & 0xFF;
            int rollCount2 = (response >> 16) & 0xFFFF;
            int rollCount3 = (response >> 00) & 0xFFFF;

            // When the shift count mod 16 is 0, the masked left shift by 16 gives 0, so the half
            // is unchanged, which is a correct rotation by zero.
            int r1 = (((rollCount3 << (16-(rollCount1 % 16))) | (rollCount3 >> (rollCount1 % 16))) & 0xFFFF);

            int rollCount4 = (challenge >> 24) & 0xFF;
            int r2 = (((rollCount2 << (rollCount4 % 16))) | (rollCount2 >> (16 - (rollCount4 % 16)))) & 0xFFFF;

            response = (r2 << 16) | (r1);

            response ^= challenge;
            return (uint)response;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the stream passed to the constructor as well as the string stream built on it.
        /// </summary>
        public void Dispose()
        {
            _binaryMsgStream.Dispose();
            _stringMsgStream.Dispose();
        }

        #endregion


        /// <summary>
        /// A null array throws and an empty one returns 0. Otherwise the method returns the
        /// device's total size on success, -1 on a checksum mismatch, or the last status.
        /// </summary>
        public int Upload(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data.Length == 0)
            {
                return 0;
            }

            int fileSize = data.Length;
            int fileChksum = 0;
            for (int i = 0; i < fileSize; i++)
            {
                // The checksum is the plain sum of the byte values in an int, matching the sums
                // the device reports.
                fileChksum += data[i];
            }
            Logger.Debug("Upload: size={0} checksum={1}", fileSize, fileChksum);

            int expectedTimeMS = 0;
            int bufferTimeMS = 0;
            // expectedTimeMS is only logged. bufferTimeMS, at 1 ms per byte of the whole file,
            // sets the wait for each block body.
            expectedTimeMS = (int)(0.0012 * fileSize);
            bufferTimeMS = (int)(1.0 * fileSize);
            Logger.Debug("Upload: expectedTimeMS={0} (std={1})", bufferTimeMS, expectedTimeMS);

            // Cleared before the first send so that acks and totals from an earlier upload do not
            // count.
            _uploadWaitHandle.Reset();
            _lastUploadStatus = 0;
            _lastUploadSize = 0;
            _lastUploadChecksum = 0;

            int i2 = 0;
            int sendBlockSize = 0;

            while (fileSize > 0)
            {
                // Blocks are at most 1 MiB. For example, 2,621,440 bytes go as 1,048,576 at offset
                // 0, 1,048,576 at offset 1,048,576 and 524,288 at offset 2,097,152.
                if (fileSize > 1024 * 1024)
                {
                    sendBlockSize = 1024 * 1024;
                }
                else
                {
                    sendBlockSize = fileSize;
                }
                fileSize -= sendBlockSize;

                byte[] sendBlock = new byte[sendBlockSize];
                int srcIndex = i2;
                for (int j = 0; j < sendBlockSize; j++)
                {
                    sendBlock[j] = data[srcIndex];
                    srcIndex++;
                }

                string header = "UPL";
                // The header announces the block size and its offset in the file before the body
                // is sent.
                string payload = sendBlockSize + " " + i2.ToString();
                // Send size to syncronize
                Send(header + " " + payload);
                i2 += sendBlockSize;

                // Wait for UPL ack.
                bool receivedAck = _uploadWaitHandle.WaitOne(500);
                _uploadWaitHandle.Reset();

                // Only an explicit ack with a status other than 1 ends the loop. If no ack arrives
                // within 500 ms, the block is still sent.
                if (_lastUploadStatus != 1 && receivedAck)
                    break;

                // Reset status.
                _lastUploadStatus = 0;

                if (sendBlockSize > 0)
                {
                    Send(sendBlock);
                    // For a 10,000-byte file this waits up to max(1000, 60000) = 60000 ms per
                    // block.
                    receivedAck = _uploadWaitHandle.WaitOne((int)Math.Max(1000, 6 * bufferTimeMS));
                    _uploadWaitHandle.Reset();
                }
            }

            Logger.Debug("Upload: UPL ack wait expired");
            Logger.Debug("Upload: _lastUploadChecksum={0} _lastUploadStatus={1}", _lastUploadChecksum, _lastUploadStatus);

            // A checksum of -1 means the device reported sizes only, so the size and status decide
            // the result.
            if (_lastUploadChecksum == -1 && _lastUploadStatus == 1)
            {
                return _lastUploadSize;
            }

            // Compares the local byte sum with the device's summed checksums. For example, blocks
            // summing to 300 and 200 must produce reports of 0x12C and 0xC8, totalling 500.
            if (fileChksum != _lastUploadChecksum)
            {
                return -1;
            }

            if (_lastUploadStatus == 1)
            {
                return _lastUploadSize;
            }

            return _lastUploadStatus;
        }


        /// <summary>
        /// Unhooks this instance's handlers and forwards Detach, then clears the fields. The null
        /// checks make a second call do nothing. The binary stream is detached, always with true,
        /// only when recursive is true, while the string stream and the synchronizer receive the
        /// flag as given.
        /// </summary>
        public void Detach(bool recursive = true)
        {
            if (_binaryMsgStream != null)
            {
                _binaryMsgStream.MessageReceived -= msgStream_DeviceMessageReceived;
            }

            if (_stringMsgStream != null)
            {
                _stringMsgStream.MessageReceived -= OnStringMsgReceived;
            }

            if (_binaryMsgStream != null)
            {
                if (recursive)
                {
                    _binaryMsgStream.Detach(true);
                }

            }

            if (_stringMsgStream != null)
            {
                _stringMsgStream.Detach(recursive);
            }

            if (_stringMsgSynchronizer != null)
            {
                _stringMsgSynchronizer.Detach(recursive);
            }

            _binaryMsgStream = null;
            _stringMsgStream = null;
            _stringMsgSynchronizer = null;

        }
    }
}
