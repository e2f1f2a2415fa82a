/*
 * Post-processes incoming histograms: optionally replaces the mode with an Otsu-based value, and
 * optionally smooths the bins and/or the mean, median and mode over a circular buffer of recent
 * inputs. ProcessHistogram and Reset share the buffer and index under one lock, so a length change
 * or reset never swaps the buffer in the middle of a calculation.
 */
using System;
using EVTARA.FIT.FiberChek.Graphix;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class HistogramProcessor : IHistogramProcessor
    {
        /// <summary>
        /// Circular buffer of recent inputs; null slots are ones not yet filled since the last
        /// reset.
        /// </summary>
        private Histogram[] _buffer;
        private int _bufferLength;
        private int _bufferIndex;
        private object _processLock;

        public HistogramProcessor()
        {
            _processLock = new object();
            _bufferLength = 10;
            _buffer = new Histogram[_bufferLength];
        }

        public Histogram ProcessHistogram(Histogram input)
        {
            lock (_processLock)
            {
                // retVal refers to the input itself here, so the Otsu mode below is written onto
                // the caller's histogram.
                Histogram retVal = input;
                if (EnableOtsuMode)
                {
                    retVal.Mode = Otsu.GetOtsuMode(input.Bins);
                }

                if (EnableMovingAve)
                {
                    // With a length of 1 or neither averaging flag set, nothing is buffered and
                    // the input is returned, with only the Otsu change if enabled.
                    if ((AverageBins || AverageStats) && (_bufferLength > 1))
                    {
                        _buffer[_bufferIndex++] = input;
                        // The index wraps, so the oldest entry is overwritten; with length 10 the
                        // 11th input replaces the 1st.
                        _bufferIndex %= _bufferLength;
                        // Non-null slots count the inputs so far, up to the buffer length, and
                        // divide both the bin sums and the stat sums.
                        int filled = Array.FindAll(_buffer, x => x != null).Length;

                        uint[] bins;
                        if (AverageBins)
                        {
                            bins = new uint[256];
                            foreach (Histogram h in _buffer)
                            {
                                if (h != null)
                                {
                                    for (int i = 0; i < 256; i++)
                                    {
                                        bins[i] += h.Bins[i];
                                    }
                                }
                            }
                            for (int i = 0; i < 256; i++)
                            {
                                // Dividing by the number of filled slots keeps the first
                                // averages correct while the buffer is still filling.
                                bins[i] = (uint)Math.Round((double)bins[i] / filled);
                            }
                        }
                        else
                        {
                            // When only stats are averaged, the new histogram is built from the
                            // latest input's bins.
                            bins = input.Bins;
                        }

                        retVal = new Histogram(bins);

                        if (AverageStats)
                        {
                            float mean = 0;
                            float median = 0;
                            float mode = 0;

                            foreach (Histogram h in _buffer)
                            {
                                if (h != null)
                                {
                                    mean += h.Mean;
                                    median += h.Median;
                                    mode += h.Mode;
                                }
                            }

                            retVal.Mean = mean / filled;
                            retVal.Median = median / filled;
                            // The averaged mode goes to Mode_Aux, leaving Mode to come from the
                            // bins, so a consumer can choose either.
                            retVal.Mode_Aux = mode / filled;
                        }

                        if (EnableOtsuMode) 
                        {
                            // Otsu is recomputed on the final bins, so with bin averaging the mode
                            // reflects the averaged histogram rather than the input.
                            retVal.Mode = Otsu.GetOtsuMode(bins);
                        }

                        return retVal;
                    }
                }
            }

            return input;
        }

        public bool EnableOtsuMode { get; set; }

        public bool EnableMovingAve { get; set; }

        public bool AverageBins { get; set; }

        public bool AverageStats { get; set; }

        public int MovingAveLength
        {
            get
            {
                return _bufferLength;
            }
            set
            {
                // Setting the current length does nothing; a different valid length discards all
                // buffered histograms.
                if (_bufferLength != value)
                {
                    if (value < 1)
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    Reset(value);
                }
            }
        }

        public void ResetMovingAve()
        {
            Reset(_bufferLength);
        }

        private void Reset(int bufferLength)
        {
            lock (_processLock)
            {
                _bufferLength = bufferLength;
                _buffer = new Histogram[_bufferLength];
                // Restarting at slot 0 with an empty buffer means averaging begins again from the
                // next input.
                _bufferIndex = 0;
            }
        }
    }
}
