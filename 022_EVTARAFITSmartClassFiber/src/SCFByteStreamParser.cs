/*
 * Reassembles framed device messages from raw byte chunks delivered by the inner byte stream and
 * raises each complete one as an SCFBinaryMessage; outgoing messages are written to the inner
 * stream as their payload bytes. Chunks reach ProcessBytes through OnInnerMessageReceived, and a
 * byte-at-a-time state machine keeps its _State and partial _Msg between calls, so a frame may be
 * split over any number of chunks. A frame is two backslashes and two dashes, three ASCII digits
 * of sequence number, a type byte, a four-byte little-endian length and the payload. Then come two
 * dashes and two slashes, followed by the sequence digits and type byte again. Any mismatch drops
 * the partial frame through Reset.
 */
using System;
using System.Linq;
using System.Text;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// An adapter to assemble Orca or PCM messages from an arbitrary-length byte array.
    /// </summary>
    public class SCFByteStreamParser : StreamAdapter<SCFBinaryMessage, byte[]>
    {
        static readonly byte[] NOPBytes = Encoding.ASCII.GetBytes("\rNOP\r");

        internal const uint _StartOfMsg = 0x2D2D5C5C;
        internal const uint _EndOfMsg =   0x2F2F2D2D;

        static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFByteStreamParser));

        /// <summary>
        /// Each state names the next byte expected; the A states read the header fields and the B
        /// states check the trailer's copy of them against the header.
        /// </summary>
        private enum State
        {
            msgStart1,
            msgStart2,
            msgStart3,
            msgStart4,
            msgSeqID1A,
            msgSeqID2A,
            msgSeqID3A,
            msgTypeA,
            msgLen1,
            msgLen2,
            msgLen3,
            msgLen4,
            msgReceiving,
            msgEnd1,
            msgEnd2,
            msgEnd3,
            msgEnd4,
            msgSeqID1B,
            msgSeqID2B,
            msgSeqID3B,
            msgTypeB
        };

        /// <summary>
        /// Carried across ProcessBytes calls; msgStart1 means no frame is in progress.
        /// </summary>
        private State _State = State.msgStart1;
        private MessageFrame _Msg = null;

        /// <summary>
        /// Number of the last dispatched frame, computed from its three digits; it starts at 0xFF,
        /// which the skip check treats as no frame dispatched yet.
        /// </summary>
        private uint _LastMsgID = 0xFF;
        /// <summary>
        /// Number of the last frame whose digits were read, whether or not it was later dispatched;
        /// it is only written to the debug log.
        /// </summary>
        private uint _LastStartedMsgID = 0xFF;

        public SCFByteStreamParser(IMessageStream<byte[]> byteStream)
        {
            AdaptProtected(byteStream);
        }

        /// <summary>
        /// When set, each payload chunk of a frame of type F, I, L or S also raises a progress
        /// message.
        /// </summary>
        internal bool EnableProgressMessages { get; set; }

        protected override void OnInnerMessageReceived(byte[] bytes)
        {
            ProcessBytes(bytes);
        }

        /// <summary>
        /// No frame markers are added here; msg.Payload goes to the inner stream as it is.
        /// </summary>
        public override void Send(SCFBinaryMessage msg)
        {
            if (msg == null) throw new ArgumentNullException("msg");
            if (InnerStream == null) throw new InvalidOperationException("Cannot send message because InnerStream is null");

            InnerStream.Send(msg.Payload);
        }

        /// <summary>
        /// Drops any partial frame so the parser waits for the first start byte again.
        /// </summary>
        public void Reset()
        {
            _State = State.msgStart1;
            _Msg = null;
        }

        /// <summary>
        /// Called only from msgTypeB, once the trailer has matched the header.
        /// </summary>
        private void _DispatchMsg()
        {
            SCFBinaryMessage m = new SCFBinaryMessage(_Msg.Type, _Msg.Data);
            RaiseOuterMessageReceived(m);
        }

        /// <summary>
        /// Frame being assembled: SequenceID packs the three raw ASCII digit bytes, first digit
        /// lowest, and BytesReceived counts payload bytes copied so far.
        /// </summary>
        private class MessageFrame
        {
            public uint SequenceID = 0;
            public byte Type = (byte)'N';
            public int Length = 0;
            public int BytesReceived = 0;
            public byte[] Data = null;

            public byte this[int index]
            {
                get
                {
                    return Data[index];
                }
            }

            public MessageFrame()
            {
            }
        }

        /// <summary>
        /// The index advances only when a state consumes a byte; states that reset on a mismatch
        /// leave i in place, so that byte is tested again from msgStart1. For example, with the
        /// bytes backslash, 'A', backslash, backslash, dash, dash, the 'A' fails msgStart2, is
        /// re-read and skipped by msgStart1, and the last four bytes then open a frame.
        /// </summary>
        private void ProcessBytes(byte[] inData)
        {
            for (int i = 0; i < inData.Length; )
            {
                switch (_State)
                {
                    case State.msgStart1:
                        // This is the one state that consumes its byte unconditionally, which
                        // keeps the loop moving when every other state resets without consuming.
                        if (inData[i++] == '\\') _State = State.msgStart2;
                        break;

                    case State.msgStart2:
                        if (inData[i] == '\\')
                        {
                            i += 1;
                            _State = State.msgStart3;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgStart3:
                        if (inData[i] == '-')
                        {
                            i += 1;
                            _State = State.msgStart4;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgStart4:
                        if (inData[i] == '-')
                        {
                            i += 1;
                            // _Msg exists only from here until the next Reset.
                            _Msg = new MessageFrame();
                            _State = State.msgSeqID1A;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgSeqID1A:
                        {
                            byte b = inData[i];

                            if (b >= '0' && b <= '9')
                            {
                                i += 1;
                                // The first digit's ASCII byte goes in the low byte of SequenceID;
                                // the second and third go in bits 8–15 and 16–23.
                                _Msg.SequenceID = b;
                                _State = State.msgSeqID2A;
                            }
                            else
                            {
                                Reset();
                            }
                        }
                        break;

                    case State.msgSeqID2A:
                        {
                            byte b = inData[i];

                            if (b >= '0' && b <= '9')
                            {
                                i += 1;
                                _Msg.SequenceID |= ((uint)b) << 8;
                                _State = State.msgSeqID3A;
                            }
                            else
                            {
                                Reset();
                            }
                        }
                        break;

                    case State.msgSeqID3A:
                        {
                            byte b = inData[i];

                            if (b >= '0' && b <= '9')
                            {
                                i += 1;
                                _Msg.SequenceID |= ((uint)b) << 16;
                                _State = State.msgTypeA;

                                // Did we miss a message?
                                uint tnum = (uint)(b - (byte)'0') + ((uint)10 * (((_Msg.SequenceID >> 8) & 0xff) - (byte)'0')) + ((uint)100 * ((_Msg.SequenceID & 0xff) - (byte)'0'));
                                // tnum is the decimal value of the digits, first digit most
                                // significant: '0','4','2' give SequenceID 0x323430 and tnum 2 +
                                // 10*4 + 100*0 = 42. A gap from the last dispatched number is only
                                // logged and the frame is still parsed. 0 is logged whenever a
                                // frame has been dispatched before, while with nothing dispatched
                                // yet 0 passes without a log line.
                                if (tnum == 0 && _LastMsgID != 0xFF)
                                {
                                    Logger.Debug("Error: Skipped msg. Currend ID is {0}\n       Last started msg was {1}\n       Last dispatched msg was {2}", tnum, _LastStartedMsgID, _LastMsgID);
                                }
                                else if (tnum != _LastMsgID + 1)
                                {
                                    // We're expecting the next sequential number
                                    if (_LastMsgID != 0xFF || tnum != 0)
                                    {
                                        Logger.Debug("Error: Skipped msg. Currend ID is {0}\n       Last started msg was {1}\n       Last dispatched msg was {2}", tnum, _LastStartedMsgID, _LastMsgID);
                                    }
                                }
                                
                                _LastStartedMsgID = tnum;
                            }
                            else
                            {
                                Reset();
                            }
                        }
                        break;

                    case State.msgTypeA:
                        {
                            byte b = inData[i];

                            // Only these letters or the LCD frame type are accepted as the type;
                            // any other byte drops the frame.
                            if (b == (byte)'V' || b == (byte)'S' || b == (byte)'F' || b == (byte)'N'
                                               || b == (byte)'I' || b == (byte)'T' || b == (byte)'P'
                                               || b == (byte)'L' || b == DeviceMessageTypes.LCDFrame)
                            {
                                i += 1;
                                _Msg.Type = b;
                                _State = State.msgLen1;
                            }
                            else
                            {
                                Reset();
                            }
                        }
                        break;

                    case State.msgLen1:
                        // Length is read least significant byte first: bytes 10 02 00 00 give
                        // 0x0210 = 528.
                        _Msg.Length = inData[i++];
                        _State = State.msgLen2;
                        break;

                    case State.msgLen2:
                        _Msg.Length |= inData[i++] << 8;
                        _State = State.msgLen3;
                        break;

                    case State.msgLen3:
                        _Msg.Length |= inData[i++] << 16;
                        _State = State.msgLen4;
                        break;

                    case State.msgLen4:
                        _Msg.Length |= inData[i++] << 24;
                        // A set top bit in the last length byte makes Length negative, which drops
                        // the frame before any buffer is requested.
                        if (_Msg.Length < 0)
                        {
                            Reset();
                            break;
                        }
                        // A length of zero copies nothing in msgReceiving and moves straight on to
                        // the end marker.
                        _Msg.Data = ByteArrayPool.Next(_Msg.Length);
                        _State = State.msgReceiving;
                        break;

                    case State.msgReceiving:
                        {
                            // Copies as much of the payload as this chunk holds; the rest comes
                            // with later calls. With Length 528 and 500 bytes left in the chunk,
                            // 500 are copied now and the next chunk supplies the other 28 before
                            // the end marker is checked.
                            int xfr = Math.Min(inData.Length-i, _Msg.Length-_Msg.BytesReceived);
                            Array.Copy(inData, i, _Msg.Data, _Msg.BytesReceived, xfr);
                            _Msg.BytesReceived += xfr;
                            if (EnableProgressMessages)
                            {
                                switch (_Msg.Type)
                                {
                                    case (byte)'F':
                                    case (byte)'I':
                                    case (byte)'L':
                                    case (byte)'S':
                                        // The progress type puts the frame's type byte under
                                        // 0x5000, so 'F' gives 0x5046, and its data is
                                        // BytesReceived then Length as four-byte integers in the
                                        // machine's byte order. One is raised per payload chunk,
                                        // the last included.
                                        ushort progType = (ushort)(0x5000 | _Msg.Type);
                                        byte[] progData = new byte[8];
                                        Array.Copy(BitConverter.GetBytes(_Msg.BytesReceived), 0, progData, 0, 4);
                                        Array.Copy(BitConverter.GetBytes(_Msg.Length), 0, progData, 4, 4);
                                        RaiseOuterMessageReceived(new SCFBinaryMessage(progType, progData));
                                        break;
                                }
                            }
                            i += xfr;
                            if (_Msg.BytesReceived == _Msg.Length)
                            {
                                _State = State.msgEnd1;
                            }
                        }
                        break;

                    case State.msgEnd1:
                        if (inData[i] == '-')
                        {
                            i += 1;
                            _State = State.msgEnd2;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgEnd2:
                        if (inData[i] == '-')
                        {
                            i += 1;
                            _State = State.msgEnd3;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgEnd3:
                        if (inData[i] == '/')
                        {
                            i += 1;
                            _State = State.msgEnd4;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgEnd4:
                        if (inData[i] == '/')
                        {
                            i += 1;
                            _State = State.msgSeqID1B;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgSeqID1B:
                        // The trailer must repeat the header's three digit bytes and type byte;
                        // any mismatch discards the whole payload.
                        if (inData[i] == (_Msg.SequenceID & 0xff))
                        {
                            i += 1;
                            _State = State.msgSeqID2B;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgSeqID2B:
                        if (inData[i] == ((_Msg.SequenceID >> 8) & 0xff))
                        {
                            i += 1;
                            _State = State.msgSeqID3B;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgSeqID3B:
                        if (inData[i] == ((_Msg.SequenceID >> 16) & 0xff))
                        {
                            i += 1;
                            _State = State.msgTypeB;
                        }
                        else
                        {
                            Reset();
                        }
                        break;

                    case State.msgTypeB:
                        if (inData[i] == _Msg.Type)
                        {
                            i += 1;
                            // The digits become the same decimal number as tnum in msgSeqID3A, for
                            // the next frame's skip check.
                            _LastMsgID = (uint)(((_Msg.SequenceID >> 16) & 0xff) - (byte)'0');
                            _LastMsgID += (uint)(10 * (((_Msg.SequenceID >> 8) & 0xff) - (byte)'0'));
                            _LastMsgID += (uint)(100 * ((_Msg.SequenceID & 0xff) - (byte)'0'));
                            _DispatchMsg();
                        }
                        // Runs whether or not the type matched; on a mismatch that byte is not
                        // consumed and is re-read as a possible frame start.
                        Reset();
                        break;
                }
            }
        }
    }
}
