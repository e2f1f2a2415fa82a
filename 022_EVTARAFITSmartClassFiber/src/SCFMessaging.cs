/*
 * Turns the device's binary messages into text command/response messages and pairs requests with
 * replies. SCFStringMsgStream decodes 'N' and 'T' payloads as UTF-8 and parses them as 'command =
 * response' or as a '??command??' error, then raises them as SCFStringMessage. Outgoing messages
 * are joined as 'header payload' and sent framed in carriage returns. SCFStringMsgSynchronizer
 * runs a MessageSynchronizer over that stream, matching on the command text, and packs each
 * outcome into an SCFCmdResponse.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Devices;
using EVTARA.FIT.USBPowerMeter;

namespace EVTARA.FIT.SmartClassFiber
{
   /// <summary>
   /// Cmd and Response are aliases of Header and Payload. The parts arrays, the error flag and the
   /// raw text are filled by SCFStringMsgStream when it parses a reply.
   /// </summary>
   public class SCFStringMessage : Message<string, string>
   {
      public SCFStringMessage(string header, string payload)
         : base(header, payload)
      {
      }

      public string Cmd
      {
         get { return Header; }
         internal set { Header = value; }
      }

      public string Response
      {
         get { return Payload; }
         internal set { Payload = value; }
      }

      public string[] CmdParts { get; internal set; }
      public string[] ResponseParts { get; internal set; }
      public bool CmdError { get; internal set; }
      public string OriginalString { get; internal set; }
   }

   public class SCFStringMsgStream : StreamAdapter<SCFStringMessage, SCFBinaryMessage>
   {
      internal static Char[] EQUALS_CHAR_ARRAY = new char[] { '=' };
      internal static Char[] SPACE_CHAR_ARRAY = new char[] { ' ' };

      public SCFStringMsgStream(IMessageStream<SCFBinaryMessage> innerStream)
      {
         AdaptProtected(innerStream);
      }

      /// <summary>
      /// Only a byte header is read, and any other header, including null, counts as 0x00 and is
      /// dropped. As a result, only 'N' and 'T' payloads (DeviceMessageTypes.Notification and
      /// TextMessage) reach OnNotification.
      /// </summary>
      protected override void OnInnerMessageReceived(SCFBinaryMessage msg)
      {
         // old device's header is a string, new device header is a byte
         byte header = 0x00;
         if (msg.Header is byte) header = (byte)msg.Header;             

         switch (header)
         {
            case (byte)'N':
            case (byte)'T':
               string txt = Encoding.UTF8.GetString(msg.Payload);

               this.OnNotification(txt);

               break;
         }

      }
      
      /// <summary>
      /// The greedy .+ takes everything between the first and the last '??', so '??ABC DEF??' gives
      /// cmd 'ABC DEF'.
      /// </summary>
      private static Regex _CmdErrorRegex = new Regex(@"\?\?(?<cmd>.+)\?\?");

      private void OnNotification(string msg)
      {
         if (msg == null)
         {
            return;
         }

         // Command error are formatted like:
         // ??Cmd??
         String cmd = null;
         String arg = null;
         bool isCmdError = false;

         // Check if response, the normal case
         // Response response
         String[] msgParts = msg.Split(EQUALS_CHAR_ARRAY, 2);

         // The split stops at the first '=', so 'sno = A=B' gives command SNO and response 'A=B'.
         // The command is upper-cased while the response keeps its case.
         if (msgParts.Length == 2)
         {
            cmd = msgParts[0].Trim().ToUpper();
            arg = msgParts[1].Trim();
         }
         else
         {
            // attempt to match cmd error
            Match match = _CmdErrorRegex.Match(msg);
            if (match.Success && match.Groups.Count > 0)
            {
               cmd = match.Groups["cmd"].Value.Trim();
               isCmdError = true;
            }
         }

         // Text matching neither form is still raised, with a null command and response; only
         // OriginalString keeps it.
         var ioMsg = new SCFStringMessage(cmd, arg);
         ioMsg.CmdError = isCmdError;
         ioMsg.OriginalString = msg;
         
         // Initialize parts
         if (cmd != null)
         {
            // Empty entries are dropped, so 'USBENUM  COUNT' gives two parts. Null text gets an
            // empty array, so neither array is ever null.
            ioMsg.CmdParts = cmd.Split(SPACE_CHAR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
         }
         else
         {
            ioMsg.CmdParts = new String[0];
         }

         if (arg != null)
         {
            ioMsg.ResponseParts = arg.Split(SPACE_CHAR_ARRAY, StringSplitOptions.RemoveEmptyEntries);
         }
         else
         {
            ioMsg.ResponseParts = new String[0];
         }

         this.RaiseOuterMessageReceived(ioMsg);
      }

      /// <summary>
      /// Whitespace-only parts are left out, and nothing is sent if both are. Header CAL with
      /// payload '1 2' goes out as 'CAL 1 2'.
      /// </summary>
      public override void Send(SCFStringMessage msg)
      {
         string cmd = null;
         if (!MiscUtils.IsNullOrWhiteSpace(msg.Header))
         {
            if (!MiscUtils.IsNullOrWhiteSpace(msg.Payload))
            {
               cmd = msg.Header + " " + msg.Payload;
            }
            else
            {
               cmd = msg.Header;
            }
         }
         else if (!MiscUtils.IsNullOrWhiteSpace(msg.Payload))
         {
            cmd = msg.Payload;
         }

         if (cmd != null)
         {
            this.Send(cmd);
         }
      }

      public void Send(string msg)
      {
         // The command is wrapped in carriage returns on both sides and sent with a null header,
         // so 'VER' becomes the UTF-8 bytes of '\rVER\r'.
         SCFBinaryMessage binMsg = new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\r" + msg + "\r"));

         ((ISendMessage<SCFBinaryMessage>)this.InnerStream).Send(binMsg);
      }
   }

   public class SCFStringMsgSynchronizer : IDetachable
   {
      private MessageSynchronizer<SCFStringMessage, string, string> _synchronizer;

      public SCFStringMsgSynchronizer(SCFStringMsgStream stream)
      {
         // Sync on the message header, which is the command and override to ignore case
         _synchronizer = new MessageSynchronizer<SCFStringMessage,string,string>(stream, new CaseInsensitiveStringComparer());
      }
      
      /// <summary>
      /// Replies are matched on cmd without regard to case, so 'ver' pairs with a parsed 'VER =
      /// ...' reply. TimedOut and the timeout are always copied; CmdError and Response are set only
      /// when a message came back.
      /// </summary>
      public SCFCmdResponse SendAndReceive(string cmd, string arg, int timeout = -1)
      {
         SCFStringMessage outMsg = new SCFStringMessage(cmd, arg);
         IReceivedMessage<SCFStringMessage> inMsg = _synchronizer.SendAndReceive(outMsg, true, timeout);

         SCFCmdResponse response = new SCFCmdResponse();
         response.Cmd = cmd;
         response.Arg = arg;
         response.TimedOut = inMsg.TimedOut;
         response.TimeOut = timeout;

         if (inMsg.Message != null)
         {
            response.CmdError = inMsg.Message.CmdError;
            response.Response = inMsg.Message.Payload;
         }

         return response;
      }

      public SCFCmdResponse SendAndReceive(string cmd, int timeout = -1)
      {
         return this.SendAndReceive(cmd, null, timeout);
      }

      /// <summary>
      /// Waits for a message with this command without sending anything. The result is filled as in
      /// SendAndReceive, except that Arg is not set.
      /// </summary>
      public SCFCmdResponse Receive(string cmd, int timeout = -1)
      {
         IReceivedMessage<SCFStringMessage> inMsg = _synchronizer.Receive(cmd, false, timeout);

         SCFCmdResponse response = new SCFCmdResponse();
         response.Cmd = cmd;
         response.TimedOut = inMsg.TimedOut;
         response.TimeOut = timeout;

         if (inMsg.Message != null)
         {
            response.CmdError = inMsg.Message.CmdError;
            response.Response = inMsg.Message.Payload;
         }

         return response;
      }

      public void Detach(bool recursive = true)
      {
         _synchronizer.Detach(recursive);
      }

      public void Dispose()
      {
         _synchronizer.Dispose();
      }

   }
}
