/*
 * Maps startup actions to values for a window, and provides a shared Default instance whose single
 * entry sets GoLive to true. Reading a missing action through the indexer throws
 * KeyNotFoundException from the dictionary, so check ContainsAction first.
 */
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Application
{
    public class WindowStartupParams
    {
        /// <summary>
        /// One shared, mutable instance: changes made through its indexer are seen by every user of
        /// Default.
        /// </summary>
        public static readonly WindowStartupParams Default;
        
        static WindowStartupParams()
        {
            Default = new WindowStartupParams();
            Default[WindowStartupAction.GoLive] = true;
        }

        public WindowStartupParams()
        {
            this._internalMap = new Dictionary<WindowStartupAction, object>();
        }        
#region Private Members

        Dictionary<WindowStartupAction, object> _internalMap;

#endregion
        
#region Public Members

        public IEnumerable<WindowStartupAction> Actions
        {
            get
            {
                // Returns the dictionary's live key collection, so it reflects actions added
                // later.
                return _internalMap.Keys;
            }
        }

        public bool ContainsAction(WindowStartupAction action)
        {
            return _internalMap.ContainsKey(action);
        }

        public object this[WindowStartupAction action]
        {
            get
            {
                return _internalMap[action];
            }

            set
            {
                // Assignment adds or overwrites, so setting the same action twice keeps the last
                // value.
                _internalMap[action] = value;
            }
        }
#endregion
    }
}
