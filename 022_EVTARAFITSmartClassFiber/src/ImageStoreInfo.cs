/*
 * Holds a file count and a group count fixed at construction and formats them with invariant
 * culture, so ImageStoreInfo(12, 3) prints "[12, 3]".
 */
using System;
using System.Globalization;

namespace EVTARA.FIT.SmartClassFiber
{
    public class ImageStoreInfo
    {
        public int FileCount { get; private set; }
        public int GroupCount { get; private set; }

        public ImageStoreInfo(int files, int groups)
        {
            FileCount = files;
            GroupCount = groups;
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "[{0}, {1}]", FileCount, GroupCount);
        }
    }
}
