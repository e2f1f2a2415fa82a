/*
 * Holds a file path and a validity flag for binding. Each setter raises PropertyChanged only when
 * the value actually changes.
 */
using System.ComponentModel;

namespace EVTARA.FIT.Logging.Viewer
{// namespace EVTARA.FIT.Logging.Viewer

   public class FileSourceVM : INotifyPropertyChanged
   {
      string _path;
      bool _isValid;

      public event PropertyChangedEventHandler PropertyChanged;
      void NotifyPropertyChanged(string propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      public FileSourceVM() { }
      /// <summary>
      /// Sets the field directly, so no change notification is raised.
      /// </summary>
      public FileSourceVM(string path)
      {
         _path = path;
      }

      public string Path
      {
         get { return _path; }
         set
         {
            // Skipping equal values avoids needless notifications. Setting the same path twice
            // raises PropertyChanged once.
            if (_path != value)
            {
               _path = value;
               NotifyPropertyChanged("Path");
            }
         }
      }

      public bool IsValid
      {
         get { return _isValid; }
         set
         {
            if (_isValid != value)
            {
               _isValid = value;
               NotifyPropertyChanged("IsValid");
            }
         }
      }

   }// class FileSourceVM

}// namespace EVTARA.FIT.Logging.Viewer
