/*
 * Defines the abstract bases an office-system back end derives from: a record-store library, a
 * root object for the connected session, and a user whose preferences are stored through the
 * library. The library and the root each keep one static instance set by their constructor, so
 * each can be constructed once and is then reached through its static Instance property. The
 * library turns raw audiogram data into an XML document with an inline schema, and groups item
 * records into fitting sessions keyed by the round-trip text of their session timestamp. It drops
 * any session holding a record the item factory can't build. The root holds client, user, version
 * and capability state that derived classes fill through protected setters, guards several getters
 * until initialization is marked, and raises client and patient events. The user fetches and saves
 * its preferences through the library singleton, so a library must exist before either call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.RawDataProvider;


using OS = ProFit.OfficeSystem.OfficeSystem.Items;

namespace ProFit.OfficeSystem
{
    //====================================================================================================
    //====================================================================================================
    public abstract class OfficeSystemLibrary
    {
        // Constants
        public const string USER_PREFERENCES_ZIPARCHIVE_ENTRYNAME = "UserPreferences.zip";

        public const short NOAH_PUBLICDATA_FORMAT_100 = 100;

        /// <summary>
        /// Assigned only in the constructor, so it stays on the first derived library for the life
        /// of the process and Instance reads it from then on.
        /// </summary>
        private static OfficeSystemLibrary _instance = null;

        /// <summary>
        /// The callback receives each stored record in turn; both session builders below return
        /// false for the records they pass over, and GetSession returns true only after marking its
        /// session invalid.
        /// </summary>
        protected abstract bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback);
        protected abstract bool IterateItems(Func<IOfficeSystemItemRecord, bool> callback, ItemRecordType recordType);

        /// <summary>
        /// One factory per library, shared by BuildSessionsCollection and GetSession to turn
        /// records into items; in both, a null result from it invalidates the whole session.
        /// </summary>
        public IOfficeSystemItemFactory ItemFactory { get; } = new OfficeSystemItemFactory();

        public abstract IOfficeSystemItemRecord CreateItem(ItemRecordType type);
        /// <summary>
        /// GetSession passes an item's Id here and reads the returned record's session timestamp to
        /// find the item's siblings.
        /// </summary>
        public abstract IOfficeSystemItemRecord FindItem(object id);

        public abstract void SetUserInfo(XmlDocument preferences);
        /// <summary>
        /// The document is passed by ref, so an implementation may fill the given document or
        /// replace it; OfficeSystemUser.Fetch stores whatever comes back.
        /// </summary>
        public abstract void GetUserInfo(ref XmlDocument preferences);

        public abstract void GetLatestAudiogram(OfficeSystemAudiogram audiogram);

        //------------------------------------------------------------------------------------------------

        /// <summary>
        /// This class should never be instantiated outside the context of a derived implementation.
        /// </summary>
        protected OfficeSystemLibrary()
        {
            // Constructing a second derived library throws, because _instance is never cleared
            // once set.
            if (_instance != null)
                throw new InvalidOperationException("You shouldnt be doing that....");

            _instance = this;
        }

        //------------------------------------------------------------------------------------------------

        public static OfficeSystemLibrary Instance
        {
            // Null until a derived library has been constructed; OfficeSystemUser.Fetch and Update
            // call through it without checking.
            get { return _instance; }
        }

        //------------------------------------------------------------------------------------------------

        public virtual int MaxItemRecordDescriptionLength { get { return 64; } }

        /// <summary>
        /// Builds the audiogram as XML text and then parses it. The order is fixed: header with
        /// inline schema, air and bone threshold curves and UCL curves for right then left as
        /// Audiogram rows, then right, left and binaural speech as Speech rows, then the closing
        /// root tag. The second tuple item is true only when no row at all was written.
        /// </summary>
        protected (XmlDocument, bool) GetLatestAudiogramXml(Interface.OfficeSystemAudiogramFormat format, byte[] audiogramPublicData)
        {
            bool isAngular = true;
            Dictionary<int, FrequencyEntry> curve;
            AudiogramParser audiogramParser = new AudiogramParser();
            StringBuilder SB;


            double speechSRT, speechMCL, speechUCL;

            SB = new StringBuilder();

            // The parser must receive the blob before any curve or speech point is read from it.
            audiogramParser.SetBlob(format, audiogramPublicData);

            AddAGHeader(SB);
            // Length after the header is the baseline; comparing against it after the sections
            // tells whether any section added text.
            int preSectionLength = SB.Length;

            //////////////////////////////////////////
            // Append Air Conduction Thresholds     //
            //////////////////////////////////////////
            curve = audiogramParser.GetTHRCurve(
                            AudiogramSide.sideRight,
                            ConductionEnum.AirConduction);

            // GetCurveString returns an empty string for a curve without usable points, so a side
            // with no data adds nothing here.
            SB.Append(GetCurveString(curve, "Right", "ATLCurve"));


            curve = audiogramParser.GetTHRCurve(
                            AudiogramSide.sideLeft,
                            ConductionEnum.AirConduction);

            SB.Append(GetCurveString(curve, "Left", "ATLCurve"));

            //////////////////////////////////////////
            // Append Bone Conduction Thresholds    //
            //////////////////////////////////////////
            curve = audiogramParser.GetTHRCurve(
                            AudiogramSide.sideRight,
                            ConductionEnum.BoneConduction);

            // Bone rows use the same layout as air rows and differ only in the Curve text.
            SB.Append(GetCurveString(curve, "Right", "BoneThresholdCurve"));


            curve = audiogramParser.GetTHRCurve(
                            AudiogramSide.sideLeft,
                            ConductionEnum.BoneConduction);
            SB.Append(GetCurveString(curve, "Left", "BoneThresholdCurve"));

            //////////////////////////////////////////
            // Append UCL                           //
            //////////////////////////////////////////
            curve = audiogramParser.GetUCLCurve(AudiogramSide.sideRight);
            // UCL rows also share the threshold row layout, told apart only by the Curve value.
            SB.Append(GetCurveString(curve, "Right", "UCLCurve"));

            curve = audiogramParser.GetUCLCurve(AudiogramSide.sideLeft);
            SB.Append(GetCurveString(curve, "Left", "UCLCurve"));


            //////////////////////////////////////////
            // Append Monaural                      //
            //////////////////////////////////////////
            speechSRT = audiogramParser.GetSpeechSRTPoint(AudiogramSide.sideRight);
            speechMCL = audiogramParser.GetSpeechMCLPoint(AudiogramSide.sideRight);
            speechUCL = audiogramParser.GetSpeechUCLPoint(AudiogramSide.sideRight);

            SB.Append(GetSpeechString(speechSRT, speechMCL, speechUCL, "Right"));

            speechSRT = audiogramParser.GetSpeechSRTPoint(AudiogramSide.sideLeft);
            speechMCL = audiogramParser.GetSpeechMCLPoint(AudiogramSide.sideLeft);
            speechUCL = audiogramParser.GetSpeechUCLPoint(AudiogramSide.sideLeft);

            SB.Append(GetSpeechString(speechSRT, speechMCL, speechUCL, "Left"));

            //////////////////////////////////////////
            // Append Binaural                      //
            //////////////////////////////////////////
            speechSRT = audiogramParser.GetSpeechSRTPoint(AudiogramSide.sideBinaural);
            speechMCL = audiogramParser.GetSpeechMCLPoint(AudiogramSide.sideBinaural);
            speechUCL = audiogramParser.GetSpeechUCLPoint(AudiogramSide.sideBinaural);

            // Binaural speech is written with the side label Bin, while curves only ever get Right
            // and Left rows.
            SB.Append(GetSpeechString(speechSRT, speechMCL, speechUCL, "Bin"));

            // Example: if every curve point and speech value equals -32767, each append was empty,
            // SB.Length still equals preSectionLength and the flag becomes true.
            isAngular = SB.Length == preSectionLength;

            // Closes the root element that AddAGHeader opened and left open so the rows above land
            // inside it.
            SB.Append("</Audiogram>");

            var XmlString = SB.ToString();
            XmlDocument myDoc = new XmlDocument();
            // LoadXml throws on text that isn't well-formed XML; that exception is not caught here
            // and goes to the caller.
            myDoc.LoadXml(XmlString);

            return (myDoc, isAngular);
        }

        /// <summary>
        /// Writes the XML declaration, opens the root Audiogram element and embeds a schema for two
        /// row types: Audiogram rows with Side, Curve, Key as int, Value as double and
        /// AudiogramPointType, and Speech rows with Side and the doubles SRT, MCL and UCL. The root
        /// is deliberately left open for the caller to close. Any exception is logged and
        /// swallowed, so the caller continues with whatever text was already appended.
        /// </summary>
        private void AddAGHeader(StringBuilder SB)
        {
            try
            {
                SB.Append(@"<?xml version=""1.0"" standalone=""yes""?>");
                SB.Append(@"<Audiogram>");
                SB.Append(@"  <xs:schema id=""Audiogram"" xmlns="""" xmlns:xs=""http://www.w3.org/2001/XMLSchema"" xmlns:msdata=""urn:schemas-microsoft-com:xml-msdata"" xmlns:msprop=""urn:schemas-microsoft-com:xml-msprop"">");
                SB.Append(@"    <xs:element name=""Audiogram"" msdata:IsDataSet=""true"">");
                SB.Append(@"      <xs:complexType>");
                SB.Append(@"        <xs:choice maxOccurs=""unbounded"">");
                // 1d formatted with the invariant culture yields "1", so the version attribute
                // doesn't depend on the machine's culture.
                SB.Append(@"          <xs:element name=""Audiogram""  msprop:SerializationVersion=""" + 1d.ToString(CultureInfo.InvariantCulture) + @""">");
                SB.Append(@"            <xs:complexType>");
                SB.Append(@"              <xs:sequence>");
                SB.Append(@"                <xs:element name=""Side"" type=""xs:string"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""Curve"" type=""xs:string"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""Key"" type=""xs:int"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""Value"" type=""xs:double"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""AudiogramPointType"" type=""xs:string"" minOccurs=""0"" />");
                SB.Append(@"              </xs:sequence>");
                SB.Append(@"            </xs:complexType>");
                SB.Append(@"          </xs:element>");
                SB.Append(@"          <xs:element name=""Speech""  msprop:SerializationVersion=""" + 1d.ToString(CultureInfo.InvariantCulture) + @""">");
                SB.Append(@"            <xs:complexType>");
                SB.Append(@"              <xs:sequence>");
                SB.Append(@"                <xs:element name=""Side"" type=""xs:string"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""SRT"" type=""xs:double"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""MCL"" type=""xs:double"" minOccurs=""0"" />");
                SB.Append(@"                <xs:element name=""UCL"" type=""xs:double"" minOccurs=""0"" />");
                SB.Append(@"              </xs:sequence>");
                SB.Append(@"            </xs:complexType>");
                SB.Append(@"          </xs:element>");
                SB.Append(@"        </xs:choice>");
                SB.Append(@"      </xs:complexType>");
                SB.Append(@"    </xs:element>");
                SB.Append(@"  </xs:schema>");
            }
            catch (Exception)
            {
                BasicLogManager.GetLogger(GetType()).SwallowedExceptionDebug(1);
            }
        }

        /// <summary>
        /// Emits one Audiogram row for each frequency in the fixed list that the curve holds with a
        /// score other than -32767. Curve keys outside the list are ignored, and rows come out in
        /// ascending frequency order. Returns an empty string when no row was written.
        /// </summary>
        private string GetCurveString(Dictionary<int, FrequencyEntry> curve, string DORMEREXSide, string DORMEREXCurve)
        {
            // Only these frequencies are looked up; a curve entry at any other key, for example
            // 3500, is never exported.
            int[] frequencies = new int[] { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
            StringBuilder SB = new StringBuilder();

            bool hasPoint = false;
            for (int x = 0; x < frequencies.Length; x++)
            {
                int frequency = frequencies[x];
                if (curve.TryGetValue(frequency, out FrequencyEntry entry))
                {
                    // Parsing with the invariant culture keeps the score's reading independent of
                    // the machine's locale.
                    double score = Convert.ToDouble(entry.Score, CultureInfo.InvariantCulture);
                    // Example: a curve with 500 scored 20 and 1000 scored -32767 gives a single
                    // row with Key 500 and Value 20; the 1000 entry is skipped.
                    if (score != -32767)
                    {
                        hasPoint = true;
                        SB.Append(@"<Audiogram>");
                        SB.Append(@"<Side>" + DORMEREXSide + @"</Side>");
                        SB.Append(@"<Curve>" + DORMEREXCurve + @"</Curve>");
                        SB.Append(@"<Key>" + frequency.ToString(CultureInfo.InvariantCulture) + @"</Key>");
                        // Invariant formatting writes a dot as decimal separator, which matches
                        // the xs:double type declared in the header schema.
                        SB.Append(@"<Value>" + score.ToString(CultureInfo.InvariantCulture) + @"</Value>");

                        // A no-response point keeps its level in Value and is marked only by this
                        // element.
                        string audiogramPointType =
                                        Convert.ToBoolean(entry.IsNoResponse, CultureInfo.InvariantCulture)
                                        ? "NoResponse"
                                        : "Normal";

                        SB.Append(@"<AudiogramPointType>" + audiogramPointType + @"</AudiogramPointType>");
                        SB.Append(@"</Audiogram>");
                    }
                }
            }

            if (!hasPoint)
            {
                return String.Empty;
            }

            return SB.ToString();
        }

        /// <summary>
        /// Writes one Speech row for a side, leaving out each of SRT, MCL and UCL that equals
        /// -32767; if all three do, no row is written. Example: SRT 35, MCL -32767 and UCL 90 give
        /// a row with Side, SRT 35 and UCL 90 and no MCL element.
        /// </summary>
        private string GetSpeechString(double speechSRT, double speechMCL, double speechUCL, string side)
        {
            double emptyValue = -32767;
            // Exact comparison: only the marker itself counts as empty, so 0 or any other value is
            // written.
            if (speechSRT == emptyValue && speechMCL == emptyValue && speechUCL == emptyValue)
            {
                return String.Empty;
            }

            StringBuilder SB = new StringBuilder();
            SB.Append(@"<Speech>");
            SB.Append(@"<Side>" + side + @"</Side>");

            if (speechSRT != emptyValue)
            {
                SB.Append(@"<SRT>" + speechSRT.ToString(CultureInfo.InvariantCulture)
                                + @"</SRT>");
            }

            if (speechMCL != emptyValue)
            {
                SB.Append(@"<MCL>" + speechMCL.ToString(CultureInfo.InvariantCulture)
                            + @"</MCL>");
            }

            if (speechUCL != emptyValue)
            {
                SB.Append(@"<UCL>" + speechUCL.ToString(CultureInfo.InvariantCulture)
                            + @"</UCL>");
            }

            SB.Append(@"</Speech>");

            return SB.ToString();
        }

        //----------------------------------------------------------------------------------------------

        public static System.DateTime CorrectBirthDate(ref DateTime retrievedBirthDate)
        {
            // NOAH Hack:
            if (retrievedBirthDate.Month == 12 && retrievedBirthDate.Day == 30
                && retrievedBirthDate.Year == 1899)
            {
                // The specific placeholder date tested above is treated as no birth date and
                // mapped to DateTime.MinValue.
                retrievedBirthDate = DateTime.MinValue;
            }

            // Dates later than the local current time are also treated as unset; the argument is
            // changed in place through ref, and that same value is returned.
            if (retrievedBirthDate > DateTime.Now)
            {
                retrievedBirthDate = DateTime.MinValue;
            }

            return retrievedBirthDate;
        }

        /// <summary>
        /// Walks the item records once and groups the recognized fitting-session records into
        /// sessions, keyed by the round-trip text of their session timestamp. Each key maps to its
        /// session object, or to null once any of its records fails to build, so one bad record
        /// rejects the whole session.
        /// </summary>
        public List<IOfficeSystemFittingSession> BuildSessionsCollection()
        {
            Dictionary<string, IOfficeSystemFittingSession> sessions = new Dictionary<string, IOfficeSystemFittingSession>();

            IterateItems((itemRecord) =>
            {
                // Records that aren't recognized fitting-session items are skipped and affect no
                // session.
                if (!itemRecord.IsRecognizedFittingSessionItem())
                {
                    return false;
                }

                // A key present with a null value marks a session already rejected, so its
                // remaining records are skipped without building items. When the key is absent,
                // session stays null and a new session is created below.
                if (sessions.TryGetValue(itemRecord.SessionTimestamp.ToString("O"), out var session) && session == null)
                {
                    // We've already determined this session is invalid.
                    return false;
                }

                try
                {
                    var item = ItemFactory.TryCreateItem(itemRecord);
                    if (item != null)
                    {
                        if (session == null)
                        {
                            // The session starts empty and is stored under its key the first time
                            // one of its items is built.
                            session = new OS.OfficeSystemFittingSession(Array.Empty<IOfficeSystemItem>());
                            sessions[itemRecord.SessionTimestamp.ToString("O")] = session;
                        }

                        session.Add(item);
                    }
                    else
                    {
                        // If there is a NULL Item in session collection -- the Session is invalid, so do not show it on the list.
                        sessions[itemRecord.SessionTimestamp.ToString("O")] = null;
                    }
                }
                catch (Exception ex)
                {
                    // A throwing factory rejects the session just like a null item; the error is
                    // logged and the walk carries on with the next record.
                    sessions[itemRecord.SessionTimestamp.ToString("O")] = null;
                    BasicLogManager.GetLogger("OfficeSystemLibrary").Info($"Unexpected failure adding item to session (ID: {itemRecord.Id}, Type: {itemRecord.Type}, Session: {itemRecord.SessionTimestamp:O}).", ex);
                }

                return false;
            });

            // Rejected sessions and sessions without fittings are dropped, and the rest are
            // ordered newest first by CreateDateUtc. Example: records A, B and C share a timestamp
            // and B fails to build; A starts the session, B replaces it with null, C is skipped,
            // so that session is absent from the result.
            return sessions.Values.Where(s => s != null && s.Fittings.Any()).OrderByDescending(s => s.CreateDateUtc).ToList();
        }

        /// <summary>
        /// Rebuilds the session containing itemInSession: finds its record, rebuilds the item from
        /// that record when newInstance is true, seeds the session with it, then adds each other
        /// recognized record whose timestamp has the same round-trip text. Returns null if the
        /// factory fails for any of those records.
        /// </summary>
        public IOfficeSystemFittingSession GetSession(IOfficeSystemItem itemInSession, bool newInstance = false)
        {
            var itemRecordInSession = FindItem(itemInSession.Id);
            if (newInstance)
            {
                itemInSession = ItemFactory.TryCreateItem(itemRecordInSession);
            }

            OS.OfficeSystemFittingSession session = new OS.OfficeSystemFittingSession(new[] { itemInSession });

            IterateItems((itemRecord) =>
            {
                // The seed item is already in the session; skipping its Id keeps it from being
                // added twice.
                if (itemRecord.Id.Equals(itemInSession.Id))
                {
                    return false;
                }

                if (!itemRecord.IsRecognizedFittingSessionItem())
                {
                    return false;
                }

                // Timestamps are compared as round-trip strings, the same key
                // BuildSessionsCollection uses, so both methods group records identically.
                if (itemRecord.SessionTimestamp.ToString("O") != itemRecordInSession.SessionTimestamp.ToString("O"))
                {
                    return false;
                }

                var item = ItemFactory.TryCreateItem(itemRecord);
                if (item == null)
                {
                    // One unbuildable record invalidates the whole session, and returning true
                    // here ends the callback work for this call.
                    session = null;
                    return true;
                }

                session.Add(item);

                return false;
            });

            return session;
        }
    }

    //====================================================================================================
    //====================================================================================================
    public abstract class OfficeSystemRoot : IOfficeSystemRoot, IDisposable
    {
        private const String NOT_INITIALIZED =
            "The Office System Root object has not been initialized properly.";

        private const String ALREADY_CREATED =
            "An instance of the IOfficeSystemRoot object as already been created.";

        /// <summary>
        /// Gates CurrentClient, CurrentUser, StartingItem and Version, which throw
        /// OfficeSystemException while it is false; derived classes set it through SetInitialized.
        /// </summary>
        private bool _initialized;
        private IOfficeSystemItem _startingItem;
        private IOfficeSystemClient _currentClient;
        private IOfficeSystemUser _currentUser;
        private string _version;
        private bool _disposed;

        /// <summary>
        /// Nesting depth of SuspendHostEvents calls; host events count as suspended while it is
        /// above zero.
        /// </summary>
        private int _suspendHostEventsCounter;

        private string _firstRunRegion;
        private string _firstRunCountry;
        private string _firstRunTargetAudience;
        private string _firstRunLocale;

        private bool _supportsFastData;
        private int _maxFastDataSize;
        private bool _supportsAutoRealEar;
        private bool _convertsSessionTimestampToLocal;

        /// <summary>
        /// Assigned only in the constructor, so a second root construction throws.
        /// </summary>
        private static OfficeSystemRoot _instance = null;

        public abstract OfficeSystemName OfficeSystemName { get; }
        public abstract string OfficeSystemDisplayName { get; }

        public abstract bool Initialize(object[] initializationCriteria,
            Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId);

        public Action ResetBirthday { get; set; }

        public event EventHandler BeginResourceLocalization;
        public event EventHandler CurrentClientRemoved;
        public event EventHandler CurrentClientAdded;
        public event EventHandler PatientChanged;
        public event EventHandler PatientUpdated;

        public OfficeSystemRoot()
        {
            // A second construction throws OfficeSystemException carrying the ALREADY_CREATED
            // message.
            if (_instance != null)
                throw new OfficeSystemException(ALREADY_CREATED);

            _instance = this;
        }

        /// <summary>
        /// Resets connection state to uninitialized defaults; first-run settings, capability flags,
        /// event subscriptions and the singleton slot are left as they were.
        /// </summary>
        protected virtual void Initialize()
        {
            _initialized = false;
            _disposed = false;

            _startingItem = null;
            _currentClient = null;
            _currentUser = null;
            _version = String.Empty;

            _suspendHostEventsCounter = 0;
        }

        public static OfficeSystemRoot Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// False when there is no valid client; true only for a dummy client, which
        /// SupportsSwitchingClients also reports by default.
        /// </summary>
        public virtual bool IsInOfflineMode => HasCurrentClient && CurrentClient.IsDummy;

        public IOfficeSystemClient CurrentClient
        {
            get
            {
                if (!_initialized)
                {
                    throw new OfficeSystemException(NOT_INITIALIZED);
                }

                return _currentClient;
            }
        }

        /// <summary>
        /// Never throws: reports false before initialization, when no client is stored, or when the
        /// stored client reports itself invalid.
        /// </summary>
        public bool HasCurrentClient => _initialized ? _currentClient?.IsValid ?? false : false;

        /// <summary>
        /// Returns empty without a client, a translated placeholder when both names are blank, the
        /// single non-blank name alone, and otherwise last name, comma, space and first name; for
        /// example last name L and first name F give "L, F".
        /// </summary>
        public string CurrentClientLastNameFirstName
        {
            get
            {
                if (!HasCurrentClient)
                {
                    return string.Empty;
                }
                else if (string.IsNullOrWhiteSpace(_currentClient.LastName) && string.IsNullOrWhiteSpace(_currentClient.FirstName))
                {
                    return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Fittingshell_sessionnotes_patientname_notdefined);
                }
                else if (string.IsNullOrWhiteSpace(_currentClient.LastName))
                {
                    return _currentClient.FirstName;
                }
                else if (string.IsNullOrWhiteSpace(_currentClient.FirstName))
                {
                    return _currentClient.LastName;
                }
                else
                {
                    return _currentClient.LastName + ", " + _currentClient.FirstName;
                }
            }
        }

        public IOfficeSystemUser CurrentUser
        {
            get
            {
                if (!_initialized)
                {
                    throw new OfficeSystemException(NOT_INITIALIZED);
                }

                return _currentUser;
            }
        }

        public virtual bool CanSave { get { return true; } }

        public IOfficeSystemItem StartingItem
        {
            get
            {
                if (!_initialized)
                {
                    throw new OfficeSystemException(NOT_INITIALIZED);
                }

                return _startingItem;
            }
        }

        public String Version
        {
            get
            {
                if (!_initialized)
                {
                    throw new OfficeSystemException(NOT_INITIALIZED);
                }

                return _version;
            }
        }

        public virtual bool SupportsSwitchingClients
        {
            get { return IsInOfflineMode; }
        }

        public virtual bool AllowsPriorDaySessionUpdates { get { return true; } }

        public virtual bool ConnectToOfficeSystem()
        {
            return true;
        }

        private bool _connectionOccured;
        public virtual bool ConnectionOccured
        {
            get { return _connectionOccured; }
            // Only true is stored: assigning false is ignored, so once a connection has been
            // recorded the flag stays set.
            protected set
            {
                if (value) { _connectionOccured = value; }
            }
        }

        private bool _isLaunchedAsStandalone;
        public virtual bool IsLaunchedAsStandalone
        {
            get { return _isLaunchedAsStandalone; }
            set { _isLaunchedAsStandalone = value; }
        }

        public virtual bool OfficeSystemSupportsNoahAudModule { get { return false; } }
        public virtual bool OfficeSystemHasNoahAudModuleInstalled { get { return false; } }

        public virtual bool CanRetrieveAudiogram { get { return true; } }

        public virtual bool PromptForCurrentPatientIfNecessary(bool isInitializing = false) { return true; }

        public virtual bool PromptForCurrentPatient(bool isInitializing = false) { return true; }

        public virtual void PromptForOfflinePatientDetails(IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients)
        {
        }

        public virtual void PromptForOfflinePatientIfNecessary(IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients, string truncatedOfficeSystemPatientName)
        {
        }

        public virtual bool InvokeAudiogram() { return true; }

        public virtual void InvokeClient()
        {
        }

        public bool IsInitialized
        {
            get { return _initialized; }
        }

        protected bool Disposed
        {
            get { return _disposed; }
        }

        public bool HostEventsSuspended
        {
            get { return _suspendHostEventsCounter > 0; }
        }

        public String FirstRunRegion
        {
            get { return _firstRunRegion; }
        }

        public String FirstRunCountry
        {
            get { return _firstRunCountry; }
        }

        public String FirstRunTargetAudience
        {
            get { return _firstRunTargetAudience; }
        }

        public String FirstRunLocale
        {
            get { return _firstRunLocale; }
        }

        public bool SupportsFastData
        {
            get { return _supportsFastData; }
        }

        public int MaxFastDataSize
        {
            get { return _maxFastDataSize; }
        }

        public bool SupportsAutoRealEar
        {
            get { return _supportsAutoRealEar; }
        }

        public bool ConvertsSessionTimestampToLocal
        {
            get { return _convertsSessionTimestampToLocal; }
        }

        public virtual byte[] SerializeFittingReport(bool autoIncludeSessionNotes)
        {
            return null;
        }

        /// <summary>
        /// By default the audiogram report is offered only after a connection has been recorded.
        /// </summary>
        public virtual bool SupportsAudiogramReport => ConnectionOccured;

        public virtual bool SupportsRemoteProgrammingIntegration => false;

        protected void SetStartingItem(IOfficeSystemItem startingItem)
        {
            _startingItem = startingItem;
        }

        /// <summary>
        /// Raises CurrentClientRemoved and calls ResetBirthday while the old client is still
        /// stored, then adjusts the new client's birth date, stores it and raises
        /// CurrentClientAdded, so handlers of each event see the matching client. The argument must
        /// not be null, since its BirthDate is read before anything is stored.
        /// </summary>
        protected void SetCurrentClient(IOfficeSystemClient currentClient)
        {
            CurrentClientRemoved?.Invoke(this, null);
            ResetBirthday?.Invoke();

            // The difference is negative for a future birth date, so future dates and dates within
            // the last hour both pass the 60-minute test below. Example: a birth date 10 minutes
            // ago gives 10, which is under 60, so it is reset to DateTime.MinValue.
            long maxDifference = DateTime.Now.Ticks - currentClient.BirthDate.Ticks;
            var maxDiffTime = new TimeSpan(maxDifference);

            // NOAH Hack:
            if (maxDiffTime.TotalMinutes < 60)
            {
                currentClient.BirthDate = DateTime.MinValue;
            }

            _currentClient = currentClient;

            CurrentClientAdded?.Invoke(this, null);
        }

        protected void SetCurrentUser(IOfficeSystemUser currentUser)
        {
            _currentUser = currentUser;
        }

        protected void SetVersion(String version)
        {
            _version = version;
        }

        /// <summary>
        /// A derived class must call this with true once setup is done; until then the guarded
        /// getters throw.
        /// </summary>
        protected void SetInitialized(bool initialized)
        {
            _initialized = initialized;
        }

        protected void SetFirstRunRegion(string firstRunRegion)
        {
            _firstRunRegion = firstRunRegion;
        }

        protected void SetFirstRunCountry(string firstRunCountry)
        {
            _firstRunCountry = firstRunCountry;
        }

        protected void SetSupportsFastData(bool supportsFastData)
        {
            _supportsFastData = supportsFastData;
        }

        protected void SetMaxFastDataSize(int maxFastDataSize)
        {
            _maxFastDataSize = maxFastDataSize;
        }

        protected void SetSupportsAutoRealEar(bool supportsAutoRealEar)
        {
            _supportsAutoRealEar = supportsAutoRealEar;
        }

        protected void SetConvertsSessionTimestampToLocal(bool convertsSessionTimestampToLocal)
        {
            _convertsSessionTimestampToLocal = convertsSessionTimestampToLocal;
        }

        protected void SetFirstRunTargetAudience(string firstRunTargetAudience)
        {
            _firstRunTargetAudience = firstRunTargetAudience;
        }

        protected void SetFirstRunLocale(string firstRunLocale)
        {
            _firstRunLocale = firstRunLocale;
        }

        /// <summary>
        /// Events here pass null as EventArgs, so handlers must not dereference their args.
        /// </summary>
        protected void RaisePatientChangedEvent()
        {
            PatientChanged?.Invoke(this, null);
        }

        protected void RaisePatientUpdatedEvent()
        {
            PatientUpdated?.Invoke(this, null);
        }

        // Helps resolve the 32 vs 64 bit issue with the registry and a 32 bit .Net app.
        protected static object Get32BitRegistryValue(Microsoft.Win32.RegistryHive rootKey, string keyName, string valueName)
        {
            object result = null;

            // Opens the 32-bit registry view of the hive and the subkey read-only; the subkey is
            // disposed by the using block.
            using (var subKey = Microsoft.Win32.RegistryKey.OpenBaseKey(rootKey, Microsoft.Win32.RegistryView.Registry32).OpenSubKey(keyName, false))
            {
                // A missing subkey gives a null result, and RegistryKey.GetValue itself returns
                // null for a missing value.
                if (subKey != null)
                {
                    result = subKey.GetValue(valueName);
                }
            }

            return result;
        }

        public virtual void Shutdown()
        {
        }

        public virtual void LaunchAudiogramEditor()
        {
        }

        protected virtual void OnBeginResourceLocalization(EventArgs args)
        {
            BeginResourceLocalization?.Invoke(this, args);
        }

        public virtual void Dispose()
        {
            // Only records the flag exposed through Disposed; the base holds nothing else to
            // release.
            _disposed = true;
        }

        public void SuspendHostEvents()
        {
            _suspendHostEventsCounter++;
        }

        public void ResumeHostEvents()
        {
            // Calls nest, so two suspends need two resumes before HostEventsSuspended turns false;
            // a resume at zero is ignored rather than going negative.
            if (_suspendHostEventsCounter > 0)
                _suspendHostEventsCounter--;
        }

        public virtual bool TryGetExceptionCause(Exception ex, out string exceptionCause)
        {
            // The base maps no exceptions: it reports false with a null cause unless a derived
            // class overrides it.
            exceptionCause = null;

            return false;
        }

        public virtual IOfficeSystemClientlessAudiogramProvider ClientlessAudiogramProvider => null;
    }

    //====================================================================================================
    //====================================================================================================
    public abstract class OfficeSystemUser : OfficeSystemBaseItem, IOfficeSystemUser
    {
        /// <summary>
        /// Cached preferences document; null after Initialize until Fetch or the setter supplies
        /// one.
        /// </summary>
        private XmlDocument _preferencesXml;

        private const string VALUE = "value";

        #region "Constructor"
        public OfficeSystemUser() : base() { }
        #endregion

        protected override void Initialize()
        {
            base.Initialize();

            _preferencesXml = null;
        }

        #region "Properties"

        public XmlDocument PreferencesXml
        {
            get { return _preferencesXml; }
            set
            {
                // Null is rejected, so once set the property only returns to null through
                // Initialize.
                if (value == null) throw new ArgumentNullException(VALUE);
                _preferencesXml = value;
            }
        }

        #endregion

        #region "Methods"
        /// <summary>
        /// Hands a fresh empty document to the library, which may fill or swap it through ref,
        /// stores the result, then runs the base fetch. Requires OfficeSystemLibrary.Instance to
        /// exist; a null document coming back makes the setter throw before base.Fetch runs.
        /// </summary>
        public override void Fetch()
        {
            XmlDocument xml = new XmlDocument();

            OfficeSystemLibrary.Instance.GetUserInfo(ref xml);
            this.PreferencesXml = xml;

            base.Fetch();
        }

        public virtual void Update()
        {
            OfficeSystemLibrary.Instance.SetUserInfo(this.PreferencesXml);
            // Cleared only after SetUserInfo returns, so a save that throws leaves NeedsFetch
            // unchanged.
            NeedsFetch = false;
        }

        #endregion
    }
}
