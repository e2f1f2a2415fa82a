/*
 * Event data holding one notification message string, fixed at construction behind a private
 * setter.
 */
using System;

namespace EVTARA.FIT.SmartClassFiber
{
   public class NotificationEventArgs : EventArgs
   {
      public NotificationEventArgs(string msg) 
      {
         this.Msg = msg;
      }

      public String Msg
      {
         get; 
         private set;
      }
   }
}
