/*
 * Tests one event against a filter rule in which each set part must equal the event's value and
 * unset parts match anything.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.Analytics
{
  public class UstatsFilterItem
  {
    public UstatsFilterItem()
    {
      this.EventProps = new Dictionary<string, string>();
    }

    public string Category { get; set; }

    public string Action { get; set; }

    public IDictionary<string, string> EventProps { get; private set; }

    public bool IsMatch(string category, string action, IDictionary<string, string> eventProps)
    {
      // A rule with nothing set matches no event rather than every event.
      if (this.Category == null && this.Action == null && this.EventProps.Count == 0)
      {
        return false;
      }

      if (this.Category != null && this.Category != category)
      {
        return false;
      }

      if (this.Action != null && this.Action != action)
      {
        return false;
      }

      // Every rule property must be present in the event with the same value, compared
      // case-sensitively; extra event properties are ignored.
      if (this.EventProps.Count > 0)
      {
        foreach (var prop in this.EventProps)
        {
          if (!eventProps.ContainsKey(prop.Key))
          {
            return false;
          }

          if (eventProps[prop.Key] != prop.Value)
          {
            return false;
          }
        }
      }

      return true;
    }
  }
}
