/*
 * Passes an echo text to the base DeviceCommand and blocks until LastChanceHandler is handed a
 * message whose Data is that same string, or until a timeout passes. Both methods share one
 * lock-guarded dictionary of wait handles keyed by the text. Concurrent calls with the same text
 * therefore share a handle, and one reply releases them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
   public class EchoCommand : DeviceCommand<string>, IInputMessageHandler
   {
      private IDictionary<string, EventWaitHandle> _waitHandles = new Dictionary<string, EventWaitHandle>();

      private Object _lock = new Object();

      public EchoCommand(ISendInterfaceMessage msgSender)
         : base(SCFMessageTypes.Echo, msgSender)
      {
      }

      public EchoCommand(ISendInterfaceMessage msgSender, EventWaitHandle cancelWaitHandle)
         : base(SCFMessageTypes.Echo, msgSender, cancelWaitHandle)
      {
      }

      public void Execute(String echo)
      {
         this.Execute(echo, -1);
      }

      public Boolean Execute(String echo, int timeoutMS)
      {
         EventWaitHandle waitHandle = null;
         lock (_lock)
         {
            waitHandle = _waitHandles.Get(echo);

            if (waitHandle == null)
            {
               waitHandle = new ManualResetEvent(false);

               _waitHandles[echo] = waitHandle;
            }
         }

         // The handle is registered before this call, so a reply that arrives at once still finds
         // it.
         base.Execute(echo);

         // -1 waits without limit. On timeout the entry stays registered, and a later call with
         // the same text reuses it.
         return waitHandle.WaitOne(timeoutMS);
      }

      protected override void LastChanceHandler(ref InterfaceMessage msg)
      {
         if (msg == null || msg.Data == null || !(msg.Data is String)) 
         {
            return;
         }

         String echo = (String)msg.Data;

         EventWaitHandle waitHandle = null;
         lock (_lock)
         {
            waitHandle = _waitHandles.Get(echo);

            // Regardless, remove from the dictionary.  If its null doesn't matter, we can't
            // do anything with it
            _waitHandles.Remove(echo);
         }

         if (waitHandle != null)
         {
            waitHandle.Set();
         }
      }
   }
}
