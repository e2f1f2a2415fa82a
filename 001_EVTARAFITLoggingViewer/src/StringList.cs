using System.Collections.Generic;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   /// <summary>
   /// Adds nothing to List&lt;string&gt;; it only gives that list a non-generic type name.
   /// </summary>
   internal class StringList : List<string>
   {
      public StringList() { }

   }// class StringList

}// namespace EVTARA.FIT.Logging.Viewer
