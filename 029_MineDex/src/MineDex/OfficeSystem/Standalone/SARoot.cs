/*
 * Runs the office system in standalone mode, with no external office system behind it. SARoot is a
 * lazily created singleton whose constructor creates the SALibrary singleton through Initialize.
 * The Initialize overload that takes settings must then be called with the library folder and an
 * optional starting item path. It points SALibrary at the folder, sets up the user and client,
 * restores the last patient from PatientDetails.json and raises the patient-changed event. Patient
 * prompts, client switching and the audiogram module all go through UIObserver, which must be
 * assigned before those calls.
 */
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Standalone;
using ProFit.OfficeSystem.Interface;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;


using PRINOZO.Common.ComponentFramework.Data;
using ProFit.OfficeSystem.OfficeSystem;

namespace MineDex.OfficeSystem.Standalone
{
    /// <summary>
    /// The abstract <see cref="OfficeSystemRoot"/> base class provides all the functionality required to sit between any particular office system and the <see cref="OfficeSystemLibrary"/>.
    /// </summary>
    /// <remarks>Individual office FrontDisplay's should derive from this class.</remarks>
    public class SARoot : OfficeSystemRoot
    {
        /// <summary>
        /// Created on the first Instance access and cleared by DisposeCurrentInstance, after which
        /// the next access builds a fresh root.
        /// </summary>
        private static SARoot _instance;

        private const string ROOT_DESCRIPTION = "Standalone Office System Root";

        private IOfficeSystemClientlessAudiogramProvider _clientlessAudiogramProvider;

        /// <summary>
        /// Passed to the audiogram module in InvokeAudiogram; it is separate from the library
        /// folder given to Initialize.
        /// </summary>
        public string StandaloneFilePath { get; } = @"C:\MineDexDevStandaloneStorage";

        private SARoot()
            : base()
        {
            IsLaunchedAsStandalone = true;
            Initialize();
        }

        [Obfuscation(Exclude = true)]
        public new static SARoot Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SARoot();
                }
                return _instance;
            }
        }

        public static void DisposeCurrentInstance()
        {
            if (_instance != null)
            {
                _instance.Dispose();
                _instance = null;
            }
        }

        protected override void Initialize()
        {
            // Runs before base.Initialize so that SALibrary.Instance exists from here on,
            // including for the SAClient and SAAudiogram fetches.
            SALibrary.CreateInstance();
            base.Initialize();
        }

        public override bool OfficeSystemSupportsNoahAudModule
        {
            get { return true; }
        }

        public override bool OfficeSystemHasNoahAudModuleInstalled
        {
            get { return true; }
        }

        public override bool SupportsSwitchingClients
        {
            get { return true; }
        }

        public override bool IsInOfflineMode { get { return false; } }

        public override bool PromptForCurrentPatient(bool isInitializing=false)
        {
            try
            {
                // The prompt's result replaces the current client's patient details; a
                // CancelException from the prompt skips saving and the changed event, and the
                // method returns false.
                CurrentClient.UpdateDummy(UIObserver.PromptForOfflinePatient());

                // Write failures are swallowed so the patient change still applies for this
                // session; the saved JSON is what Initialize restores on the next start.
                try
                {
                    var offlinePatient = new OfflinePatient(CurrentClient.FullName, CurrentClient.BirthDate, CurrentClient.Gender);

                    File.WriteAllText(SALibrary.Instance.PatientDetailsPath, JsonConvert.SerializeObject(offlinePatient, Formatting.Indented));
                }
                catch (Exception)
                {
                    // Swallow all exceptions as we want processing
                    // to continue on file errors
                }
            }
            catch (ProFit.Application.MVC.CancelException)
            {
                return false;
            }

            RaisePatientChangedEvent();

            return true;
        }

        public override bool InvokeAudiogram()
        {
            return InvokeAudiogram(false);
        }

		/// <summary>
		/// Shows the current left and right audiograms in the standalone module. A changed result
		/// is pushed into the clientless audiogram provider before printing, if the user asked to
		/// print. The method returns true even when nothing changed.
		/// </summary>
		public bool InvokeAudiogram(bool displaySidebar)
        {
            if (ClientlessAudiogramProvider != null)
            {
                var leftAudiogram = ProFit.Application.FittingLogicCore.AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Left);
                var rightAudiogram = ProFit.Application.FittingLogicCore.AudiogramManager.Instance.CurrentOfficeSystemAudiogramForSide(Side.Right);
                var currentAudiogram = new ProFit.Framework.Components.Pair<PRINOZO.VirtualFitting.ComponentFramework.Data.IAudiogram>(leftAudiogram, rightAudiogram);

                byte[] buffer;
                bool returnedAudiogramHasChanged;
                OfficeSystemAudiogramFormat publicDataFormat;
                bool userElectedToPrint;
                UIObserver.LaunchStandaloneAudiogramModule(ClientlessAudiogramProvider.LastUpdatedClientlessAudiogramRawNOAHData, out buffer, out returnedAudiogramHasChanged,
                    out publicDataFormat, out userElectedToPrint, currentAudiogram, displaySidebar, StandaloneFilePath);
                // Only a changed audiogram updates the provider, using the format the module
                // reported for the returned buffer.
                if (returnedAudiogramHasChanged)
                    ClientlessAudiogramProvider.UpdateClientlessAudiogramViaNOAHCompliantData(publicDataFormat, buffer);
                if (userElectedToPrint)
                    UIObserver.PrintAudiogram();
            }
            return true;
        }

        public override IOfficeSystemClientlessAudiogramProvider ClientlessAudiogramProvider
        {
            get
            {
                // Created on first use and reused for the life of this root.
                if (_clientlessAudiogramProvider == null)
                    _clientlessAudiogramProvider = new StandaloneOfficeSystemClientlessAudiogramProvider();
                return _clientlessAudiogramProvider;
            }
        }

        private string GetVersionString()
        {
            var assembly = Assembly.GetEntryAssembly();
            // GetEntryAssembly is null when managed code is started from unmanaged code, so the
            // executing assembly is used instead.
            if (assembly == null)
                assembly = Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// Expects initialSettings[0] to be the library folder and initialSettings[1] the starting
        /// item path, which may be null or empty; both are cast to string, so values of other types
        /// throw.
        /// </summary>
        public override bool Initialize(object[] initialSettings, Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId)
        {
            string libraryFolderPath = (string)initialSettings[0];
            string startingItemPath = (string)initialSettings[1];
            
            // Set first, because every later step that reads or writes files goes through the
            // library folder.
            SALibrary.Instance.SetDirectory(libraryFolderPath);

            this.SetInitialized(true);
            // The module named by the ModuleToLaunchAs setting becomes the ProFitManufacturerInfo
            // that new item records take on their first save.
            ManufacturerInfos.Instance.SetProFitManufacturerInfoByModuleName(System.Configuration.ConfigurationManager.AppSettings["ModuleToLaunchAs"]);
            this.SetVersion(GetVersionString());
            this.SetCurrentUser(new SAUser());

            OnBeginResourceLocalization(EventArgs.Empty);

            // SAClient's constructor fetches a blank dummy patient and the default audiogram, and
            // any saved patient replaces that dummy below.
            this.SetCurrentClient(new SAClient());
            initializeCloudAvailabilityAndGetAutoSelectPatientId();

            // A missing or unreadable PatientDetails.json is ignored, which leaves the blank
            // patient in place.
            try
            {
                if (File.Exists(SALibrary.Instance.PatientDetailsPath))
                {
                    var offlinePatient = JsonConvert.DeserializeObject<OfflinePatient>(File.ReadAllText(SALibrary.Instance.PatientDetailsPath));
                    CurrentClient.UpdateDummy(offlinePatient);
                }
            }
            catch (Exception)
            {
            }

            // Raised after the restore so that listeners see the restored patient.
            RaisePatientChangedEvent();

            if (!string.IsNullOrEmpty(startingItemPath))
            {
                // The starting item may be any .saos path, not only one inside the library folder,
                // and the record is disposed once TryCreateItem returns.
                using (var saItemRecord = SAFileSystemItemRecord.ReadFromFile(startingItemPath))
                    SetStartingItem(OfficeSystemLibrary.Instance.ItemFactory.TryCreateItem(saItemRecord));
            }

            return true;
        }

        public override bool TryGetExceptionCause(Exception ex, out string exceptionCause)
        {
            if (ex is UnauthorizedAccessException)
            {
                // For access errors the exception's own message is the cause; every other
                // exception is left to the base class.
                exceptionCause = ex.Message;
                return true;
            }
            else
                return base.TryGetExceptionCause(ex, out exceptionCause);
        }

        public override string ToString()
        {
            return ROOT_DESCRIPTION;
        }

        public override OfficeSystemName OfficeSystemName
        {
            get { return OfficeSystemName.Standalone; }
        }

        public override string OfficeSystemDisplayName
        {
            get { return (string)OfficeSystemName; }
        }

        public override bool SupportsAudiogramReport
        {
            get { return true; }
        }

        /// <summary>
        /// Switching patients during a fitting first asks to exit the session, and a refused exit
        /// skips the prompt. After the prompt, even a cancelled one, an active session leads back
        /// to the welcome view.
        /// </summary>
        public override void InvokeClient()
        {
            var isFittingSessionActive = UIObserver.IsFittingSessionActive;
            if (isFittingSessionActive)
            {
                if (!UIObserver.AttemptExitSession(false))
                    return;
            }

            PromptForCurrentPatient();

            if (isFittingSessionActive)
            {
                UIObserver.NavigateToWelcome();
            }
        }

        /// <summary>
        /// Must be set before PromptForCurrentPatient, InvokeAudiogram or InvokeClient, because
        /// they call it without a null check.
        /// </summary>
        public IStandaloneObserver UIObserver { get; set; }
    }
}
