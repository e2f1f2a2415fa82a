/*
 * Keeps an in-memory list of OptionData records and persists it as a hidden JSON file named
 * OptionData.json in the folder given at construction. writeToFile replaces the file with a
 * Version entry and an optionDataList array holding one map per record. readFromFile clears the
 * list and rebuilds it from that file. find matches records by field values, while
 * remove(OptionData) and indexOf match only the same instance.
 */
using EVTARA.FIT.SST;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace EVTARA.FIT.FiberChek.Application.StrataSync
{
    public class OptionDataList
    {
        private static readonly EVTARA.FIT.Logging.ILogger Logger = EVTARA.FIT.Logging.LoggingService.GetLogger(typeof(OptionDataList));
        private List<OptionData> _optionDataList;
        /// <summary>
        /// The JSON path is this folder plus a backslash and the file name, so a folder sync gives
        /// sync\OptionData.json.
        /// </summary>
        private String _strataSyncFolder;

        public OptionDataList(String strataSyncFolder)
        {
            _optionDataList = new List<OptionData>();
            _strataSyncFolder = strataSyncFolder;
            Console.WriteLine("OptionDataList.OptionDataList: _strataSyncFolder = {0}", _strataSyncFolder);
        }

        public void clear()
        {
            _optionDataList.Clear();
        }

        public int count()
        {
            return _optionDataList.Count();
        }

        public void add(OptionData optionData)
        {
            _optionDataList.Add(optionData);
        }

        /// <summary>
        /// Returns the index of the first element whose fields all equal the argument's, or -1 when
        /// none does or the list is empty. The argument is the receiver of isEqual, so it must not
        /// be null.
        /// </summary>
        public int find(OptionData optionData)
        {
            int index = -1;
            int currentIndex = -1;
            foreach (OptionData opData in _optionDataList)
            {
                currentIndex++;
                if (optionData.isEqual(opData))
                {
                    index = currentIndex;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Removes only the same instance, since OptionData does not override Equals; a value-equal
        /// copy is removed by calling find and then remove(int).
        /// </summary>
        public Boolean remove(OptionData optionData)
        {
            return _optionDataList.Remove(optionData);
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to count-1, including the -1
        /// that find returns when nothing matches.
        /// </summary>
        public void remove(int index)
        {
            _optionDataList.RemoveAt(index);
        }

        /// <summary>
        /// Returns the list's struct enumerator; changing the list while enumerating makes the next
        /// MoveNext throw.
        /// </summary>
        public List<OptionData>.Enumerator getEnumerator()
        {
            return _optionDataList.GetEnumerator();
        }

        public int indexOf(OptionData optionData)
        {
            return _optionDataList.IndexOf(optionData);
        }

        /// <summary>
        /// Builds the whole map in memory, writes it in one call and then sets the Hidden attribute
        /// on the written file. Records are stored in list order, each as a map with nine keys.
        /// </summary>
        public void writeToFile()
        {
            IPropertyMap dataMap = new SST.PropertyMap();  // top-level Map
            int index = 0;

            dataMap.SetString("Version", "1.0.0.0");
            IPropertyList itemSProperties = dataMap.SetNewPropertyList("optionDataList");
            if (itemSProperties != null)
            {
                foreach (OptionData optionData in _optionDataList)
                {
                    // index advances only when a map was actually inserted, so a failed insert
                    // leaves no gap in the array positions.
                    IPropertyMap detailsMap = itemSProperties.InsertNewPropertyMap(index);
                    if (detailsMap != null)
                    {
                        detailsMap.SetBool("deployed", optionData.getDeployed());
                        detailsMap.SetString("serialNo", optionData.getSerialNo());
                        detailsMap.SetString("securityKey", optionData.getSecurityKey());
                        detailsMap.SetString("cData", optionData.getCData());
                        detailsMap.SetString("type", optionData.getType());
                        detailsMap.SetString("encryption", optionData.getEncryption());
                        detailsMap.SetString("expiryDate", optionData.getExpiryDate());
                        detailsMap.SetString("action", optionData.getAction());
                        detailsMap.SetString("name", optionData.getName());
                        index++;
                    }
                }
            }

            String json_path = _strataSyncFolder + "\\OptionData.json";
            SST.SSTUtils.WriteJSON(dataMap, json_path);
            FileInfo fInfo = new FileInfo(json_path);
            fInfo.Attributes |= FileAttributes.Hidden;
        }

        /// <summary>
        /// Always clears the list first, so a missing file leaves it empty. An entry lacking a key
        /// gets false or an empty string for that field, and array elements that are not maps are
        /// skipped.
        /// </summary>
        public void readFromFile()
        {
            IPropertyMap dataMap = new SST.PropertyMap();  // top-level Map

            _optionDataList.Clear();
            String json_path = _strataSyncFolder + "\\OptionData.json";
            if (File.Exists(json_path))
            {
                try
                {
                    SST.SSTUtils.ReadJSON(json_path, dataMap);  // fills in dataMap
                    String version = (dataMap.CanGetString("Version")) ? dataMap.GetString("Version") : null;
                    IPropertyList itemsMap = (dataMap.CanGetPropertyList("optionDataList")) ? dataMap.GetPropertyList("optionDataList") : null;
                    if (itemsMap != null)
                    {
                        for (int ii = 0; ii < itemsMap.Count(); ii++)
                        {
                            IPropertyMap dataInfo = (itemsMap.CanGetPropertyMap(ii)) ? itemsMap.GetPropertyMap(ii) : null;
                            if (dataInfo != null)
                            {
                                Boolean deployed = (dataInfo.CanGetBool("deployed")) ? dataInfo.GetBool("deployed") : false;
                                String serialNo = (dataInfo.CanGetString("serialNo")) ? dataInfo.GetString("serialNo") : "";
                                String securityKey = (dataInfo.CanGetString("securityKey")) ? dataInfo.GetString("securityKey") : "";
                                String cData = (dataInfo.CanGetString("cData")) ? dataInfo.GetString("cData") : "";
                                String type = (dataInfo.CanGetString("type")) ? dataInfo.GetString("type") : "";
                                String encryption = (dataInfo.CanGetString("encryption")) ? dataInfo.GetString("encryption") : "";
                                String expiryDate = (dataInfo.CanGetString("expiryDate")) ? dataInfo.GetString("expiryDate") : "";
                                String action = (dataInfo.CanGetString("action")) ? dataInfo.GetString("action") : "";
                                String name = (dataInfo.CanGetString("name")) ? dataInfo.GetString("name") : "";
                                OptionData optionData = new OptionData(deployed, serialNo, securityKey, cData, type, encryption, expiryDate, action, name);
                                _optionDataList.Add(optionData);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // A read or parse failure is logged, not rethrown; records added before the
                    // failure stay in the list.
                    Logger.Error("OptionDataList.readFromFile:", e);
                }
            }
        }
    }
}
