/*
 * Counts per-item pass or fail outcomes and reports them either as one verdict or as a count
 * breakdown.
 */
using System;


namespace EVTARA.FIT.FiberChek.Application.OPM
{
   public class OverallResult
   {
      int _overCount;
      int _passCount;
      int _warnCount;
      int _failCount;
      public OverallResult()
      {
         _overCount = 0;
         _passCount = 0;
         _warnCount = 0;
         _failCount = 0;
      }

      public void Update(bool passes)
      {
         if (passes)
         {
            _passCount++;
         }
         else
         {
            _failCount++;
         }
      }

      /// <summary>
      /// Any failure outranks marginal, which outranks pass; with no recorded outcomes the result
      /// is "none".
      /// </summary>
      public string Result() 
      {
         if (_failCount > 0 || _overCount > 0)
            return "fail";
         else if (_warnCount > 0)
            return "marginal";
         else if (_passCount > 0)
            return "pass";
         else
            return "none";
      }

      public string DetailedResult()
      {
         String result = "";
         if (_passCount > 0)
            result += String.Format("{0} passed + ", _passCount);
         if (_warnCount > 0)
            result += String.Format("{0} marginal + ", _warnCount);
         if (_overCount > 0 || _failCount > 0)
            result += String.Format("{0} failed", _overCount + _failCount);
         // Trimming removes a dangling separator, e.g. 3 passes and no failures builds "3 passed +
         // " and returns "3 passed". 3 passes and 1 failure give "3 passed + 1 failed", and no
         // outcomes give "".
         return result.TrimEnd(new char[] {' ', '+'});
      }

   }
}
