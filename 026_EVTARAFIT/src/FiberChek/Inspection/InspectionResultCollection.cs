using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Inspection
{
    /// <summary>
    /// The results of a job or connector test, by fiber index, kept in a cache folder so that only
    /// the current item stays in memory. Set makes a result the current item; CacheCurrentItem
    /// writes it to the folder (compressed, Result_index.cir) and CacheAuxInfo writes AuxInfo
    /// (AuxInfo.json). A new collection on a folder that already holds results picks them up.
    /// </summary>
    public class InspectionResultCollection
    {
        private const string ResultFilePrefix = "Result_";
        private const string ResultFileExtension = ".cir";
        private const string AuxInfoFileName = "AuxInfo.json";

        private readonly object _lock = new object();
        private readonly SortedSet<int> _indices = new SortedSet<int>();
        private int _currentIndex = -1;
        private CombinedInspectionResult _currentResult;
        private bool _currentCached;
        private Task _pendingWrite = Task.FromResult(true);

        public InspectionResultCollection(string cacheDir)
        {
            CacheDirectory = cacheDir;
            SerializeOnThread = true;
            AuxInfo = new PropertyMap();
            Directory.CreateDirectory(cacheDir);

            foreach (string file in Directory.GetFiles(cacheDir, ResultFilePrefix + "*" + ResultFileExtension))
            {
                int index;
                if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring(ResultFilePrefix.Length), out index))
                    _indices.Add(index);
            }

            string auxInfoFile = Path.Combine(cacheDir, AuxInfoFileName);
            if (File.Exists(auxInfoFile))
                SSTUtils.ReadJSON(auxInfoFile, AuxInfo);
        }

        public string CacheDirectory { get; private set; }

        /// <summary>
        /// Values that belong to the whole collection, e.g. the connector definition of a test.
        /// </summary>
        public PropertyMap AuxInfo { get; private set; }

        /// <summary>
        /// When true (the default), CacheCurrentItem writes on a worker thread; the next read or
        /// delete waits for it.
        /// </summary>
        public bool SerializeOnThread { get; set; }

        public int Count
        {
            get { lock (_lock) return _indices.Count; }
        }

        public IEnumerable<int> Indices
        {
            get { lock (_lock) return _indices.ToList(); }
        }

        /// <summary>
        /// The highest index held, or -1 when the collection is empty.
        /// </summary>
        public int GreatestIndex
        {
            get { lock (_lock) return _indices.Count == 0 ? -1 : _indices.Max; }
        }

        /// <summary>
        /// Makes the result the current item. It is written to the cache folder by CacheCurrentItem;
        /// the item it replaces at another index is written first.
        /// </summary>
        public void Set(int index, CombinedInspectionResult result)
        {
            if (index != _currentIndex)
                CacheCurrentItem();
            WaitForPendingWrite();
            lock (_lock)
            {
                _indices.Add(index);
                _currentIndex = index;
                _currentResult = result;
                _currentCached = false;
            }
        }

        /// <summary>
        /// Sets the result at the index after the greatest one held.
        /// </summary>
        public void Add(CombinedInspectionResult result)
        {
            Set(GreatestIndex + 1, result);
        }

        /// <summary>
        /// The result at the index, or null when there is none.
        /// </summary>
        public CombinedInspectionResult Get(int index)
        {
            CombinedInspectionResult result;
            TryGet(index, out result);
            return result;
        }

        public bool TryGet(int index, out CombinedInspectionResult result)
        {
            WaitForPendingWrite();
            lock (_lock)
            {
                result = null;
                if (!_indices.Contains(index))
                    return false;
                if (index == _currentIndex && _currentResult != null)
                {
                    result = _currentResult;
                    return true;
                }
            }
            string file = GetResultFile(index);
            return File.Exists(file) && CombinedInspectionResult.Deserialize(file, out result, true);
        }

        public void Delete(int index)
        {
            WaitForPendingWrite();
            lock (_lock)
            {
                _indices.Remove(index);
                if (index == _currentIndex)
                {
                    _currentIndex = -1;
                    _currentResult = null;
                }
            }
            File.Delete(GetResultFile(index));
        }

        public void DeleteAll()
        {
            foreach (int index in Indices)
            {
                Delete(index);
            }
            AuxInfo = new PropertyMap();
            File.Delete(Path.Combine(CacheDirectory, AuxInfoFileName));
        }

        /// <summary>
        /// Writes the current item to the cache folder unless it is already there.
        /// </summary>
        public void CacheCurrentItem()
        {
            CombinedInspectionResult result;
            int index;
            lock (_lock)
            {
                if (_currentResult == null || _currentCached)
                    return;
                result = _currentResult;
                index = _currentIndex;
                _currentCached = true;
            }

            WaitForPendingWrite();
            string file = GetResultFile(index);
            if (SerializeOnThread)
                _pendingWrite = Task.Run(() => CombinedInspectionResult.Serialize(result, file, true));
            else
                CombinedInspectionResult.Serialize(result, file, true);
        }

        public void CacheAuxInfo()
        {
            SSTUtils.WriteJSON(AuxInfo, Path.Combine(CacheDirectory, AuxInfoFileName));
        }

        /// <summary>
        /// Marks the current item as changed, so the next CacheCurrentItem writes it again.
        /// </summary>
        public void ClearCurrentItemCachedFlag()
        {
            lock (_lock) _currentCached = false;
        }

        /// <summary>
        /// Writes the current item if needed and lets go of it in memory; TryGet reads it back from
        /// the cache folder.
        /// </summary>
        public void ClearCurrentItemResult()
        {
            CacheCurrentItem();
            WaitForPendingWrite();
            lock (_lock) _currentResult = null;
        }

        private void WaitForPendingWrite()
        {
            _pendingWrite.Wait();
        }

        private string GetResultFile(int index)
        {
            return Path.Combine(CacheDirectory, ResultFilePrefix + index.ToString(System.Globalization.CultureInfo.InvariantCulture) + ResultFileExtension);
        }
    }
}
