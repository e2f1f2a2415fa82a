/*
 * Builds a 256-bin grey-level histogram of an 8-bit image, optionally counting only the pixels
 * inside or outside a circle. The instance ComputeBins first works out the effective circle (a
 * fixed override, or the caller's circle widened by AddedRadiusUM converted to pixels). It then
 * passes that circle and the current ROIType and ROIPolarity to the static overload, which does
 * the counting. Each settings property raises PropertyChanged only when its value actually
 * changes.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class HistogramCalculator : IHistogramCalculator, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public HistogramCalculator()
        {
        }

        /// <summary>
        /// Starting as Disabled means every pixel is counted until a region type is chosen.
        /// </summary>
        private RegionOfInterestType _roiType = RegionOfInterestType.Disabled;
        public RegionOfInterestType ROIType 
        {
            get { return _roiType; }
            set
            {
                if (_roiType != value)
                {
                    _roiType = value;
                    NotifyPropertyChanged("ROIType");
                }
            }
        }
        private RegionOfInterestPolarity _roiPolarity;
        public RegionOfInterestPolarity ROIPolarity
        {
            get { return _roiPolarity; }
            set
            {
                if (_roiPolarity != value)
                {
                    _roiPolarity = value;
                    NotifyPropertyChanged("ROIPolarity");
                }
            }
        }

        private double _addedRadiusUM = 0d;
        public double AddedRadiusUM
        {
            get { return _addedRadiusUM; }
            set
            {
                if (_addedRadiusUM != value)
                {
                    _addedRadiusUM = value;
                    NotifyPropertyChanged("AddedRadiusUM");
                }
            }
        }

        /// <summary>
        /// When this is non-null, it replaces any circle passed to ComputeBins, and AddedRadiusUM
        /// is not applied to it.
        /// </summary>
        private FiberCircle _fixedCircle = null;
        public FiberCircle FixedCircle
        {
            get { return _fixedCircle; }
            set
            {
                if (_fixedCircle != value)
                {
                    _fixedCircle = value;
                    NotifyPropertyChanged("FixedCircle");
                }
            }
        }

        public UInt32[] ComputeBins(byte[] imageData, int width, int height, FiberCircle circle)
        {
            return ComputeBins(imageData, width, height, GetEffectiveCircle(circle), ROIType, ROIPolarity);
        }
       
        /// <summary>
        /// The radius is only widened when AddedRadiusUM is nonzero and the circle has a positive
        /// UMPerPixel, since that value converts microns to pixels. For example, 10 µm at 0.5 µm
        /// per pixel adds 20 pixels. The change goes on a new circle, so the caller's circle keeps
        /// its radius.
        /// </summary>
        private FiberCircle GetEffectiveCircle(FiberCircle circle)
        {
            if (_fixedCircle != null)
            {
                return _fixedCircle;
            }
            if (_addedRadiusUM != 0d && circle != null && circle.UMPerPixel > 0d)
            {
                FiberCircle newCircle = new FiberCircle(circle.XCenter, circle.YCenter, circle.Radius);
                newCircle.Radius += _addedRadiusUM / circle.UMPerPixel;
                return newCircle;
            }
            else
            {
                return circle;
            }
        }

        /// <summary>
        /// Pixels are read row-major with one byte each, at index x + y*width, so imageData needs
        /// at least width*height bytes. Because a byte is 0..255, each value falls within the 256
        /// bins. A zero width or height returns all-zero bins.
        /// </summary>
        public static UInt32[] ComputeBins(byte[] imageData, int width, int height, FiberCircle circle,
            RegionOfInterestType roiType, RegionOfInterestPolarity roiPolarity)
        {
            UInt32[] hist = new UInt32[256];
            for (int x = 0; x < width; ++x)
            {
                for (int y = 0; y < height; ++y)
                {
                    if (ROIContainsPoint(x, y, circle, roiType, roiPolarity))
                    {
                        hist[imageData[x + y * width]]++;
                    }
                }
            }
            return hist;
        }

        /// <summary>
        /// A Disabled type or a null circle admits every pixel. Otherwise the center and radius are
        /// truncated to int. For example, center (10.7, 5) and radius 3.9 become (10, 5) and 3, so
        /// point (13, 5) gives 9 &lt;= 9 and counts as Inside. Any polarity other than Inside takes
        /// the strict complement.
        /// </summary>
        private static bool ROIContainsPoint(int x, int y, FiberCircle circle,
            RegionOfInterestType roiType, RegionOfInterestPolarity roiPolarity)
        {
            if (roiType == RegionOfInterestType.Disabled || circle == null)
            {
                return true;
            }
            else
            {
                int dx = x - ((int)circle.XCenter);
                int dy = y - ((int)circle.YCenter);
                int circleRadius = (int)circle.Radius;
                int radiusSquared = dx * dx + dy * dy;
                if (roiPolarity == RegionOfInterestPolarity.Inside)
                {
                    return (radiusSquared <= circleRadius*circleRadius);
                }
                else // RegionOfInterestPolarity.Outside
                {
                    return (radiusSquared > circleRadius*circleRadius);
                }
            }
        }
    }
}
