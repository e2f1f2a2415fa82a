/*
 * Tallies result strings and reduces them to an overall verdict and a readable summary. Update
 * counts one exact uppercase string per call, and any other string is ignored.
 */
using System;

namespace EVTARA.FIT.FiberChek.Inspection
{
  public class OverallResult
  {
    private int _overCount;
    private int _passCount;
    private int _warnCount;
    private int _failCount;

    public OverallResult()
    {
      _overCount = 0;
      _passCount = 0;
      _warnCount = 0;
      _failCount = 0;
    }

    public void Update(string result)
    {
      switch (result)
      {
        case "OVER":
          _overCount++;
          break;
        case "PASS":
          _passCount++;
          break;
        case "WARN":
          _warnCount++;
          break;
        case "FAIL":
          _failCount++;
          break;
      }
    }

    public string Result()
    {
      // Any OVER or FAIL gives "fail", otherwise any WARN gives "marginal"; with no counts at all
      // the result is "pass".
      if (_failCount > 0 || _overCount > 0)
        return "fail";
      if (_warnCount > 0)
        return "marginal";
      return "pass";
    }

    public string DetailedResult()
    {
      string result = "";
      if (_passCount > 0)
        result += string.Format("{0} passed + ", _passCount);
      if (_warnCount > 0)
        result += string.Format("{0} marginal + ", _warnCount);
      // OVER and FAIL are reported together as failed, e.g. 3 PASS, 1 WARN and 2 FAIL give "3
      // passed + 1 marginal + 2 failed".
      if (_overCount > 0 || _failCount > 0)
        result += string.Format("{0} failed", _overCount + _failCount);
      // Strips the trailing " + " left when a later part is absent, e.g. "3 passed + " becomes "3
      // passed"; with no counts the result is empty.
      return result.TrimEnd(' ', '+');
    }
  }
}
