/*
 * Presents the current Noah patient as the office-system client, held in a lazily created
 * singleton. Fetch copies the patient's fields and the shared audiogram from Noah, or attaches
 * only the audiogram when syncing is off; any failure re-initializes and rethrows. The remote
 * programming identifier is read from the patient's setup data as XML and falls back to a client
 * information record whose model is cached in a field. Setting the identifier writes it to Noah,
 * to the setup data and to a new record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interfaces;

#nullable enable
namespace ProFit.OfficeSystem.Noah4
{
    class Noah4Client
        : OfficeSystemClient
        , ICloudOfficeSystemClient
    {
        private static Noah4Client? _instance = null;
        private static object _instanceLock = new object();

        /// <summary>
        /// Null until a record is found or saved, so the lookup retries on every call until then;
        /// Fetch(true) clears it again.
        /// </summary>
        private RemoteProgrammingInformationModel? _remoteProgrammingInformationModel;

        private bool _syncWithNoah4 = true;

        private Noah4Client()
        {
        }

        public static Noah4Client Instance {
            get {
                lock (_instanceLock) {
                    if (_instance == null) {
                        _instance = new Noah4Client();
                        // Initialize runs inside the lock right after construction, so no caller
                        // sees an uninitialized instance.
                        _instance.Initialize();
                    }
                    return _instance;
                }
            }
        }

        public bool SyncWithNoah4 {
            get { return _syncWithNoah4; }
            set {
                if (_syncWithNoah4 != value) {
                    _syncWithNoah4 = value;
                    // Any change of the flag triggers a refetch that also drops the cached
                    // audiogram and the cached record.
                    Fetch(true);
                }
            }
        }

        public override void Fetch()
        {
            Fetch(false);
        }

        protected override List<IOfficeSystemFittingSession> GetSessions()
        {
            return OfficeSystemLibrary.Instance.BuildSessionsCollection();
        }

        public void Fetch(bool resetCachedData = false)
        {
            // Initialize runs on every fetch, so with syncing off the client holds only what
            // Initialize sets plus the audiogram.
            Initialize();

            if (!_syncWithNoah4) {
                CreateNewClient();
                return;
            }

            try {
                IPatient patient = Noah4Root.Instance.Noah4.CurrentPatient;
                if (patient == null) {
                    // A missing current patient goes through the same catch as any other failure:
                    // fields are re-initialized and the exception rethrown.
                    throw new ArgumentNullException("CurrentPatient");
                }

                IsValid = patient.IsSet();
                LastName = patient.LastName;
                FirstName = patient.FirstName;
                IdString = Convert.ToString(patient.Id, CultureInfo.InvariantCulture);
                DateTime birthDate = Convert.ToDateTime(patient.BirthDate);
                // The birth date is passed by ref, so CorrectBirthDate may change it before it is
                // stored.
                OfficeSystemLibrary.CorrectBirthDate(ref birthDate);
                BirthDate = birthDate;
                IsBirthDateEstimated = false;
                // Noah's gender value is cast through Int32, so the two enums must share numeric
                // values.
                Gender = (OfficeSystemClientGender)(Int32)patient.Gender;
                Email = patient.Email;

                if (resetCachedData)
                {
                    // Dropping the audiogram singleton makes the next Instance access fetch again
                    // for the current patient.
                    Noah4Audiogram.ResetInstance();
                    _remoteProgrammingInformationModel = null;
                }

                Audiogram = Noah4Audiogram.Instance;
                CreateDateUtc = patient.CreateDate;

                base.Fetch();
            } catch (Exception) {
                Initialize();
                throw;
            }
        }

        public bool HasRemoteProgrammingIdentifier()
        {
            return !String.IsNullOrEmpty(GetRemoteProgrammingIdentifier());
        }

        public string? GetRemoteProgrammingIdentifier()
        {
            // Without a current patient nothing is looked up, not even the client information
            // record.
            if (!Noah4Root.Instance.Noah4.CurrentPatient.IsSet()) {
                return null;
            }

            Byte[]? setupData;

            try {
                // If reading the setup list fails, the patient's own setup data is used instead.
                var setups = Noah4Root.Instance.Noah4.GetPatientsSetupEx();
                var setup = PickPatientSetup(setups);
                setupData = setup?.Setup;
            } catch (Exception) {
                setupData = Noah4Root.Instance.Noah4.CurrentPatient.GetSetupData();
            }
            
            if (setupData != null) {
                // Setup bytes are decoded as ASCII and parsed as Noah4PatientInfo XML; empty or
                // unparsable data falls through to the record lookup.
                string setupDataXML = System.Text.Encoding.ASCII.GetString(setupData);

                if (!String.IsNullOrEmpty(setupDataXML)) {
                    try {
                        Noah4PatientInfo? patientInfo = DeserializePatientInfo(setupDataXML);
                        if (patientInfo != null) {
                            return patientInfo.PatientIdentifier;
                        }
                    } catch (Exception) {
                        /* Ignore invalid setup data */
                    }
                }
            }
            
            // Reached whenever no setup data produced a Noah4PatientInfo.
            return TryLookupPatientIdentifierFromRemoteProgrammingClientInformationRecord();
        }

        public void SetRemoteProgrammingIdentifier(string identifier)
        {
            using (var stringWriter = new StringWriter(CultureInfo.InvariantCulture)) {
                try {
                    // This return leaves the whole method, so without a current patient no record
                    // is saved either.
                    if (!Noah4Root.Instance.Noah4.CurrentPatient.IsSet()) {
                        return;
                    }

                    // Any failure in these Noah writes is swallowed, and the later steps in this
                    // block are then skipped.
                    Noah4Root.Instance.Noah4.PutInfoByPatientID(identifier);

                    var info = new Noah4PatientInfo { PatientIdentifier = identifier };

                    var serializer = new XmlSerializer(typeof(Noah4PatientInfo));
                    serializer.Serialize(stringWriter, info);

                    Noah4Root.Instance.Noah4.CurrentPatient.SetSetupData(System.Text.Encoding.ASCII.GetBytes(stringWriter.ToString()));
                } catch (Exception) {
                    // Nothing to do
                }
            }

            // The record is saved even when writing to Noah failed.
            TrySavePatientIdentifierToRemoteProgrammingClientInformationRecord(identifier);
        }

        private void CreateNewClient()
        {
            Audiogram = Noah4Audiogram.Instance;
        }

        public Noah4PatientInfo DeserializePatientInfo(string setupDataXML)
        {
            using (var stringReader = new StringReader(setupDataXML)) {
                var serializer = new XmlSerializer(typeof(Noah4PatientInfo));
                return ((Noah4PatientInfo)serializer.Deserialize(stringReader));
            }
        }

        public SharedLib.Models.PatientSetup PickPatientSetup(SharedLib.Models.PatientSetup[]? patientSetups)
        {
            if (patientSetups == null || patientSetups.Length == 0) {
                return null;
            }

            // With a single setup it is returned whatever its module.
            if (patientSetups.Length == 1) {
                // It doesn't matter which module created this data
                return patientSetups.First();
            }

            // Preference order is module 590348, then 589873, then the launch module, then the
            // first entry; for setups from modules [1, 589873] the 589873 entry wins. The launch
            // identifier is parsed only when neither fixed id matches, and a parse error here
            // sends GetRemoteProgrammingIdentifier to the patient's own setup data.
            return patientSetups.FirstOrDefault(p => p.ModuleId == 590348) ??
                patientSetups.FirstOrDefault(p => p.ModuleId == 589873) ??
                patientSetups.FirstOrDefault(p => p.ModuleId == int.Parse(Noah4Root.Instance.LaunchModuleIdentifier, CultureInfo.InvariantCulture)) ??
                patientSetups.FirstOrDefault();
        }

        private string? TryLookupPatientIdentifierFromRemoteProgrammingClientInformationRecord()
        {
            if (_remoteProgrammingInformationModel == null) {
                try {
                    var noah4Library = OfficeSystemLibrary.Instance as Noah4Library;
                    // Searches the distinct module ids of every manufacturer info, plus the two
                    // TeleHear ids.
                    var moduleIds = AllEvenDeadManufacturerInfos.Instance.Select<IManufacturerInfo, ModuleIDEnum>(mfg => (ModuleIDEnum)mfg.ModuleID).Distinct().ToList();
                    moduleIds.Add(ModuleIDEnum.TeleHearQA);
                    moduleIds.Add(ModuleIDEnum.TeleHearProduction);

                    var info = noah4Library?.GetLatestClientInformation(OfficeSystemClientInformationSubType.ProFit_ClientInformation_RemoteProgramming, moduleIds);
                    if (info != null) {
                        // Only a found record is cached; a null result or an exception leaves the
                        // cache empty, so the next call queries Noah again.
                        _remoteProgrammingInformationModel = info.GetData<RemoteProgrammingInformationModel>();
                        BasicLogManager.GetLogger("Noah4Client").Debug("TryLookupPatientIdentifierFromRemoteProgrammingClientInformationRecord: Found remote programming client information record (" + _remoteProgrammingInformationModel.PatientIdentifier + ").");
                    } else {
                        BasicLogManager.GetLogger("Noah4Client").Debug("TryLookupPatientIdentifierFromRemoteProgrammingClientInformationRecord: No remote programming client information record found.");
                    }
                } catch (Exception ex) {
                    BasicLogManager.GetLogger("Noah4Client").Debug("Unexpected error locating remote programming client information record.", ex);
                }
            } else {
                BasicLogManager.GetLogger("Noah4Client").Debug("TryLookupPatientIdentifierFromRemoteProgrammingClientInformationRecord: Using cached remote programming client information record (" + _remoteProgrammingInformationModel.PatientIdentifier + ").");
            }

            return _remoteProgrammingInformationModel?.PatientIdentifier;
        }

        private void TrySavePatientIdentifierToRemoteProgrammingClientInformationRecord(string identifier)
        {
            try {
                var model = new RemoteProgrammingInformationModel {
                    PatientIdentifier = identifier
                };
                // A new record is created on every save, and the cache is updated only after Save
                // succeeds; failures are logged, not thrown.
                var info = OfficeSystemLibrary.Instance.ItemFactory.CreateClientInformation(OfficeSystemClientInformationSubType.ProFit_ClientInformation_RemoteProgramming);
                info.UpdateData(model);
                info.Save(DateTime.UtcNow);
                _remoteProgrammingInformationModel = model;
                BasicLogManager.GetLogger("Noah4Client").Debug("TrySavePatientIdentifierToRemoteProgrammingClientInformationRecord: Saved new remote programming client information record (" + identifier + ").");
            } catch (Exception ex) {
                BasicLogManager.GetLogger("Noah4Client").Error("Unexpected error creating remote programming client information record.", ex);
            }
        }
    }
}
