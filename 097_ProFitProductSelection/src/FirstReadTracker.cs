/*
 * Keeps a per-machine record of which first-read group IDs have been seen, stored as GroupID
 * elements under a ProductsRead root in an XML file in the local application data directory. The
 * list is loaded from that file on the first request and then held in a static cache. Registering
 * an instrument resolves its group ID; if the ID is new, it is appended and the whole file is
 * rewritten. ClearCachedData makes the next request reload from disk.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;


namespace ProFit.ProductSelection
{
    public static class FirstReadTracker
    {
        /// <summary>
        /// When non-null, GetListOfFirstReadGroupIdsReadByThisMachine returns this list instead of
        /// loading the file.
        /// </summary>
        public static List<Int32> FirstReadGroupsOverrideForIntegrationTests
        {
            get;
            set;
        }

        public static void RegisterInstrumentBeingReadOrOpened(IMarketedHearingAidConfiguration mhaConfig, int catalogIdOfProFit)
        {
            if (mhaConfig == null) { return; }

            Int32? firstReadId = mhaConfig.FirstReadGroupId;

            // A configuration from another catalog is re-keyed onto the ProFit catalog with the
            // same line, configuration, CROS type, side and style, so the ProFit group ID is what
            // gets recorded. A failed lookup yields null, and nothing is recorded.
            if (mhaConfig.CatalogId != catalogIdOfProFit)
            {
                var mhaConfigOfProFit = new MarketedHearingAidConfigurationKey(
                    catalogIdOfProFit, mhaConfig.MasterMarketingLineId, mhaConfig.HearingAidConfigurationId, mhaConfig.CrosDeviceType, mhaConfig.Side, mhaConfig.HardwareParameterSetStyle);
                firstReadId = NGDataUtils.RepositoryContainer.GetRepository<IInstrumentConfigurationProvider>().PopulateMarketedHearingAidConfiguration(mhaConfigOfProFit)?.FirstReadGroupId;
            }

            List<Int32> firstReadGroupIdListCache = GetListOfFirstReadGroupIdsReadByThisMachine();
                
            if (firstReadId.HasValue)
            {
                // A null list means the file was absent or unreadable, so the first ID starts a
                // new list.
                if (firstReadGroupIdListCache == null || !firstReadGroupIdListCache.Contains(firstReadId.Value))
                {
                    lock (_firstReadGroupIdListCache_Lock)
                    {
                        if (_firstReadGroupIdListCache == null) { _firstReadGroupIdListCache = new List<Int32>(); }

                        _firstReadGroupIdListCache.Add(firstReadId.Value);

                        // The file is rewritten from the full cache inside the lock, so concurrent
                        // registrations do not interleave writes.
                        String outFile = GetPathAndFileForProductsReadXML();
                        XDocument outXml = new XDocument(new XElement("ProductsRead"));
                        foreach (var i in _firstReadGroupIdListCache)
                        {
                            outXml.Root.Add(new XElement("GroupID", i));
                        }
                        outXml.Save(outFile);
                    }
                }
            }
        }

        public static List<Int32> GetListOfFirstReadGroupIdsReadByThisMachine()
        {
            if (FirstReadGroupsOverrideForIntegrationTests != null)
            {
                return FirstReadGroupsOverrideForIntegrationTests;
            }

            // The locks are taken in this order, and code that needs both must keep this order to
            // avoid deadlock. The list returned is the cache itself, so later registrations add to
            // it.
            lock (_fileWasReadOnce_Lock)
            lock (_firstReadGroupIdListCache_Lock)
            {
                if (!_fileWasReadOnce)
                {
                    _firstReadGroupIdListCache = GetListOfAudInstGroupIDsFromFile();
                    _fileWasReadOnce = true;
                }

                return _firstReadGroupIdListCache;
            }
        }

        private static List<Int32> GetListOfAudInstGroupIDsFromFile()
        {
            String inFile = GetPathAndFileForProductsReadXML();

            if (!File.Exists(inFile)) { return null; }

            try
            {
                // Each GroupID element at any depth is parsed as an invariant-culture integer, and
                // duplicates are dropped.
                return XDocument.Load(inFile).Descendants("GroupID")
                       .Select(e => e.Value)
                       .Select(s => Convert.ToInt32(s, CultureInfo.InvariantCulture))
                       .Distinct().ToList();
            }
            catch (Exception ex)
            {
                // Malformed XML or a non-integer value ends up here. The file is deleted so that
                // the next registration writes a fresh one.
                BasicLogManager.GetLogger(typeof(FirstReadTracker)).Error("Cound not read ProductsRead.xml file.  Deleting file.", ex);

                File.Delete(inFile);

                return null;
            }
        }

        public static void ClearCachedData()
        {
            // Resetting the flag makes the next read reload the file instead of returning the
            // nulled cache.
            lock (_fileWasReadOnce_Lock) { _fileWasReadOnce = false; }
            lock (_firstReadGroupIdListCache_Lock) { _firstReadGroupIdListCache = null; }
        }

        private static String GetPathAndFileForProductsReadXML()
        {
            return Path.Combine(AppPathManager.LocalApplicationDataDirectory, "ProductsRead.xml");
        }

        static List<Int32> _firstReadGroupIdListCache = null;
        static readonly object _firstReadGroupIdListCache_Lock = new object();

        static Boolean _fileWasReadOnce = false;
        static readonly object _fileWasReadOnce_Lock = new object();
    }
}
