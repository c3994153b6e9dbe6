/*
 * Connects the office system to the Noah 4 API: it reads audiograms and client information from
 * the current patient, loads and saves user preferences, and finds or creates action records.
 * Reads walk the patient's sessions and actions from the highest index down. They pass each
 * matching action to a callback until one returns true. GetLatestAudiogram stores its target in
 * _audiogram, and FetchAudiogram fills that field, so FetchAudiogram only fills anything while
 * that call is running. Preferences go through the current user as zipped setup data when
 * connected, with an offline cache file as fallback, or to Preferences.xml on disk when not
 * connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.Noah4Zendavex;

namespace ProFit.OfficeSystem.Noah4
{
    internal class Noah4Library : OfficeSystemLibrary
    {
        /// <summary>
        /// Folder that holds Preferences.xml when there is no Noah 4 connection.
        /// </summary>
        private static readonly string _standalonePreferenceDirectory = AppPathManager.LocalApplicationDataDirectory;
        /// <summary>
        /// Holds the last zipped user setup bytes seen while not in offline mode; it is read back
        /// only in offline mode.
        /// </summary>
        private static readonly string _offlineUserSetupCacheFilePath = Path.Combine(AppPathManager.LocalApplicationDataDirectory, "OfflineUserSetup.Noah.cache");
        private const string CALLBACK = "callback";
        private const string ACTION_DELETED_ERR = "The action has been deleted.";
        /// <summary>
        /// Target that FetchAudiogram fills; set only for the length of a GetLatestAudiogram call,
        /// and null otherwise, so FetchAudiogram returns false when called on its own.
        /// </summary>
        private OfficeSystemAudiogram _audiogram;
        private DirectoryInfo _directoryInfo;

        private Noah4Library()
        {
            this._directoryInfo = new DirectoryInfo(_standalonePreferenceDirectory);
        }

        /// <summary>
        /// Constructs a library only while Instance is null; the new object is not kept here, so
        /// Instance returns whatever the base class's Instance holds, cast to Noah4Library.
        /// </summary>
        public static void CreateInstance()
        {
            if (Instance == null)
            {
                new Noah4Library();
            }
        }

        public static new Noah4Library Instance
        {
            get { return (Noah4Library)OfficeSystemLibrary.Instance; }
        }

        /// <summary>
        /// hidden usage, please don't call
        /// </summary>
        /// <returns></returns>
#pragma warning disable 1591
        public static string GetDirectNOAH4ClientVersion()
        {
            return Noah4Root.Instance.Noah4.GetVersion();
        }
#pragma warning restore 1591

        [DebuggerNonUserCode]
        public override void GetLatestAudiogram(OfficeSystemAudiogram audiogram)
        {
            // Without a connection the passed audiogram is left untouched and no exception is
            // raised.
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return;
            }

            this._audiogram = audiogram;
            // False means no audiogram action was accepted, including when no patient is set, so
            // this case raises an exception rather than returning quietly.
            if (!this.IterateItems(this.FetchAudiogram, ItemRecordType.Audiogram))
            {
                throw new OfficeSystemException("Null audiogram");
            }

            // Cleared so that later FetchAudiogram callbacks cannot write into the caller's
            // audiogram.
            this._audiogram = null;
        }

        /// <summary>
        /// Make call for X audiogram 'FETCH'
        /// </summary>
        /// <param name="itemRecord">Item Record from the NOAH API</param>
        /// <returns></returns>
        public bool FetchAudiogram(IOfficeSystemItemRecord itemRecord)
        {
            // May replace itemRecord with a converted record; it becomes null only if the input
            // was null or the conversion returned null, so a non-null record with null data
            // carries on below.
            byte[] publicData = this.FetchRawAudiogramData(ref itemRecord);

            if (itemRecord == null)
            {
                BasicLogManager.GetLogger(this.GetType()).Info("FetchRawAudiogramData returned a null Action from Noah4.");
                return false;
            }

            // Read after any conversion, so a converted record reports format 200 here.
            OfficeSystemAudiogramFormat format = (OfficeSystemAudiogramFormat) itemRecord.DataTypeFormat;
            var xmlTuple = this.GetLatestAudiogramXml(format, publicData);
            // When the second tuple item is set, Noah4 actions from modules other than 65596 and
            // 65538 are rejected and iteration moves on to older actions; other record types are
            // not filtered.
            if (xmlTuple.Item2)
            {
                Noah4ActionItemRecord noah4ActionItemRecord = itemRecord as Noah4ActionItemRecord;
                if (noah4ActionItemRecord != null
                    && noah4ActionItemRecord.ModuleId != 65596
                    && noah4ActionItemRecord.ModuleId != 65538)
                {
                    BasicLogManager.GetLogger(this.GetType()).Info($"Ignoring 3rd party audiogram which contained no relevant data (ModuleId={noah4ActionItemRecord.ModuleId}, Id={itemRecord.Id})");
                    return false;
                }
            }

            if (this._audiogram == null)
            {
                BasicLogManager.GetLogger(this.GetType()).Info("After GetLatestAudiogram call, _audiogram is null.");
                return false;
            }
            // Stores the record's own PublicData, which is the converted data when a conversion
            // happened, and clears NeedsFetch to mark the audiogram as filled.
            this._audiogram.SetAudiogram(itemRecord.LastModifiedDate, format, itemRecord.PublicData, xmlTuple.Item1);
            this._audiogram.CreateDateUtc = itemRecord.CreateDate;
            this._audiogram.NeedsFetch = false;
            return true;
        }

        /// <summary>
        /// Returns audiogram bytes in format 200, or null for a null record, a non-audiogram
        /// record, missing data, or a failed conversion. For example, a record in format 100 is
        /// converted with ConvertData(200), and the caller's record is swapped for the returned
        /// one.
        /// </summary>
        private byte[] FetchRawAudiogramData(ref IOfficeSystemItemRecord itemRecord)
        {
            if (itemRecord == null)
            {
                return null;
            }
            if (itemRecord.Type != ItemRecordType.Audiogram)
            {
                return null;
            }

            byte[] publicData = itemRecord.PublicData;
            if (publicData == null)
            {
                return null;
            }

            if (itemRecord.DataTypeFormat != 200)
            {
                BasicLogManager.GetLogger(this.GetType()).Info("Audiogram is format " + itemRecord.DataTypeFormat + ", asking Noah API to convert to 200.");
                Noah4ActionItemRecord actionItemRecord = itemRecord as Noah4ActionItemRecord;
                if (actionItemRecord == null)
                {
                    return null;
                }
                itemRecord = actionItemRecord.ConvertData(200);
                if (itemRecord == null)
                {
                    return null;
                }
                publicData = itemRecord.PublicData;
            }

            return publicData;
        }

        /// <summary>
        /// No Noah lookup is made here: the current UTC time is used for both the modification date
        /// and the creation date.
        /// </summary>
        public void ResetOfficeSystemAudiogramFromNOAHPublicData(OfficeSystemAudiogramFormat format, byte[] publicData, OfficeSystemAudiogram audiogram)
        {
            var xmlTuple = this.GetLatestAudiogramXml(format, publicData);
            var modificationDateUtc = DateTime.UtcNow;
            audiogram.SetAudiogram(modificationDateUtc, format, publicData, xmlTuple.Item1);
            audiogram.CreateDateUtc = modificationDateUtc; /* No way to query NOAH API to get the actual CreationDate so set to time we garner the raw data to reset. */
        }

        /// <summary>
        /// Returns the first client-information item, found in reverse session and action order,
        /// whose module passes the filter and whose created item has the requested subtype, or null
        /// if none does. A non-null allowedModuleIds list replaces the ManufacturerInfos support
        /// check rather than adding to it.
        /// </summary>
        public IOfficeSystemClientInformation GetLatestClientInformation(OfficeSystemClientInformationSubType subType, IEnumerable<ModuleIDEnum> allowedModuleIds = null)
        {
            IOfficeSystemClientInformation clientInformation = null;

            // The result comes out through the captured variable, so the bool returned by
            // IterateItems is not needed.
            this.IterateItems(itemRecord =>
                              {
                                  if (allowedModuleIds != null)
                                  {
                                      if (!allowedModuleIds.Contains((ModuleIDEnum)itemRecord.GetManufacturerInfo().ModuleID))
                                      {
                                          return false;
                                      }
                                  }
                                  else
                                  {
                                      if (!ManufacturerInfos.IsModuleDataSupported(itemRecord.GetManufacturerInfo().ModuleID))
                                      {
                                          return false;
                                      }
                                  }

                                  IOfficeSystemClientInformation temp = this.ItemFactory.CreateItem(itemRecord) as IOfficeSystemClientInformation;
                                  if (temp != null && temp.SubType == subType)
                                  {
                                      clientInformation = temp;
                                      return true;
                                  }
                                  return false;
                              }, ItemRecordType.ClientInformation);

            return clientInformation;
        }


        /// <summary>
        /// Make calls to Noah 4 API to get the common patient setup.
        /// </summary>
        /// <param name="preferencesXml"></param>
        public override void GetUserInfo(ref XmlDocument preferencesXml)
        {
            // Every exception is logged and swallowed, so on failure preferencesXml keeps whatever
            // it held before.
            try
            {
                /* Fetch using NOAH API if we can. */
                if (Noah4Root.Instance.IsConnectedToNoah4)
                {
                    IUser user = Noah4Root.Instance.Noah4.CurrentUser;
                    var rawData = user.GetSetupData();
                    if (rawData != null)
                    {
                        /* Fire & Forget */
                        Task.Run(() => this.CacheOfflineUserSetupIfApplicable(rawData));
                    }

                    /* If rawData is null, try & fall back on our offline cache. */
                    if (rawData == null)
                    {
                        // The cache is read only in offline mode, so an online user with no setup
                        // data loads nothing.
                        rawData = this.LoadOfflineUserSetupCacheIfApplicable();
                    }

                    if (rawData != null)
                    {
                        using (MemoryStream compressedDataStream = new MemoryStream(rawData))
                        {
                            // Setup data is a zip archive with an entry named UserPreferences.zip,
                            // the same name that SetUserInfo writes.
                            using (MemoryStream apo = compressedDataStream.DecompressZipArchiveEntry("UserPreferences.zip"))
                            {
                                if (apo != null)
                                {
                                    preferencesXml.Load(apo);
                                }
                            }
                        }
                    }
                }
                /* Otherwise read Preferences.xml as a file from local disk. */
                else
                {
                    // Not connected: preferences are read as UTF-8 text from the standalone
                    // folder, and a missing file leaves the document unchanged.
                    string filePath = this._directoryInfo.FullName + "\\Preferences.xml";
                    if (File.Exists(filePath))
                    {
                        using (FileStream fs = File.OpenRead(filePath))
                        {
                            byte[] bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, bytes.Length);
                            preferencesXml.LoadXml(Encoding.UTF8.GetString(bytes));
                        }
                    }
                }
            }
            catch
            {
                BasicLogManager.GetLogger(this.GetType()).SwallowedExceptionDebug(1);
            }
        }

        /// <summary>
        /// Make the NOAH call to persist the common patient setup.
        /// </summary>
        /// <param name="preferencesXml"></param>
        public override void SetUserInfo(XmlDocument preferencesXml)
        {
            // A null document is ignored. Unlike GetUserInfo, errors here are not caught and reach
            // the caller.
            if (preferencesXml == null)
            {
                return;
            }

            if (Noah4Root.Instance.IsConnectedToNoah4)
            {
                using (MemoryStream xmlms = new MemoryStream())
                {
                    using (XmlTextWriter xtw = new XmlTextWriter(xmlms, Encoding.UTF8))
                    {
                        preferencesXml.WriteTo(xtw);
                        // Flushing pushes the writer's buffered bytes into xmlms before it is
                        // compressed, so the archive holds the complete XML.
                        xtw.Flush();

                        // Zip the user data before writing it
                        using (var compressedDataStream = xmlms.CompressToSingleEntryZipArchive("UserPreferences.zip"))
                        {
                            var compressedData = compressedDataStream.ToArray();

                            Noah4Root.Instance.Noah4.CurrentUser.SetSetupData(compressedData);
                            // Here the cache is written synchronously, right after Noah accepts
                            // the data.
                            this.CacheOfflineUserSetupIfApplicable(compressedData);
                        }
                    }
                }
            }
            else
            {
                // File.Create overwrites any existing Preferences.xml.
                using (FileStream fs = File.Create(this._directoryInfo.FullName + "\\Preferences.xml"))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(preferencesXml.OuterXml);
                    fs.Write(bytes, 0, bytes.Length);
                }
            }
        }
        /// <summary>
        /// Writes the cache only outside offline mode, so offline sessions never replace the last
        /// online copy; write errors are logged and swallowed.
        /// </summary>
        private void CacheOfflineUserSetupIfApplicable(byte[] compressedUserDataArray)
        {
            try
            {
                if (!OfficeSystemRoot.Instance.IsInOfflineMode && compressedUserDataArray != null)
                {
                    File.WriteAllBytes(_offlineUserSetupCacheFilePath, compressedUserDataArray);
                }
            }
            catch
            {
                BasicLogManager.GetLogger(this.GetType()).SwallowedExceptionDebug(1);
            }
        }

        /// <summary>
        /// Returns the cached bytes only in offline mode when the file exists; otherwise, or on a
        /// read error, it returns null.
        /// </summary>
        private byte[] LoadOfflineUserSetupCacheIfApplicable()
        {
            try
            {
                if (OfficeSystemRoot.Instance.IsInOfflineMode)
                {
                    if (File.Exists(_offlineUserSetupCacheFilePath))
                    {
                        return File.ReadAllBytes(_offlineUserSetupCacheFilePath);
                    }
                }
            }
            catch
            {
                BasicLogManager.GetLogger(this.GetType()).SwallowedExceptionDebug(1);
            }
            return null;
        }

        /// <summary>
        /// Throws ArgumentNullException when no patient is set, and
        /// OfficeSystemItemNotFoundException when no session holds an action with this id.
        /// </summary>
        public override IOfficeSystemItemRecord FindItem(Object id)
        {
            IPatient currentPatient = Noah4Root.Instance.Noah4.CurrentPatient;
            if (currentPatient == null || !currentPatient.IsSet())
            {
                throw new ArgumentNullException("CurrentPatient");
            }

            IAction action = this.FindActionFromClientSessions(id, currentPatient);

            if (action == null)
            {
                throw new OfficeSystemItemNotFoundException(id, ACTION_DELETED_ERR);
            }

            return new Noah4ActionItemRecord(action);
        }

        private IAction FindActionFromClientSessions(Object id, IPatient patient)
        {
            ISessions sessions = patient.Sessions;
            if (sessions == null || !sessions.IsSet())
            {
                return null;
            }
            // Sessions are scanned from the highest index down, so a match in a later session wins
            // over one in an earlier session.
            for (int sessionIdx = sessions.Count - 1; sessionIdx >= 0; sessionIdx--)
            {
                IAction action = this.FindActionFromClientSessionAt(id, sessions, sessionIdx);
                if (action != null)
                {
                    return action;
                }
            }
            return null;
        }

        private IAction FindActionFromClientSessionAt(Object id, ISessions sessions, int index)
        {
            ISession session = sessions.GetSession(index);
            return this.FindAction(id, session);
        }

        private IAction FindAction(Object id, ISession session)
        {
            IActions actions = session.Actions;
            if (actions == null || !actions.IsSet())
            {
                return null;
            }
            for (int actionIdx = actions.Count - 1; actionIdx >= 0; actionIdx--)
            {
                IAction action = actions.GetAction(actionIdx);
                // object.Equals compares the boxed values, so the id must have the same runtime
                // type as Action.Id; for example, a boxed long 5 does not match an int 5.
                if (action.Id.Equals(id))
                {
                    return action;
                }
            }
            return null;
        }

        public override IOfficeSystemItemRecord CreateItem(ItemRecordType type)
        {
            // Wraps a new Noah action of the requested type; nothing else is done with it here.
            return new Noah4ActionItemRecord(Noah4Root.Instance.Noah4.CreateNewAction(type));
        }

        /// <summary>
        /// Returns false without a connection or without a set patient; otherwise it reports
        /// whether any callback returned true.
        /// </summary>
        protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
        {
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return false;
            }
            IPatient currentPatient = Noah4Root.Instance.Noah4.CurrentPatient;
            return
                currentPatient != null && currentPatient.IsSet() &&
                this.IterateItems(currentPatient, callback, recordType);
        }

        private bool IterateItems(IPatient patient, Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
        {
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return false;
            }
            if (callback == null)
            {
                // The null check runs only after the connection check, so a null callback while
                // disconnected returns false instead of throwing.
                throw new ArgumentNullException(CALLBACK);
            }
            ISessions sessions = patient.Sessions;
            // Later sessions are visited first, and the first session whose action callback
            // returns true ends the walk.
            for (int sessionIdx = sessions.Count - 1; sessionIdx >= 0; sessionIdx--)
            {
                ISession session = sessions.GetSession(sessionIdx);
                if (this.IterateItems(session, callback, recordType))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IterateItems(ISession session, Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType)
        {
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return false;
            }
            // Unset sessions or action lists are skipped as if they held no match.
            if (session == null || !session.IsSet())
            {
                return false;
            }
            IActions actions = session.Actions;
            if (actions == null || !actions.IsSet())
            {
                return false;
            }
            for (int actionIdx = actions.Count - 1; actionIdx >= 0; actionIdx--)
            {
                bool invokeCallback = false;
                IAction action = actions.GetAction(actionIdx);
                // Only actions whose data type code equals the numeric value of recordType reach
                // the callback.
                if (action.DataType.Code == (int)recordType)
                {
                    invokeCallback = true;
                }
                if (invokeCallback)
                {
                    // The record is disposed as soon as the callback returns, so a callback must
                    // copy anything it needs to keep.
                    using (Noah4ActionItemRecord record = new Noah4ActionItemRecord(action))
                    {
                        if (callback(record))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The unfiltered walk hands the callback actions of every type, limited only to modules
        /// that ManufacturerInfos supports.
        /// </summary>
        protected override bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback)
        {
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return false;
            }
            IPatient currentPatient = Noah4Root.Instance.Noah4.CurrentPatient;
            return
                currentPatient != null && currentPatient.IsSet() &&
                this.IterateItems(currentPatient, callback);
        }

        private bool IterateItems(IPatient patient, Func<IOfficeSystemItemRecord, bool> callback)
        {
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return false;
            }
            if (callback == null)
            {
                throw new ArgumentNullException(CALLBACK);
            }
            ISessions sessions = patient.Sessions;
            for (int sessionIdx = sessions.Count - 1; sessionIdx >= 0; sessionIdx--)
            {
                ISession session = sessions.GetSession(sessionIdx);
                if (this.IterateItems(session, callback))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IterateItems(ISession session, Func<IOfficeSystemItemRecord, bool> callback)
        {
            if (!Noah4Root.Instance.IsConnectedToNoah4)
            {
                return false;
            }
            IActions actions = session.Actions;
            for (int actionIdx = actions.Count - 1; actionIdx >= 0; actionIdx--)
            {
                IAction action = actions.GetAction(actionIdx);
                // This module check is the only filter in this overload; record type is not looked
                // at.
                if (ManufacturerInfos.IsModuleDataSupported(action.ModuleId))
                {
                    using (Noah4ActionItemRecord record = new Noah4ActionItemRecord(action))
                    {
                        if (callback(record))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
