using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.Communication;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.Analytics;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Applications.Utils;

using Microsoft.Practices.Unity;

namespace EVTARA.FIT.FiberChek.UI.OPM
{
    /// <summary>
    /// This is the OPM Display in the text format. This class contains the logic for the text autosizing.
    /// </summary>
    public partial class OPMReadingDisplay : UserControl
    {
        /// <summary>
        /// Gets or sets the enable text auto sizing.
        /// </summary>
        public Boolean EnableTextAutoSizing
        {
            get
            {
                return (bool)GetValue(EnableTextAutoSizingProperty);
            }
            set
            {
                SetValue(EnableTextAutoSizingProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true and affects measure, so turning it on or off forces a new measure pass
        /// in which the scale factor is computed again or skipped.
        /// </summary>
        public static readonly DependencyProperty EnableTextAutoSizingProperty = DependencyProperty.Register("EnableTextAutoSizing", typeof(bool), typeof(OPMReadingDisplay), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsMeasure, OnEnableTextAutoSizingChanged));
        private static void OnEnableTextAutoSizingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((OPMReadingDisplay)d).OnEnableTextAutoSizingChanged(e);
        }

        protected virtual void OnEnableTextAutoSizingChanged(DependencyPropertyChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }

        /// <summary>
        /// control should scale by this value.
        /// </summary>
        private double _scaleFactor = 1;
        /// <summary>
        /// Desired size of ReadingTextBlock.
        /// </summary>
        private Size _readingTxtBlkDesiredSize;
        /// <summary>
        /// Desired size of NoReadingTextBlock.
        /// </summary>
        private Size _noReadingTxtBlkDesiredSize;

        
        /// <summary>
        /// Initializes a new instance of the <see cref="OPMReadingDisplay"/> class.
        /// </summary>
        public OPMReadingDisplay()
        {
            this.InitializeComponent();
        }
       
        /// <summary>
        /// Called when [arrange override].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EVTARA.FIT.DotNetCommons.WPFUtils.LayoutCallbackEventArgs"/> instance containing the event data.</param>
        void layoutContainer_OnArrangeOverride(object sender, LayoutCallbackEventArgs e)
        {
            if ((!EnableTextAutoSizing) || DesignerProperties.GetIsInDesignMode(this))
                {
                    // auto-sizing is NOT enabled.
                    return;
                }
            
            // Scales the reading up about its right edge (centre x is the measured width, y is 0),
            // so the number grows leftward and upward from that corner.
            this.readingTxtBlkBorder.LayoutTransform = new ScaleTransform(_scaleFactor, _scaleFactor, _readingTxtBlkDesiredSize.Width, 0);

            // The units grow by half as much as the reading: a factor of 3 gives (3+1)/2 = 2, and
            // a factor of 1 leaves them at 1.
            this.unitsStackPanel.LayoutTransform = new ScaleTransform((_scaleFactor+1)/2, (_scaleFactor+1)/2);

            // The spacer columns grow with the text so the gaps keep their proportion, e.g. a
            // factor of 2 makes each 10 wide.
            this.leftCol.Width = this.centerCol.Width = new GridLength(5 * this._scaleFactor);

            // Scales the no-device message about its own centre, using the size captured in
            // MeasureOverride.
            this.noDeviceTxtBlk.LayoutTransform = new ScaleTransform(_scaleFactor, _scaleFactor, _noReadingTxtBlkDesiredSize.Width * 0.5 , _noReadingTxtBlkDesiredSize.Height * 0.5);
        }

        /// <summary>
        /// Called when [measure override].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EVTARA.FIT.DotNetCommons.WPFUtils.LayoutCallbackEventArgs"/> instance containing the event data.</param>
        void layoutContainer_OnMeasureOverride(object sender, LayoutCallbackEventArgs e)
        {
            if ((!EnableTextAutoSizing) || DesignerProperties.GetIsInDesignMode(this))
            {
                // auto-sizing is NOT enabled.
                return;
            }

            
            Size providedSize = e.InputSize;
            
            // The measured size of the visible block is kept so that the arrange pass and the
            // output size work from the unscaled text.
            this.readingTxtBlk.Measure(providedSize);
            _readingTxtBlkDesiredSize = this.readingTxtBlk.DesiredSize;

            //Since we dont want the reading text lblk to flash between it's original size and the scaled size,
            //measure a hidden text block with the same text as ReadingTextBlock. Use the desired size from that textblk
            //to decide the scalefactor as opposed to measuring ReadingTextBlock which will give NaN.
            this.hiddentTxtBlk.Measure(providedSize);
            Size hiddenReadingTxtBlkDesiredSize = this.hiddentTxtBlk.DesiredSize;


            // The factor comes from the hidden copy because the visible block already carries a
            // layout transform and would not give a usable unscaled size.
            _scaleFactor = ComputeScaleFactor(providedSize, hiddenReadingTxtBlkDesiredSize);
            
            // Reports the scaled size to the container, e.g. a 40x20 reading with a factor of 2.5
            // asks for 100x50.
            e.OutputSize = new Size(_readingTxtBlkDesiredSize.Width * _scaleFactor, _readingTxtBlkDesiredSize.Height * _scaleFactor);
            
            // Marks the measure as handled, so the container takes OutputSize instead of measuring
            // the content itself.
            e.Handled = true;
        }

        /// <summary>
        /// Computes the scale factor.
        /// </summary>
        /// <param name="availableSize">The available size.</param>
        /// <param name="desiredSize">The desired size.</param>
        /// <returns></returns>
        private static double ComputeScaleFactor(Size availableSize, Size desiredSize)
        {
            double scaleFactor = 1;
            // Each ratio is clamped to at least 1, so text that doesn't fit is never shrunk, only
            // enlarged.
            double widthScale = Math.Max(1, availableSize.Width / desiredSize.Width);
            double heightScale = Math.Max(1, availableSize.Height / desiredSize.Height);
            // Takes the smaller ratio so the text fits both ways: 200x60 available for 50x20 text
            // gives min(4, 3) = 3.
            scaleFactor = Math.Min(widthScale, heightScale);
            // A zero-sized desired size, or an infinite available size, gives a non-finite ratio;
            // in that case it falls back to 1.
            return MiscUtils.IsFinite(scaleFactor) ? scaleFactor : 1;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size grid = base.MeasureOverride(constraint);
            // Captured after the base measure, since DesiredSize holds a value only once the grid
            // has measured its children.
            _noReadingTxtBlkDesiredSize = noDeviceTxtBlk.DesiredSize;
            return grid;
        }
    }
}
