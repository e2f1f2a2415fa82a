using Newtonsoft.Json;

namespace EVTARA.FIT.Zalronex
{
    /// <summary>
    /// An asset as the server holds it: the asset fields plus its server ID and holding-bin flag.
    /// </summary>
    public class AssetResponse : AssetInfo
    {
        public long Id { get; set; }

        /// <summary>
        /// True while the asset waits in the holding bin for an administrator to accept it.
        /// </summary>
        public bool InHoldingBin { get; set; }

        /// <summary>
        /// The asset fields of this record, without the server's own ones.
        /// </summary>
        public AssetInfo ToAssetInfo()
        {
            var info = JsonConvert.DeserializeObject<AssetInfo>(JsonConvert.SerializeObject(this, JsonSettings.Default), JsonSettings.Default);
            info.ExtraData.Remove("id");
            info.ExtraData.Remove("inHoldingBin");
            return info;
        }
    }
}
