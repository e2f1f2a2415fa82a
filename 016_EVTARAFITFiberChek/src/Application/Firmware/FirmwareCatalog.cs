/*
 * Keeps, for each firmware family, a list of firmware and factory-reset package descriptions read
 * from a JSON catalog, and turns an entry into a package object when its file exists. LoadFrom
 * clears every list under the lock and fills them by SchemaVersion: version 1 has one map per
 * family, version 2 a list of maps. It sorts each list newest revision first and then raises
 * Reloaded outside the lock. Lookups take the same lock and pick the first non-reset entry, which
 * is the newest. CopyTo and WriteToFile write the lists back, always in the schema 2 layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVTARA.FIT.Devices.Firmware;
using EVTARA.FIT.SmartClassFiber.Firmware;
using EVTARA.FIT.SST;

namespace EVTARA.FIT.FiberChek.Application.Firmware
{
    public class FirmwareCatalog : IFirmwareCatalog
    {
        /// <summary>
        /// One list per FirmwareFamily member, stored at the index equal to the family's integer
        /// value.
        /// </summary>
        List<IFirmwarePackageInfo>[] _packageInfos;
        /// <summary>
        /// A lock object passed to the constructor replaces this one, so it can be shared with
        /// other code.
        /// </summary>
        private object _lock = new object();

        public FirmwareCatalog(object _lock = null)
        {
            _packageInfos = new List<IFirmwarePackageInfo>[Enum.GetValues(typeof(FirmwareFamily)).Length];
            for (int i = 0; i < _packageInfos.Length; i++)
                _packageInfos[i] = new List<IFirmwarePackageInfo>();
            // -1 means nothing has been loaded; it stays until a catalog supplies a SchemaVersion.
            SchemaVersion = -1;
            if (_lock != null) this._lock = _lock;

        }
        public FirmwareCatalog(string catalogInfoFile) : this((object)null)
        {

            this.LoadFrom(catalogInfoFile);
        }

        public void LoadFrom(string catalogInfoFile)
        {
            var pkgBaseDir = Path.GetDirectoryName(catalogInfoFile);

            var catalogInfo = new PropertyMap();
            // A missing file leaves the map empty, so no SchemaVersion is read and the lists are
            // still cleared.
            if (File.Exists(catalogInfoFile))
                SSTUtils.ReadJSON(catalogInfoFile, catalogInfo);

            LoadFrom(catalogInfo, pkgBaseDir);
        }

        /// <summary>
        /// Reads the schema version, rebuilds the package lists of every firmware family
        /// (relative package paths are resolved against rootDir)
        /// and raises Reloaded when the schema version is valid.
        /// </summary>
        public void LoadFrom(IPropertyMap catalogInfo, string rootDir)
        {
            lock (_lock)
            {
                // If the map has no SchemaVersion, the value from the previous load is kept.
                if (catalogInfo.CanGetInt("SchemaVersion"))
                    SchemaVersion = catalogInfo.GetInt("SchemaVersion");

                for (int i = 0; i < _packageInfos.Length; i++)
                    _packageInfos[i].Clear();


                // With a version of zero or below, the lists stay empty and Reloaded is not
                // raised.
                if (SchemaVersion <= 0)
                    return;

                var pkgsProps = catalogInfo.GetPropertyMap("Packages");
                foreach (string familyName in pkgsProps.PropertyNames)
                {
                    // Enum.Parse throws for a name that is not a FirmwareFamily member, which ends
                    // the load with only the families handled so far filled.
                    var family = (FirmwareFamily)Enum.Parse(typeof(FirmwareFamily), familyName);
                    IList<IFirmwarePackageInfo> fams = new List<IFirmwarePackageInfo>();
                    // A version above 2 matches neither branch, so every family gets an empty
                    // list.
                    if (SchemaVersion == 1)
                    {
                        var pkgProps = pkgsProps.GetPropertyMap(familyName);
                        var pkgInfo = BuildPackageInfo(pkgProps, rootDir);
                        fams.Add(pkgInfo);
                    }
                    else if (SchemaVersion == 2)
                    {
                        var pkgInfos = pkgsProps.GetPropertyList(familyName);
                        for (int i = 0; i < pkgInfos.Count; i++)
                        {
                            var item = pkgInfos.GetPropertyMap(i);
                            var p = BuildPackageInfo(item, rootDir);
                            fams.Add(p);
                        }
                    }
                    // sort so that the latest version is at front of list
                    _packageInfos[(int)family].AddRange(fams.OrderByDescending(p => p.Revision));
                }
            }



            // Raised after the lock is released, so handlers run without holding it.
            if (SchemaVersion > 0 && Reloaded != null)
                Reloaded(this, EventArgs.Empty);
        }

        private IFirmwarePackageInfo BuildPackageInfo(IPropertyMap packageInfoJson, string rootDir)
        {
            FirmwarePackageInfoBase pkgInfo = null;
            if (packageInfoJson.GetBool("IsFactoryResetPackage"))
                pkgInfo = new SCFFactoryResetPackageInfo(packageInfoJson);
            else
                pkgInfo = new SCFFirmwarePackageInfo(packageInfoJson);

            // A relative path is joined to rootDir; for example, pkg.bin with rootDir cat becomes
            // pkg.bin inside cat. Rooted or blank paths, and any path when rootDir is null, are
            // left unchanged.
            if (!String.IsNullOrWhiteSpace(pkgInfo.LocalPath) &&
                !Path.IsPathRooted(pkgInfo.LocalPath) &&
                rootDir != null)
            {
                pkgInfo.LocalPath = Path.Combine(rootDir, pkgInfo.LocalPath);
            }
            return pkgInfo;
        }

        public int SchemaVersion
        {
            get;
            private set;
        }

        public IFirmwarePackageInfo GetPackageInfo(FirmwareFamily family)
        {
            IFirmwarePackageInfo pkgInfo = null;
            lock (_lock)
            {
                // Lists are sorted by descending Revision, so this returns the newest package that
                // is not a factory-reset package, or null if there is none.
                pkgInfo = _packageInfos[(int)family].FirstOrDefault(p => !(p is IFactoryResetPackageInfo));
            }
            return pkgInfo;
        }

        public IFirmwarePackage GetPackage(FirmwareFamily family)
        {
            var pkgInfo = GetPackageInfo(family);
            return GetPackage(pkgInfo);
        }
        public IFirmwarePackage GetPackage(IFirmwarePackageInfo packageInfo)
        {
            // Returns null when there is no info or LocalPath is not an existing file; otherwise
            // the family chooses between P5ki and SCF classes and the info type chooses reset or
            // update.
            if (packageInfo != null && File.Exists(packageInfo.LocalPath))
            {
                if (packageInfo.Family == FirmwareFamily.P5ki)
                {
                    if (packageInfo is IFactoryResetPackageInfo)
                        return new P5000iFactoryResetPackage(packageInfo.LocalPath);
                    else
                        return new P5000iFirmwarePackage(packageInfo.LocalPath);
                }
                else
                {
                    if (packageInfo is IFactoryResetPackageInfo)
                        return new SCFFactoryResetPackage(packageInfo.LocalPath);
                    else
                        return new SCFFirmwarePackage(packageInfo.LocalPath);
                }
            }
            return null;
        }

        public IFirmwarePackageInfo[] GetPackageInfos(FirmwareFamily family)
        {
            IFirmwarePackageInfo[] result = null;
            lock(_lock)
            {
                // Returns a copy, so callers can read it after the lock is released.
                result = _packageInfos[(int)family].ToArray();
            }
            return result;
        }
        public event EventHandler Reloaded;

        internal IList<IFirmwarePackageInfo> GetPackageInfosList(FirmwareFamily family)
        {
            return _packageInfos[(int)family];
        }

        public void CopyTo(IPropertyMap catalogInfoJson)
        {
            // The output always uses schema 2, with a list per family, whatever version was
            // loaded.
            catalogInfoJson.SetInt("SchemaVersion", 2);
            var pkgsProps = catalogInfoJson.SetNewPropertyMap("Packages");
            // Starts at index 1, so the family with integer value 0 is never written; families
            // with no packages are left out.
            for (int i = 1; i < _packageInfos.Length; i++)
            {
                if (_packageInfos[i].Count > 0)
                {
                    var family = (FirmwareFamily)i;
                    var pkgsList = pkgsProps.SetNewPropertyList(family.ToString());
                    foreach (var pkg in _packageInfos[i].Cast<FirmwarePackageInfoBase>())
                    {
                        var pkpProps = pkgsList.AddNewPropertyMap();
                        pkg.CopyTo(pkpProps);
                    }
                }
            }
        }

        public void WriteToFile(string filePath)
        {
            var catalogInfo = new PropertyMap();
            CopyTo(catalogInfo);
            SSTUtils.WriteJSON(catalogInfo, filePath);
        }
    }
}
