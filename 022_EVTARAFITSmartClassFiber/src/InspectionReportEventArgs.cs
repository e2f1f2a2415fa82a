/*
 * Event data carrying one inspection report as text, set in the constructor behind a private
 * setter.
 */
using System;

namespace EVTARA.FIT.SmartClassFiber
{
   public class InspectionReportEventArgs : EventArgs
   {
      public InspectionReportEventArgs(String report) 
      {
         this.Report = report;
      }

      public String Report
      {
         get; 
         private set;
      }
   }
}
