/*
 * Reports which microscope buttons were pressed. Handlers can set Handled to mark the press as
 * dealt with.
 */
using System;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    public class ButtonEventArgs : EventArgs
    {
        public bool FocusButtonPressed { get; set; }
        public bool CaptureButtonPressed { get; set; }
        public bool MagnificationButtonPressed { get; set; }
        public bool SaveButtonPressed { get; set; }

        public bool Handled { get; set; }


        /// <summary>
        /// MagnificationButtonPressed is set to false explicitly here. SaveButtonPressed and
        /// Handled are not set by either constructor, so they start false.
        /// </summary>
        public ButtonEventArgs(bool focusButton, bool captureButton)
        {
            this.FocusButtonPressed = focusButton;
            this.CaptureButtonPressed = captureButton;
            this.MagnificationButtonPressed = false;
        }

        public ButtonEventArgs(bool focusButton, bool captureButton, bool magnificationButton)
        {
            this.FocusButtonPressed = focusButton;
            this.CaptureButtonPressed = captureButton;
            this.MagnificationButtonPressed = magnificationButton;
        }
    }
}
