/*
 * Event data wrapping one VideoImage, assigned in the constructor behind a private setter.
 */
using System;

namespace EVTARA.FIT.SmartClassFiber
{
   public class VideoImageEventArgs : EventArgs
   {
      public VideoImageEventArgs(VideoImage image ) 
      {
         this.Image = image;
      }

      public VideoImage Image
      {
         get; 
         private set;
      }
   }
}
