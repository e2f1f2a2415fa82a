/*
 * Reports whether an event, given by category, action and properties, matches any item in a list
 * of filter items; an empty list matches nothing.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.Analytics
{
  public class UstatsFilter
  {
    public UstatsFilter()
    {
      this.Items = new List<UstatsFilterItem>();
    }

    public IList<UstatsFilterItem> Items { get; private set; }

    public bool IsMatch(string category, string action, IDictionary<string, string> eventProps)
    {
      // Returns at the first item that matches.
      for (var i = 0; i < this.Items.Count; i++)
      {
        if (this.Items[i].IsMatch(category, action, eventProps))
        {
          return true;
        }
      }
      return false;
    }
  }
}
