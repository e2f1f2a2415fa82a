/*
 * Counts 8-bit pixel values into 256 bins, optionally only inside a fiber circle, and derives
 * summary statistics from the counts. A Histogram first fills single-bin gaps in the given bins,
 * then computes mean, standard deviation, median, mode, range, peak count and total, all in its
 * constructor. AutoThresholdTrim separately finds the bin range that is left after trimming given
 * fractions of the pixels from each end.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EVTARA.FIT.FiberChek.Automation.Inspection;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.SST.FFOS;
using System.Drawing;

namespace EVTARA.FIT.FiberChek.Graphix
{
    public class Histogram : IHistogram
    {
        /// <summary>
        /// Each byte value indexes its own bin, so a pixel of value 200 adds one to bin 200; an
        /// empty array gives all zeros.
        /// </summary>
        public static uint[] GetBins(byte[] imageData)
        {
            var result = new uint[256];
            for (int i=0; i<imageData.Length; i++)
            {
                result[imageData[i]] += 1;
            }

            return result;
        }

        /// <summary>
        /// Pixels are read row by row at i + j * width, so imageData must hold at least width *
        /// height bytes; with a roi, only points the circle contains are counted.
        /// </summary>
        public static uint[] GetBins(byte[] imageData, int width, int height, FiberCircle roi)
        {
            var result = new uint[256];
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (roi != null)
                    {
                        if (roi.ContainsPoint(new Point(i, j)))
                        {
                            result[(int)imageData[i + j * width]] += 1;
                        }
                    }
                    else
                    {
                        result[(int)imageData[i + j * width]] += 1;
                    }
                }
            }

            return result;
        }

        public Histogram(uint[] bins)
        {
            // Exactly 256 bins are required, because every later step indexes bins 0 to 255
            // directly.
            if (bins.Length != 256) throw new ArgumentException("The array must have exactly 256 elements");
            Bins = FillHoles(bins);
            CalculateStats();
        }

        private static uint[] FillHoles(uint[] bins)
        {
            uint[] result = new uint[256];

            // Our smoothing algorithm dictates that the first and last bins
            // never change, which makes sense since their slope doesn't have
            // any left and right neighbors respectively to smooth based upon.
            result[0] = bins[0];
            result[255] = bins[255];

            // Only an empty bin with two non-empty neighbours is filled, and only from the
            // original counts: bins 4, 0, 7 become 4, 5, 7 by integer division, while a run of two
            // zeros stays empty.
            for (int i = 1; i < 255; i++)
            {
                // Our smoothing algorithm dictates that bins that are zero and that have
                // non-zero neighbors immediately adjacent to 
                if (bins[i] == 0 && bins[i - 1] > 0 && bins[i + 1] > 0)
                {
                    result[i] = (bins[i - 1] + bins[i + 1]) / 2;
                }
                else
                {
                    result[i] = bins[i];
                }
            }
            return result;
        }


        /// <summary>
        /// Determine the automatic threshold values for which we should trim from our histogram.
        /// </summary>
        /// <param name="hist"></param>
        /// <param name="dTrimLeft"></param>
        /// <param name="left"></param>
        /// <param name="dTrimRight"></param>
        /// <param name="right"></param>
        public static void AutoThresholdTrim(Histogram hist, double dTrimLeft, ref int left, double dTrimRight, ref int right)
        {
            int nBins = hist.Bins.Length;
            left = 0;
            right = nBins - 1;

            uint totalCount = 0;
            for (int i = 0; i < nBins; i++)
            {
                totalCount += hist.Bins[i];
            }

            // Fractions become pixel counts rounded to the nearest whole number: with 1000 pixels
            // and dTrimLeft 0.01, countTrimLeft is 10, so left is the first bin where the running
            // total passes 10.
            int countTrimLeft = (int)(dTrimLeft * totalCount + 0.5);
            int countTrimRight = (int)(dTrimRight * totalCount + 0.5);

            left = 0;
            int count = 0;
            for (int i = 0; i < nBins; i++)
            {
                uint thisBinCount = hist.Bins[i];
                count += (int)thisBinCount;
                if (count > countTrimLeft)
                {
                    left = i;
                    break;
                }
            }

            right = nBins - 1;
            count = 0;
            // Mirrors the left scan, going down from the top bin; if a running total never passes
            // its trim count, the defaults 0 and 255 remain.
            for (int i = nBins - 1; i >= 0; i--)
            {
                uint thisBinCount = hist.Bins[i];
                count += (int)thisBinCount;
                if (count > countTrimRight)
                {
                    right = i;
                    break;
                }
            }
        }


        private void CalculateStats()
        {
            try
            {
                Mean = 0f;
                Stdev = 0f;
                Median = 0f;
                Mode = 0;
                Min = 0;
                Max = 0;
                double numElements = 0;
                double weightedTotalSum = 0;
                double weightedTotalSqrSum = 0;
                Int64 maxValFound = 0;
                bool minFound = false;
                for (int i = 0; i < Bins.Length; i++)
                {
                    numElements += Bins[i];
                    weightedTotalSum += i * Bins[i];
                    weightedTotalSqrSum += i * i * Bins[i];
                    // Because the comparison is strict, Mode is the lowest of the bins that share
                    // the highest count; Min is the first non-empty bin.
                    if (Bins[i] > maxValFound)
                    {
                        maxValFound = Bins[i];
                        Mode = (byte)i;
                    }
                    if (Bins[i] > 0 && !minFound)
                    {
                        Min = (byte)i;
                        minFound = true;
                    }
                }
                double curCount;
                // With no pixels, every statistic stays 0.
                if (numElements > 0)
                {
                    curCount = 0;
                    for (int i = 0; i < Bins.Length; i++)
                    {
                        curCount += Bins[i];
                        // Median is the first bin where the running count reaches half the total:
                        // 3 pixels each in bins 10 and 20 give a median of 10.
                        if (curCount >= (numElements / 2.0))
                        {
                            Median = i;
                            break;
                        }
                    }
                    for (int i = Bins.Length - 1; i >= 0; i--)
                    {
                        if (Bins[i] > 0)
                        {
                            Max = (byte)i;
                            break;
                        }
                    }
                    Mean = (float)(weightedTotalSum / numElements);
                    // Variance is the mean of squares minus the squared mean: equal counts in bins
                    // 10 and 20 give 250 - 225 = 25, so Stdev is 5.
                    double variance = weightedTotalSqrSum / numElements - Mean * Mean;
                    Stdev = (float)Math.Sqrt(variance);
                    BinMax = Bins[Mode];
                    Sum = Convert.ToUInt32(numElements);
                }
            }
            catch
            {
            }
        }


        #region Properties
        public UInt32[] Bins { get; private set; }
        public float Mean { get; set; }
        public float Stdev { get; set; }
        public float Median { get; set; }
        public byte Mode { get; set; }
        public byte Min { get; private set; }
        public byte Max { get; private set; }
        public UInt32 BinMax { get; private set; }
        public UInt32 Sum { get; private set; }

        public float Mode_Aux { get; set; }
        #endregion //Properties


        public override string ToString()
        {
            // Min and Max are bytes, so the 0.00 format prints them as whole numbers followed by
            // .00.
            return string.Format("Histogram\tMean: {0:0.00}\tStDev: {1:0.00}\t{2:0.00}-{3:0.00}", Mean, Stdev, Min, Max);
        }

    }
}
