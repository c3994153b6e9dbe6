/*
 * Drives the speech-mapping module of a remote measurement server over a text command channel, and
 * turns its JSON replies into the library's audiometry, prescription, fitting and measurement
 * types. Each public method starts a worker thread and returns true at once. The worker builds a
 * command with _transceiver.generateCommand, sends it with command, parses the reply and reports
 * the outcome only through the events at the end of the class. A reply with an "error" key becomes
 * an ApplicationException raised through onApplicationException, a ServerException goes to
 * onServerException, and any other exception is wrapped with ErrorEnum.UnknownException.
 * Measurements and equalizations share two cancel flags with the cancel methods and poll the
 * server's status command until it stops reporting busy, and getAppConfigurations fills the side
 * list that getClientData later puts into each Prescription.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using Gallavia.Audiometry;
using Gallavia.Exceptions;
using Gallavia.FittingSystem;
using Newtonsoft.Json.Linq;
using ApplicationException = Gallavia.Exceptions.ApplicationException;
using Point = Gallavia.Audiometry.Point;

namespace Gallavia.Speechmap
{
    /// <summary>
    /// The only mutable state the worker threads share is _sides and the two cancel flags. The
    /// other fields are set only in the constructor, so several requests may run on separate
    /// threads at once, each reporting through the same events.
    /// </summary>
    internal class Speechmap : ISpeechmap
    {
        /// <summary>
        /// Used for every number parse so replies are always read with '.' as the decimal point,
        /// whatever the host culture; for example "0.72" is read as 0.72 on any machine.
        /// </summary>
        private readonly System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

        /// <summary>
        /// Builds command strings and sends them. Every server exchange in this class goes through
        /// its generateCommand and command methods, and each call here passes false as command's
        /// second argument.
        /// </summary>
        private readonly Transceiver _transceiver;
        /// <summary>
        /// Parsed from the server's version string in the constructor, which throws if that string
        /// is not a valid version. It is compared against 3.1 here and again in setEqualize to
        /// choose the command form.
        /// </summary>
        private readonly Version _ServerVersion;
        /// <summary>
        /// Prefix handed to generateCommand on every call. It is empty for servers that pass the
        /// 3.1 check and the fixed name followed by a space for all others.
        /// </summary>
        private readonly string _VerifitLink_VersionPrepend;
        /// <summary>
        /// Passed to Prescription.generate when setClient serializes a prescription for the server.
        /// </summary>
        private IAudiogramAdapter _audiogramAdapter;
        /// <summary>
        /// Forwarded to setTest by setMeasurementTest. When true, a failed both-ear equalization in
        /// rem mode is retried once in assisted mode.
        /// </summary>
        private bool _binauralAssistedEQ;

        /// <summary>
        /// Set by cancel() and cleared at the start of each setTest call. setTest checks it between
        /// steps, and the equalization poll loop checks it before each status request, so a cancel
        /// from another thread stops further work at the next check.
        /// </summary>
        private bool _Cancel_Measurement;
        /// <summary>
        /// Set by cancelBinauralSoundFieldAssistTool and cleared at the start of setEqualize. It
        /// only ends the equalization poll loop; it does not stop the measurement that setTest runs
        /// afterwards.
        /// </summary>
        private bool _Cancel_BinauralSoundFieldAssist;

        /// <summary>
        /// Side list from the last getAppConfigs run. getClient passes it into every Prescription
        /// it builds, so it stays null until configurations have been loaded at least once.
        /// </summary>
        private List<ISide> _sides;

        /// <summary>
        /// Stores the collaborators and fixes the command prefix once, from the server version
        /// given here.
        /// </summary>
        internal Speechmap(Transceiver transceiver, string serverVersion, IAudiogramAdapter audiogramAdapter, bool binauralAssistedEQ)
        {
            _transceiver = transceiver;
            _ServerVersion = new Version(serverVersion);
            _audiogramAdapter = audiogramAdapter;
            _binauralAssistedEQ = binauralAssistedEQ;

            // Both version parts must be at or below the limit. "3.1" and "2.0" get no prefix,
            // while "3.2" and "4.0" get the prefix.
            if (_ServerVersion.Major <= 3 && _ServerVersion.Minor <= 1)
                _VerifitLink_VersionPrepend = string.Empty;
            else
                _VerifitLink_VersionPrepend = string.Format("{0} ", "VerifitLink3");
        }

        #region Public Methods

        /// <summary>
        /// Returns the speechmap application configurations
        /// </summary>
        public bool getAppConfigurations(bool ShowCalibratedSpeechOnly)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { getAppConfigs(ShowCalibratedSpeechOnly); });
            // The call returns before the worker has sent anything, so true only means the request
            // was started. The configurations arrive later through onSpeechmapConfigs, or a
            // failure through an exception event.
            t.Start();

            return true;
        }

        /// <summary>
        /// Sets the speechmap client data
        /// </summary>
        public bool setClientData(IMode mode, Prescription prescription)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { setClient(mode, prescription); });
            // The outcome is reported through onSetClientData, which is true only when the server
            // answers with a result of 1.
            t.Start();

            return true;
        }

        /// <summary>
        /// Returns the measured RECD that is in the speechmap application
        /// </summary>
        public bool getMeasuredRECD(ISide side)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { getRECD(side); });
            // The worker raises onGetMeasuredRECD with an Assessment that holds RECD-only
            // audiometry for the ears the server returned.
            t.Start();

            return true;
        }

        /// <summary>
        /// Gets the client data from speechmap app
        /// </summary>
        public bool getClientData()
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { getClient(); });
            // getClient is public as well, so calling it directly runs the request on the caller's
            // thread. This wrapper runs it on a new thread instead.
            t.Start();

            return true;
        }

        /// <summary>
        /// Returns a screen capture of the speechmap 
        /// </summary>
        public bool getScreenCapture(IMode mode, ISide side)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { getScreen(mode, side); });
            // The worker raises onScreenCapture with a decoded bitmap, or with null when the reply
            // carries no result.
            t.Start();

            return true;
        }

        /// <summary>
        /// Returns the measurement results from the speechmap picture module.
        /// </summary>
        public bool getTestResults(IMode mode, ISide side, ITestNumber testnumber)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { getTest(mode, side, testnumber); });
            // Results come back through onMeasurementResults. The same worker method is called by
            // getMeasurementProgress when a measurement finishes.
            t.Start();

            return true;
        }

        /// <summary>
        /// Check whether or not the system is calibrated. This check can be made for evaluation of specific 
        /// inserts, phones configurations, etc.
        /// </summary>
        public bool isCalibrated(IMode mode, ISide side)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { calibrated(mode, side); });
            // The worker raises onCalibrated with false both for a result other than 1 and for a
            // reply that has no result.
            t.Start();

            return true;
        }

        /// <summary>
        /// Check whether or not the system is equalized for the speechmap module runs off a fixed equalizer.
        /// </summary>
        public bool isEqualized(IMode mode, ISide side)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { equalized(true, mode, side); });
            // ReportEvent is true here, so the worker raises onEqualized. setTest calls the same
            // method with false to read the state without raising it.
            t.Start();

            return true;
        }

        /// <summary>
        /// Calculates the targets from the current prescription on a calibrated system
        /// </summary>
        public bool calculateTargets(IStimulus stimulus, ILevel level, ISide side)
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { calcTargets(stimulus, level, side); });
            // Targets come back through onCalculateTargets as a MeasurementResults that holds only
            // target curves.
            t.Start();

            return true;
        }

        /// <summary>
        /// Starts the full measurement sequence: optional equalization, the test command, progress
        /// polling and the final results. Equalization and result reporting are always requested
        /// from here. setTest passes false for both only when it measures each ear separately.
        /// </summary>
        public bool setMeasurementTest(IMode mode, ISide side, ITestNumber testnumber, IStimulus stimulus, ILevel level, double? duration, MuteHearingInstrument muteHearingInstrument = null, UnmuteHearingInstrument unmuteHearingInstrument = null)
        {
            bool equalize = true;
            bool reportResults = true;

            // this runs in a separate thread
            Thread t = new Thread(() => { setTest(equalize, reportResults, mode, side, testnumber, stimulus, level, duration, muteHearingInstrument, unmuteHearingInstrument, _binauralAssistedEQ); });
            // Each measurement thread clears _Cancel_Measurement when it begins, so a cancel
            // issued before this thread starts does not stop it.
            t.Start();

            return true;
        }

        /// <summary>
        /// Cancel the binaural sound field assist equalization tool
        /// </summary>
        public bool cancelBinauralSoundFieldAssist()
        {
            // Unlike cancelTest, this raises no result event on success; only failures are
            // reported.
            Thread t = new Thread(() => { cancelBinauralSoundFieldAssistTool(); });
            t.Start();

            return true;
        }

        /// <summary>
        /// Cancel the measurement test
        /// </summary>
        public bool cancelTest()
        {
            // this runs in a separate thread
            Thread t = new Thread(() => { cancel(); });
            // The flag is set on the new thread, so a running measurement only sees the cancel
            // once that thread has started.
            t.Start();

            return true;
        }

        /// <summary>
        /// Send a low level error code. This cancels a test, if one is running,
        /// and reports an error to the server including a message and an error id 
        /// </summary>
        public bool sendErrorCode(ErrorEnum error)
        {
            // this runs in a separate thread
            Thread t = new Thread(()=> { sendError(error); });
            // ExceptionHelper turns the enum into the server's code string on the worker thread.
            t.Start();

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads every mode's configuration in two stages. One appInfo request lists the modes,
        /// sides and tests, then one appConfigs request per mode lists its instruments, stimuli,
        /// targets and RECD options. The built object is raised once through onSpeechmapConfigs
        /// after every request has been read. Any failure raises an exception event instead, and no
        /// configuration event is sent.
        /// </summary>
        private void getAppConfigs(bool showCalibratedSpeechOnly)
        {
            string funcName = "Speechmap.getAppConfigurations";
            // Built outside the try so the general catch can include the command text in the
            // exception it raises.
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "appInfo", new string[] { "speechmap" });

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                // A reply that is not JSON makes Parse throw, and the general catch reports that
                // as an UnknownException.
                JObject serverResult = JObject.Parse(msg);

                // The error key is tested first, so a reply that carries both error and result is
                // treated as an error. The raw reply text goes into the GallaviaException.
                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    List<IMode> modes = new List<IMode>();
                    List<ITestNumber> testnumbers = new List<ITestNumber>();
                    // _sides is replaced with an empty list here and filled only after every mode
                    // has been read. A failure in the mode loop therefore leaves it empty until
                    // the next successful load.
                    _sides = new List<ISide>();

                    // Each property under modes.data is one mode. Its name is the key sent back to
                    // the server and its value holds the title.
                    foreach (JProperty m in serverResult["result"]["modes"]["data"])
                    {
                        List<IInstrument> instruments = new List<IInstrument>();
                        List<IStimulus> stimulus = new List<IStimulus>();
                        List<ITarget> targets = new List<ITarget>();
                        List<IRECDType> recdTypes = new List<IRECDType>();
                        List<IRECDEarpiece> recdEarpieces = new List<IRECDEarpiece>();

                        // The mode name is the second argument, so each mode costs one extra round
                        // trip before the next mode is read.
                        string appConfigs = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "appConfigs", new string[] { "speechmap", m.Name });
                        string appConfigsRetStr = _transceiver.command(appConfigs, false);

                        JObject appConfigsRetJObj = JObject.Parse(appConfigsRetStr);
                        // An error reply for any single mode ends the whole load, and the modes
                        // read so far are discarded with the local list.
                        if (appConfigsRetJObj["error"] != null)
                        {
                            throw new ApplicationException(funcName, new GallaviaException(appConfigsRetStr));
                        }
                        else if (appConfigsRetJObj["result"] != null)
                        {
                            // Instruments are keyed by property name. The venting block is
                            // optional, and an instrument without one gets an empty venting list.
                            foreach (JProperty v in appConfigsRetJObj["result"]["instruments"]["data"])
                            {
                                List<IVenting> ventings = new List<IVenting>();

                                if (v.Value["data"]["venting"] != null)
                                {
                                    foreach (JProperty g in v.Value["data"]["venting"]["data"])
                                    {
                                        IVenting venting = new Venting(g.Name, g.Value["title"].ToString());

                                        ventings.Add(venting);
                                    }
                                }

                                IInstrument instrument = new Instrument(v.Name, v.Value["title"].ToString(), ventings);

                                instruments.Add(instrument);
                            }
                            // Levels are optional per stimulus, like venting. A stimulus with no
                            // level block gets an empty level list.
                            foreach (JProperty s in appConfigsRetJObj["result"]["stimuli"]["data"])
                            {
                                List<ILevel> levels = new List<ILevel>();
 
                                if (s.Value["data"]["level"] != null)
                                {
                                    foreach (JProperty l in s.Value["data"]["level"]["data"])
                                    {
                                        ILevel level = new Level(l.Name, l.Value["title"].ToString());

                                        levels.Add(level);
                                    }
                                }
 
                                IStimulus stim = new Stimulus(s.Name, s.Value["title"].ToString(), levels);
                                
                                bool use = true;
                                // The calibrated key is read only when the filter is on. A
                                // stimulus is then kept only if that value prints exactly as 1, so
                                // 0 or any other value drops it.
                                if (showCalibratedSpeechOnly)
                                {
                                    if (s.Value["data"]["calibrated"].ToString() != "1")
                                    {
                                        use = false;
                                    }
                                }
 
                                if (use)
                                {
                                    stimulus.Add(stim);
                                }
                            }

                            // Unlike venting and levels, all three target sub-blocks are read
                            // without a presence check. A target that lacks one of them throws and
                            // ends the whole load.
                            foreach (JProperty t in appConfigsRetJObj["result"]["targets"]["data"])
                            {
                                List<ITransducer> transducers = new List<ITransducer>();
                                List<ILanguageType> languagetypes = new List<ILanguageType>();
                                List<IBinaural> binaurals = new List<IBinaural>();

                                foreach (JProperty h in t.Value["data"]["hltransducer"]["data"])
                                {
                                    ITransducer transducer = new Transducer(h.Name, h.Value["title"].ToString());

                                    transducers.Add(transducer);
                                }
                                foreach (JProperty c in t.Value["data"]["languagetype"]["data"])
                                {
                                    ILanguageType languagetype = new LanguageType(c.Name, c.Value["title"].ToString());

                                    languagetypes.Add(languagetype);
                                }
                                foreach (JProperty b in t.Value["data"]["binaural"]["data"])
                                {
                                    IBinaural binaural = new Binaural(b.Name, b.Value["title"].ToString());

                                    binaurals.Add(binaural);
                                }

                                ITarget target = new Target(t.Name, t.Value["title"].ToString(), transducers, languagetypes, binaurals);

                                targets.Add(target);
                            }

                            // RECD entries are matched by property name. Names other than recdtype
                            // and recdearpiece are ignored.
                            foreach (JProperty p in appConfigsRetJObj["result"]["recd"]["data"])
                            {
                                if (p.Name == "recdtype")
                                {
                                    foreach (JProperty v in p.Value["data"])
                                    {
                                        IRECDType recdType = new RECDType(v.Name, v.Value["title"].ToString());

                                        recdTypes.Add(recdType);
                                    }
                                }
                                if (p.Name == "recdearpiece")
                                {
                                    foreach (JProperty nn in p.Value["data"])
                                    {
                                        IRECDEarpiece recdEarpiece = new RECDEarpiece(nn.Name, nn.Value["title"].ToString());

                                        recdEarpieces.Add(recdEarpiece);
                                    }
                                }
                            }
                        }

                        // The mode is built even if appConfigs returned neither error nor result.
                        // In that case it carries empty lists.
                        IMode mode = new Mode(m.Name, m.Value["title"].ToString(), instruments, stimulus, targets, recdTypes, recdEarpieces);

                        modes.Add(mode);
                    }


                    // Sides and tests come from the first appInfo reply, not from the per-mode
                    // replies.
                    foreach (JProperty s in serverResult["result"]["sides"]["data"])
                    {
                        ISide side = new Side(s.Name, s.Value["title"].ToString());

                        _sides.Add(side);
                    }

                    foreach (JProperty t in serverResult["result"]["tests"]["data"])
                    {
                        ITestNumber testnumber = new TestNumber(t.Name, t.Value["title"].ToString());

                        testnumbers.Add(testnumber);
                    }

                    // The _sides list is passed in here, and later getClient passes it to the
                    // prescriptions it builds.
                    ISpeechmapConfigs speechmapConfigs = new SpeechmapConfigs(modes, _sides, testnumbers);

                    AppConfigs(speechmapConfigs);
                }
            }
            catch (ApplicationException ae)
            {
                // Also catches the ApplicationExceptions thrown above for error replies, which are
                // raised as events unchanged.
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                // ServerException instances keep their type and are passed to onServerException as
                // they are.
                ServerException(se);
            }
            catch (Exception e)
            {
                // Any other exception, such as a failed parse or a missing JSON key that leaves a
                // null token to be indexed, is wrapped with UnknownException, the function name
                // and the command string.
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Sends the mode key and the serialized prescription in one setClient command, then
        /// reports whether the server accepted it.
        /// </summary>
        private void setClient(IMode mode, Prescription prescription)
        {
            string funcName = "Speechmap.setClient";
            // Prescription.generate runs here, before the try block, using the audiogram adapter
            // given to the constructor.
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "setClient", new string[] { "speechmap", mode.key, prescription.generate(_audiogramAdapter) });
            bool retBool = false;

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null && serverResult["result"].ToString() == "1")
                {
                    retBool = true;
                }

                SetClientData(retBool);
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Reads the measured RECD for a side. The reply has one of two shapes: per-ear objects
        /// under result.left and result.right, or one flat set of recdtype, recdearpiece and
        /// recddata for the requested side. In both cases each usable curve becomes an Audiometry
        /// that holds only a RECD, inside an Assessment raised through onGetMeasuredRECD.
        /// </summary>
        private void getRECD(ISide side)
        {
            string funcName = "Speechmap.getMeasuredRECD";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "getRECD", new string[] { side.key });

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    // Starts with no ear filled. The event carries this when the flat shape yields
                    // no usable points or the side key is neither left nor right.
                    Assessment assessment = new Assessment(null, null, null);


                    // Per-ear shape: each ear that is present is read on its own, and an absent
                    // ear stays null.
                    if (serverResult["result"]["left"] != null || serverResult["result"]["right"] != null)
                    {
                        Audiometry leftAudiometry = null;
                        Audiometry rightAudiometry = null;

                        if (serverResult["result"]["left"] != null)
                        {
                            //Left Retreive
                            IRECDType recdType = null;
                            // If several types are listed, the last one wins because each pass
                            // overwrites recdType. The earpiece below follows the same rule.
                            foreach (JProperty rt in serverResult["result"]["left"]["data"]["recd"]["data"]["recdtype"]["data"])
                            {
                                recdType = new RECDType(rt.Name, rt.Value["title"].ToString());
                            }
                            IRECDEarpiece recdEarpiece = null;
                            foreach (JProperty re in serverResult["result"]["left"]["data"]["recd"]["data"]["recdearpiece"]["data"])
                            {
                                recdEarpiece = new RECDEarpiece(re.Name, re.Value["title"].ToString());
                            }
                            // Values are kept as strings in reply order. Point.toPoints pairs them
                            // with the frequencies of the chosen grid.
                            List<string> ls = new List<string>();
                            foreach (JProperty re in serverResult["result"]["left"]["data"]["recd"]["data"]["recddata"]["data"])
                            {
                                ls.Add(re.Value.ToString());
                            }
                            List<IPoint> points = null;
                            if (recdType != null)
                            {
                                // The type key picks the frequency grid. wrecd uses
                                // AudiogramWide.FREQUENCIES_WIDE, and any other key uses the
                                // standard Audiogram.FREQUENCIES.
                                if (recdType.key == "wrecd")
                                {
                                    points = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, ls);
                                }
                                else
                                {
                                    points = Point.toPoints(Audiogram.FREQUENCIES, ls);
                                }
                            }

                            // The ear is kept only if at least one point's dB prints as something
                            // other than an underscore. If every point prints as one, the ear is
                            // left null.
                            bool ignoreRecd = true;

                            foreach (IPoint point in points)
                                if (point.dB.ToString() != "_")
                                    ignoreRecd = false;

                            if (ignoreRecd == false)
                                leftAudiometry = new Audiometry(null, null, null, new RECD(recdType, recdEarpiece, points), null, null, null);
                        }

                        // Right-ear block: the same steps as the left ear, read from the right-ear
                        // keys.
                        if (serverResult["result"]["right"] != null)
                        {
                            //Right retrieve
                            IRECDType recdType = null;
                            // Last listed type wins here too, and it again chooses between the
                            // wide and standard frequency grids below.
                            foreach (JProperty rt in serverResult["result"]["right"]["data"]["recd"]["data"]["recdtype"]["data"])
                            {
                                recdType = new RECDType(rt.Name, rt.Value["title"].ToString());
                            }
                            IRECDEarpiece recdEarpiece = null;
                            foreach (JProperty re in serverResult["result"]["right"]["data"]["recd"]["data"]["recdearpiece"]["data"])
                            {
                                recdEarpiece = new RECDEarpiece(re.Name, re.Value["title"].ToString());
                            }
                            List<string> ls = new List<string>();
                            foreach (JProperty re in serverResult["result"]["right"]["data"]["recd"]["data"]["recddata"]["data"])
                            {
                                ls.Add(re.Value.ToString());
                            }
                            List<IPoint> points = null;
                            if (recdType != null)
                            {
                                if (recdType.key == "wrecd")
                                {
                                    points = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, ls);
                                }
                                else
                                {
                                    points = Point.toPoints(Audiogram.FREQUENCIES, ls);
                                }
                            }

                            // Same all-underscore test as the left ear. An all-empty right curve
                            // leaves rightAudiometry null.
                            bool ignoreRecd = true;

                            foreach (IPoint point in points)
                                if (point.dB.ToString() != "_")
                                    ignoreRecd = false;

                            if (ignoreRecd == false)
                                rightAudiometry = new Audiometry(null, null, null, new RECD(recdType, recdEarpiece, points), null, null, null);
                        }

                        // Replaces the empty assessment. Either ear may be null.
                        assessment = new Assessment(null, leftAudiometry, rightAudiometry);
                    }
                    else
                    {
                        // Flat shape: the same keys sit directly under result, and the requested
                        // side decides which ear they fill.
                        IRECDType recdType = null;
                        foreach (JProperty rt in serverResult["result"]["recdtype"]["data"])
                        {
                            recdType = new RECDType(rt.Name, rt.Value["title"].ToString());
                        }
                        IRECDEarpiece recdEarpiece = null;
                        foreach (JProperty re in serverResult["result"]["recdearpiece"]["data"])
                        {
                            recdEarpiece = new RECDEarpiece(re.Name, re.Value["title"].ToString());
                        }
                        List<string> ls = new List<string>();
                        foreach (JProperty re in serverResult["result"]["recddata"]["data"])
                        {
                            ls.Add(re.Value.ToString());
                        }
                        List<IPoint> points = null;
                        if (recdType != null)
                        {
                            if (recdType.key == "wrecd")
                            {
                                points = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, ls);
                            }
                            else
                            {
                                points = Point.toPoints(Audiogram.FREQUENCIES, ls);
                            }
                        }

                        // An all-underscore curve here leaves the empty assessment from above.
                        bool ignoreRecd = true;

                        foreach (IPoint point in points)
                            if (point.dB.ToString() != "_")
                                ignoreRecd = false;

                        if (ignoreRecd == false)
                        {
                            Audiometry audiometry = new Audiometry(null, null, null, new RECD(recdType, recdEarpiece, points), null, null, null);

                            // A side key other than left or right, such as the both-ears key that
                            // setTest uses, also leaves the empty assessment in place.
                            if (side.key == "left")
                            {
                                assessment = new Assessment(null, audiometry, null);
                            }
                            else if (side.key == "right")
                            {
                                assessment = new Assessment(null, null, audiometry);
                            }
                        }
                    }

                    // Raised only inside the result branch, so a reply with neither key raises
                    // nothing.
                    GetMeasuredRECD(assessment);
                }
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Reads the current client back from the server and rebuilds a Prescription: age, the
        /// selected target with its transducer, language type and binaural choice, both ears'
        /// audiometric curves and RECD, and each ear's instrument and venting. Both ears are read
        /// without presence checks, so a reply that lacks either ear's keys ends in an
        /// UnknownException event. The prescription is raised through onGetClientData, as null when
        /// the reply has no result.
        /// </summary>
        public void getClient()
        {
            string funcName = "Speechmap.getClientData";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "getClient", null);
            Prescription prescription = null;

            try
            {
                string msg = _transceiver.command(serverFunc, false);
                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    // values is recreated before every curve below, so no curve shares entries
                    // with another.
                    List<string> values = new List<string>();

                    Assessment.Age age = null;

                    // The age arrives as a property name and is read as months. A name that does
                    // not parse gives 0 months, and when several entries are listed the last one
                    // wins.
                    foreach (JProperty a in serverResult["result"]["age"]["data"])
                    {
                        int ageInt = 0;
                        int.TryParse(a.Name.ToString(), out ageInt);
                        age = Assessment.Age.Months(ageInt);
                    }

                    ITarget target = null;
                    ITransducer transducer = null;
                    ILanguageType langType = null;
                    IBinaural binaural = null;

                    // transducer, langType and binaural are declared outside this loop. With
                    // several targets, they and target all come from the last one, and each list
                    // passed to Target holds that single value.
                    foreach (JProperty t in serverResult["result"]["targets"]["data"])
                    {
                        foreach (JProperty h in t.Value["data"]["hltransducer"]["data"])
                        {
                            transducer = new Transducer(h.Name, h.Value["title"].ToString());
                        }
                        foreach (JProperty c in t.Value["data"]["languagetype"]["data"])
                        {
                            langType = new LanguageType(c.Name, c.Value["title"].ToString());
                        }
                        foreach (JProperty b in t.Value["data"]["binaural"]["data"])
                        {
                            binaural = new Binaural(b.Name, b.Value["title"].ToString());
                        }

                        target = new Target(t.Name, t.Value["title"].ToString(), new List<ITransducer> { transducer }, new List<ILanguageType> { langType }, new List<IBinaural> { binaural });
                    }

                    values = new List<string>();
                    // Each curve follows the same pattern: collect one data block's values as
                    // strings in reply order, then convert them with Audiogram.fromLevelStrings.
                    foreach (JProperty hl in serverResult["result"]["left"]["data"]["hl"]["data"])
                    {
                        values.Add(hl.Value.ToString());
                    }
                    ICurve hlLeftThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty bc in serverResult["result"]["left"]["data"]["bc"]["data"])
                    {
                        values.Add(bc.Value.ToString());
                    }
                    ICurve bcLeftThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty ucl in serverResult["result"]["left"]["data"]["ucl"]["data"])
                    {
                        values.Add(ucl.Value.ToString());
                    }
                    ICurve uclLeftThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty splThreshold in serverResult["result"]["left"]["data"]["splthreshold"]["data"])
                    {
                        values.Add(splThreshold.Value.ToString());
                    }
                    ICurve splThresholdLeftThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty splUCL in serverResult["result"]["left"]["data"]["splucl"]["data"])
                    {
                        values.Add(splUCL.Value.ToString());
                    }
                    ICurve splUCLLeftThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty nhlehl in serverResult["result"]["left"]["data"]["nhlehl"]["data"])
                    {
                        values.Add(nhlehl.Value.ToString());
                    }
                    ICurve nHlehlLeftThresholds = Audiogram.fromLevelStrings(values);

                    // The left RECD uses the same last-wins and grid-by-type rules as getRECD but
                    // skips the all-underscore test, so the RECD is built even when every point is
                    // empty.
                    IRECDType recdTypeLeft = null;
                    foreach (JProperty rt in serverResult["result"]["left"]["data"]["recd"]["data"]["recdtype"]["data"])
                    {
                        recdTypeLeft = new RECDType(rt.Name, rt.Value["title"].ToString());
                    }
                    IRECDEarpiece recdEarpieceLeft = null;
                    foreach (JProperty re in serverResult["result"]["left"]["data"]["recd"]["data"]["recdearpiece"]["data"])
                    {
                        recdEarpieceLeft = new RECDEarpiece(re.Name, re.Value["title"].ToString());
                    }
                    values = new List<string>();
                    foreach (JProperty re in serverResult["result"]["left"]["data"]["recd"]["data"]["recddata"]["data"])
                    {
                        values.Add(re.Value.ToString());
                    }
                    // Stays null when no recdtype entry is listed. The RECD is then built with
                    // null points.
                    List<IPoint> recdPointsLeft = null;
                    if (recdTypeLeft != null)
                    {
                        if (recdTypeLeft.key == "wrecd")
                        {
                            recdPointsLeft = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, values);
                        }
                        else
                        {
                            recdPointsLeft = Point.toPoints(Audiogram.FREQUENCIES, values);
                        }
                    }

                    Instrument instrument = null;
                    IVenting venting = null;

                    // Instrument and venting keep the last listed entry, like the target. Here the
                    // venting block is read without a presence check.
                    foreach (JProperty l in serverResult["result"]["left"]["data"]["instrument"]["data"])
                    {
                        foreach (JProperty v in l.Value["data"]["venting"]["data"])
                        {
                            venting = new Venting(v.Name, v.Value["title"].ToString());
                        }

                        instrument = new Instrument(l.Name, l.Value["title"].ToString(), new List<IVenting> { venting });
                    }

                    // Curves are passed in this order: hl, bc, ucl, the RECD, nhlehl, SPL
                    // threshold, SPL ucl.
                    Audiometry audiometryLeft = Assessment.Audiometry(hlLeftThresholds,
                                                                                                    bcLeftThresholds,
                                                                                                    uclLeftThresholds,
                                                                                                    new RECD(recdTypeLeft, recdEarpieceLeft, recdPointsLeft),
                                                                                                     nHlehlLeftThresholds,
                                                                                                    splThresholdLeftThresholds,
                                                                                                    splUCLLeftThresholds);

                    // Right ear: the same sequence as the left, read from the right-ear keys.
                    values = new List<string>();
                    foreach (JProperty hl in serverResult["result"]["right"]["data"]["hl"]["data"])
                    {
                        values.Add(hl.Value.ToString());
                    }
                    ICurve hlRightThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty bc in serverResult["result"]["right"]["data"]["bc"]["data"])
                    {
                        values.Add(bc.Value.ToString());
                    }
                    ICurve bcRightThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty ucl in serverResult["result"]["right"]["data"]["ucl"]["data"])
                    {
                        values.Add(ucl.Value.ToString());
                    }
                    ICurve uclRightThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty splThreshold in serverResult["result"]["right"]["data"]["splthreshold"]["data"])
                    {
                        values.Add(splThreshold.Value.ToString());
                    }
                    ICurve splThresholdRightThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty splUCL in serverResult["result"]["right"]["data"]["splucl"]["data"])
                    {
                        values.Add(splUCL.Value.ToString());
                    }
                    ICurve splUCLRightThresholds = Audiogram.fromLevelStrings(values);

                    values = new List<string>();
                    foreach (JProperty nhlehl in serverResult["result"]["right"]["data"]["nhlehl"]["data"])
                    {
                        values.Add(nhlehl.Value.ToString());
                    }
                    ICurve nHlehlRightThresholds = Audiogram.fromLevelStrings(values);

                    // Right RECD follows the left's rules: the last type wins and wrecd picks the
                    // wide grid.
                    IRECDType recdTypeRight = null;
                    foreach (JProperty rt in serverResult["result"]["right"]["data"]["recd"]["data"]["recdtype"]["data"])
                    {
                        recdTypeRight = new RECDType(rt.Name, rt.Value["title"].ToString());
                    }
                    IRECDEarpiece recdEarpieceRight = null;
                    foreach (JProperty re in serverResult["result"]["right"]["data"]["recd"]["data"]["recdearpiece"]["data"])
                    {
                        recdEarpieceRight = new RECDEarpiece(re.Name, re.Value["title"].ToString());
                    }
                    values = new List<string>();
                    foreach (JProperty re in serverResult["result"]["right"]["data"]["recd"]["data"]["recddata"]["data"])
                    {
                        values.Add(re.Value.ToString());
                    }
                    List<IPoint> recdPointsRight = null;
                    if (recdTypeRight != null)
                    {
                        if (recdTypeRight.key == "wrecd")
                        {
                            recdPointsRight = Point.toPoints(AudiogramWide.FREQUENCIES_WIDE, values);
                        }
                        else
                        {
                            recdPointsRight = Point.toPoints(Audiogram.FREQUENCIES, values);
                        }
                    }

                    Instrument instrumentRight = null;
                    IVenting ventingRight = null;

                    foreach (JProperty l in serverResult["result"]["right"]["data"]["instrument"]["data"])
                    {
                        foreach (JProperty v in l.Value["data"]["venting"]["data"])
                        {
                            ventingRight = new Venting(v.Name, v.Value["title"].ToString());
                        }

                        instrumentRight = new Instrument(l.Name, l.Value["title"].ToString(), new List<IVenting> { ventingRight });
                    }

                    Audiometry audiometryRight = Assessment.Audiometry(hlRightThresholds,
                                                                                                    bcRightThresholds,
                                                                                                    uclRightThresholds,
                                                                                                    new RECD(recdTypeRight, recdEarpieceRight, recdPointsRight),
                                                                                                     nHlehlRightThresholds,
                                                                                                    splThresholdRightThresholds,
                                                                                                    splUCLRightThresholds);

                    // Transducer and binaural come from the target section and are shared by both
                    // ears, while instrument and venting are per ear.
                    Fitting fitting = new Fitting(transducer, instrument, venting, instrumentRight, ventingRight, binaural);

                    // Prescription.Assessment combines the age with both ears' audiometry.
                    Assessment assessment = Prescription.Assessment(age, audiometryLeft, audiometryRight);

                    // langType is passed both inside the target and on its own, together with the
                    // side list from the last configuration load.
                    prescription = new Prescription(target, langType, fitting, assessment, _sides);
                }

                // This call sits outside the result branch, so a reply with neither error nor
                // result still raises the event, with prescription null.
                GetClientData(prescription);

            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Asks for a screen image of one mode and side. The result is a base64 string that is
        /// decoded into a Bitmap.
        /// </summary>
        private void getScreen(IMode mode, ISide side)
        {
            string funcName = "Speechmap.getScreenCapture";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "getScreen", new string[] { "speechmap", mode.key, side.key });
            Image image = null;

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    // Text that is not valid base64 makes FromBase64String throw, and the general
                    // catch reports that.
                    byte[] bytes = System.Convert.FromBase64String(serverResult["result"].ToString());

                    //This bit provides the stream from converted data to produce the image instead of saving it
                    using (MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length))
                    {
                        //This part produces the image, the second boolean value, true, is if you want to verify 
                        //the data stream.
                        using (Image decoded = Image.FromStream(ms, true))
                            image = new Bitmap(decoded);
                    }
                }

                // Raised with null when the reply has no result.
                ScreenCapture(image);

            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Fetches finished results for a mode, side and test number. Target curves use the
        /// audiogram grid through Audiogram.fromLevelStrings. The ltass response and the
        /// percentile30 and percentile99 curves go through Octave12th.fromLevelStrings. As in
        /// getRECD, the reply is either split by ear or flat for the requested side, and the result
        /// goes out through onMeasurementResults.
        /// </summary>
        private void getTest(IMode mode, ISide side, ITestNumber testnumber)
        {
            string funcName = "Speechmap.getTestResults";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "getTest", new string[] { "speechmap", mode.key, side.key, testnumber.key });

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    List<string> values = null;

                    // Twelve arguments, six per ear with left first: target, response,
                    // percentile30, percentile99, aided SII, unaided SII. All null means no side
                    // was filled.
                    MeasurementResults results = new MeasurementResults(null, null, null, null, null, null, null, null, null, null, null, null);

                    // Per-ear keys here sit directly under the ear, for example
                    // result.left.targets, without the data level that getRECD and calcTargets
                    // use.
                    if (serverResult["result"]["left"] != null || serverResult["result"]["right"] != null)
                    {
                        //defaults
                        ICurve leftTargetCurve = null;
                        ICurve leftResponseCurve = null;
                        ICurve leftPercentile30Curve = null;
                        ICurve leftPercentile99Curve = null;
                        double? leftAidedSII = null;
                        double? leftUnaidedSII = null;
                        ICurve rightTargetCurve = null;
                        ICurve rightResponseCurve = null;
                        ICurve rightPercentile30Curve = null;
                        ICurve rightPercentile99Curve = null;
                        double? rightAidedSII = null;
                        double? rightUnaidedSII = null;

                        if (serverResult["result"]["left"] != null)
                        {
                            //target  values
                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["left"]["targets"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            leftTargetCurve = Audiogram.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["left"]["ltass"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            leftResponseCurve = Octave12th.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["left"]["percentile30"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            leftPercentile30Curve = Octave12th.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["left"]["percentile99"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            leftPercentile99Curve = Octave12th.fromLevelStrings(values);

                            // The -1 start value together with the >= 0 test makes a missing or
                            // unparsable SII come out as null. TryParse writes 0 on failure, so aidedValue
                            // is set back to -1 and a bad string also gives null.
                            double aidedValue = -1;

                            if (!double.TryParse(serverResult["result"]["left"]["aidedsii"]["data"].ToString(), System.Globalization.NumberStyles.Any, culture, out aidedValue))
                                aidedValue = -1;

                            if (aidedValue >= 0)
                                leftAidedSII = aidedValue;

                            // Unaided SII follows the same rule. Only values of 0 or more are
                            // kept, so a reply of -0.5 also gives null.
                            double unaidedValue = -1;

                            if (!double.TryParse(serverResult["result"]["left"]["unaidedsii"]["data"].ToString(), System.Globalization.NumberStyles.Any, culture, out unaidedValue))
                                unaidedValue = -1;

                            if (unaidedValue >= 0)
                                leftUnaidedSII = unaidedValue;
                        }

                        // The right ear mirrors the left. The ears are read independently, so
                        // either may be absent.
                        if (serverResult["result"]["right"] != null)
                        {
                            //target  values
                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["right"]["targets"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            rightTargetCurve = Audiogram.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["right"]["ltass"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            rightResponseCurve = Octave12th.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["right"]["percentile30"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            rightPercentile30Curve = Octave12th.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["right"]["percentile99"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            rightPercentile99Curve = Octave12th.fromLevelStrings(values);

                            // Same sentinel handling as the left ear: a value that fails to parse
                            // or is below 0 leaves the SII null.
                            double aidedValue = -1;

                            if (!double.TryParse(serverResult["result"]["right"]["aidedsii"]["data"].ToString(), System.Globalization.NumberStyles.Any, culture, out aidedValue))
                                aidedValue = -1;

                            if (aidedValue >= 0)
                                rightAidedSII = aidedValue;

                            double unaidedValue = -1;

                            if (!double.TryParse(serverResult["result"]["right"]["unaidedsii"]["data"].ToString(), System.Globalization.NumberStyles.Any, culture, out unaidedValue))
                                unaidedValue = -1;

                            if (unaidedValue >= 0)
                                rightUnaidedSII = unaidedValue;
                        }

                        results = new MeasurementResults(leftTargetCurve, leftResponseCurve, leftPercentile30Curve, leftPercentile99Curve, leftAidedSII, leftUnaidedSII, rightTargetCurve, rightResponseCurve, rightPercentile30Curve, rightPercentile99Curve, rightAidedSII, rightUnaidedSII);
                    }
                    else
                    {
                        //defaults
                        ICurve targetCurve = null;
                        ICurve responseCurve = null;
                        ICurve percentile30Curve = null;
                        ICurve percentile99Curve = null;
                        double? aidedSII = null;
                        double? unaidedSII = null;
 
                        //target  values
                        values = new List<string>();
                        // Flat shape: parsing is identical, and the requested side then picks
                        // which half of the results is filled.
                        foreach (JProperty t in serverResult["result"]["targets"]["data"])
                        {
                            values.Add(t.Value.ToString());
                        }
                        targetCurve = Audiogram.fromLevelStrings(values);

                        values = new List<string>();
                        foreach (JProperty t in serverResult["result"]["ltass"]["data"])
                        {
                            values.Add(t.Value.ToString());
                        }
                        responseCurve = Octave12th.fromLevelStrings(values);

                        values = new List<string>();
                        foreach (JProperty t in serverResult["result"]["percentile30"]["data"])
                        {
                            values.Add(t.Value.ToString());
                        }
                        percentile30Curve = Octave12th.fromLevelStrings(values);

                        values = new List<string>();
                        foreach (JProperty t in serverResult["result"]["percentile99"]["data"])
                        {
                            values.Add(t.Value.ToString());
                        }
                        percentile99Curve = Octave12th.fromLevelStrings(values);

                        double aidedValue = -1;

                        if (!double.TryParse(serverResult["result"]["aidedsii"]["data"].ToString(), System.Globalization.NumberStyles.Any, culture, out aidedValue))
                            aidedValue = -1;

                        if (aidedValue >= 0)
                            aidedSII = aidedValue;

                        double unaidedValue = -1;

                        if (!double.TryParse(serverResult["result"]["unaidedsii"]["data"].ToString(), System.Globalization.NumberStyles.Any, culture, out unaidedValue))
                            unaidedValue = -1;

                        if (unaidedValue >= 0)
                            unaidedSII = unaidedValue;

                        // Any other side key leaves the all-null results from above.
                        if (side.key == "left")
                        {
                            results = new MeasurementResults(targetCurve, responseCurve, percentile30Curve, percentile99Curve, aidedSII, unaidedSII, null, null, null, null, null, null);
                        }
                        else if (side.key == "right")
                        {
                            results = new MeasurementResults(null, null, null, null, null, null, targetCurve, responseCurve, percentile30Curve, percentile99Curve, aidedSII, unaidedSII);
                        }
                    }

                    // Also reached from getMeasurementProgress, so this event fires both for a
                    // direct request and at the end of a measurement.
                    MeasurementResults(results);
                }
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Sends mode and side without the module name, then raises onCalibrated with true only for
        /// a result of exactly 1.
        /// </summary>
        private void calibrated(IMode mode, ISide side)
        {
            string funcName = "Speechmap.isCalibrated";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "calibrated", new string[] { mode.key, side.key });
            bool retVal = false;

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null && serverResult["result"].ToString() == "1")
                {
                    retVal = true;
                }

                Calibrated(retVal);

            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Reads whether the fixed equalization is in place. An object result is read per key
        /// (left, right, binaural), each true only when it prints as 1. A scalar result applies to
        /// the requested side only. setTest also uses the return value, passing ReportEvent false
        /// so that onEqualized is not raised.
        /// </summary>
        private EqualizedResults equalized(bool ReportEvent, IMode mode, ISide side)
        {
            string funcName = "Speechmap.isEqualized";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "equalized", new string[] { mode.key, side.key });
            // Returned when the request fails or the reply has no result. A failure still raises
            // an exception event first, even when ReportEvent is false.
            EqualizedResults retEqualizedResults = new EqualizedResults(false, false, false);

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    // HasValues tells an object result apart from a plain value. For example,
                    // {"left":"1","right":"0"} gives left true, right false and binaural false.
                    if (serverResult["result"].HasValues)
                    {
                        bool isLeftEqualized = false;
                        bool isRightEqualized = false;
                        bool isBinauralEqualized = false;

                        if (serverResult["result"]["left"] != null && serverResult["result"]["left"].ToString() == "1")
                        {
                            isLeftEqualized = true;
                        }

                        if (serverResult["result"]["right"] != null && serverResult["result"]["right"].ToString() == "1")
                        {
                            isRightEqualized = true;
                        }

                        if (serverResult["result"]["binaural"] != null && serverResult["result"]["binaural"].ToString() == "1")
                        {
                            isBinauralEqualized = true;
                        }

                        retEqualizedResults = new EqualizedResults(isLeftEqualized, isRightEqualized, isBinauralEqualized);
                    }
                    else
                    {
                        // Scalar result: side left with value 1 gives (true, false, false), and a
                        // side key other than left or right leaves all three false.
                        bool isEqualized = false;

                        if (serverResult["result"].ToString() == "1")
                        {
                            isEqualized = true;
                        }

                        if (side.key == "left")
                        {
                            retEqualizedResults = new EqualizedResults(isEqualized, false, false);
                        }
                        else if (side.key == "right")
                        {
                            retEqualizedResults = new EqualizedResults(false, isEqualized, false);
                        }
                    }

                    // Only isEqualized passes true. setTest's internal check does not raise
                    // onEqualized.
                    if (ReportEvent)
                        Equalized(retEqualizedResults);
                }

            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }

            return retEqualizedResults;
        }

        /// <summary>
        /// Asks the server to compute targets for a stimulus, level and side, and returns only
        /// target curves. Unlike getTest, a missing targets block is tolerated: fromLevelStrings
        /// then gets an empty list.
        /// </summary>
        private void calcTargets(IStimulus stimulus, ILevel level, ISide side)
        {
            string funcName = "Speechmap.calculateTargets";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "calcTargets", new string[] { stimulus.key, level.key, side.key });
            List<string> values = new List<string>();

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    MeasurementResults retResults = new MeasurementResults(null, null, null, null, null, null, null, null, null, null, null, null);

                    // If only one ear is present, the missing ear is skipped like a missing
                    // targets list.
                    if (serverResult["result"]["left"] != null || serverResult["result"]["right"] != null)
                    {
                        ICurve leftTargetCurve = null;
                        ICurve rightTargetCurve = null;

                        // Here the targets sit one level deeper, under result.left.data.targets,
                        // unlike getTest. values is recreated before each ear.
                        values = new List<string>();
                        if (serverResult["result"]["left"] != null && serverResult["result"]["left"]["data"]["targets"] != null)
                        {
                            foreach (JProperty t in serverResult["result"]["left"]["data"]["targets"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                        }
                        leftTargetCurve = Audiogram.fromLevelStrings(values);

                        values = new List<string>();
                        if (serverResult["result"]["right"] != null && serverResult["result"]["right"]["data"]["targets"] != null)
                        {
                            foreach (JProperty t in serverResult["result"]["right"]["data"]["targets"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                        }
                        rightTargetCurve = Audiogram.fromLevelStrings(values);


                        retResults = new MeasurementResults(leftTargetCurve, null, null, null, null, null, rightTargetCurve, null, null, null, null, null);
                    }
                    else
                    {
                        // Flat shape reuses the list created at the top of the method. A missing
                        // targets block leaves it empty.
                        if (serverResult["result"]["targets"] != null)
                        {
                            foreach (JProperty t in serverResult["result"]["targets"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                        }

                        // Any side key other than left or right leaves every curve null.
                        if (side.key == "left")
                        {
                            retResults = new MeasurementResults(Audiogram.fromLevelStrings(values), null, null, null, null, null, null, null, null, null, null, null);
                        }
                        else if (side.key == "right")
                        {
                            retResults = new MeasurementResults(null, null, null, null, null, null, Audiogram.fromLevelStrings(values), null, null, null, null, null);
                        }
                    }

                    CalculateTargets(retResults);
                }
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Runs one measurement synchronously on the worker thread. It first equalizes with the
        /// hearing instruments muted if requested, sends the setTest command, polls status until
        /// the server stops reporting busy, and calls getTest when reportResults is true. In rem
        /// mode, an invalid binaural equalization error makes it measure each ear in turn through
        /// recursive calls, then poll and report for the original side. A cancel found at any check
        /// ends the method without an event.
        /// </summary>
        private void setTest(bool equalize, bool reportResults, IMode mode, ISide side, ITestNumber testnumber, IStimulus stimulus, ILevel level, double? duration, MuteHearingInstrument muteHearingInstrument = null, UnmuteHearingInstrument unmuteHearingInstrument = null, bool binauralAssistedEQ = false)
        {
            string funcName = "Speechmap.setMeasurementTest";
            // duration is a nullable double. A null value becomes an empty argument, and any other
            // value is formatted with the current thread culture.
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "setTest", new string[] { "speechmap", mode.key, side.key, testnumber.key, stimulus.key, level.key, duration.ToString() });

            // Cleared before anything else, so a cancel left over from an earlier measurement does
            // not stop this one. A cancel that arrives after this line is honoured at the next
            // check.
            _Cancel_Measurement = false;

            try
            {
                if (equalize)
                {
                    // Mute the hearing instruments during equalization,
                    // unless we are equalizing to the SRM coupler.
                    bool muteAccelerated = false;
                    // Both callbacks must be given. With only one of them, the instruments are
                    // neither muted nor unmuted.
                    if (muteHearingInstrument != null && unmuteHearingInstrument != null && mode.key != "srem")
                    {
                        muteAccelerated = true;
                    }
                  
                    if (muteAccelerated)
                        muteHearingInstrument(new Equalizer());

                    try
                    {
                        // This throws, instead of raising an event, when it fails. A failure here
                        // still runs the unmute below before going to the catch blocks.
                        setEqualize(mode, side, false);

                        if (!_Cancel_Measurement)
                        {
                            // Reads the equalization state without raising onEqualized. If this
                            // request fails, it raises an exception event and returns all false,
                            // which the test below treats as a binaural failure.
                            EqualizedResults res = equalized(false, mode, side);

                            //If we are in REM mode with binaural sound field assist enabled, and equalization to both ears fails, try again with binaural sound field assist
                            if ((mode.key == "rem" && side.key == "both") && binauralAssistedEQ && !res.binaural && !_Cancel_Measurement)
                            {
                                // setEqualize clears the assist-cancel flag first.
                                // cancelBinauralSoundFieldAssist during this pass therefore stops
                                // only its polling, not the test command that follows.
                                setEqualize(mode, side, binauralAssistedEQ);
                            }
                        }
                    }
                    finally
                    {
                        if (muteAccelerated)
                            unmuteHearingInstrument(new Equalizer());
                    }
                }

                // A cancel during equalization ends the method here, before the test command is
                // sent. No event is raised for it.
                if (_Cancel_Measurement)
                    return;

                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    // Built but not thrown yet, so its Error value can be checked to choose the
                    // per-ear fallback.
                    ApplicationException ae = new ApplicationException(funcName, new GallaviaException(msg));

                    // Binaural soundfield assist failed EQ
                    // Measure each ear individually
                    if (ae.Error == ErrorEnum.InvalidBinauralEqualization && mode.key == "rem")
                    {
                        bool shouldEQ = false;
                        bool shouldReportresults = false;

                        if (_Cancel_Measurement)
                        {
                            return;
                        }

                        // Each recursive call clears the cancel flag on entry, skips equalization
                        // and result reporting, sends its own test command and polls until the
                        // server stops being busy.
                        setTest(shouldEQ, shouldReportresults, mode, new Side("left", "Left"), testnumber, stimulus, level, duration, muteHearingInstrument, unmuteHearingInstrument, binauralAssistedEQ);

                        if (_Cancel_Measurement)
                        {
                            return;
                        }

                        setTest(shouldEQ, shouldReportresults, mode, new Side("right", "Right"), testnumber, stimulus, level, duration, muteHearingInstrument, unmuteHearingInstrument, binauralAssistedEQ);

                        if (_Cancel_Measurement)
                        {
                            return;
                        }

                        // After both ears, polls again with the original side, then fetches and
                        // reports results for it if reportResults is set.
                        getMeasurementProgress(mode, side, testnumber, reportResults);
                    }
                    else
                    {
                        // Other errors go to the ApplicationException catch below and out through
                        // onApplicationException.
                        throw ae;
                    }
                }
                else if (serverResult["result"] != null && serverResult["result"].ToString() == "1")
                {
                    // Checked again because a cancel may have arrived while the test command was
                    // in flight.
                    if (_Cancel_Measurement)
                    {
                        return;
                    }

                    getMeasurementProgress(mode, side, testnumber, reportResults);
                }

                
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Sets the assist-cancel flag before sending the server's cancel command, so the
        /// equalization poll loop stops at its next check even if the command fails. A reply
        /// without error raises nothing.
        /// </summary>
        private void cancelBinauralSoundFieldAssistTool()
        {
            string funcName = "Speechmap.cancelBinauralSoundFieldAssist";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "cancel", null);
            _Cancel_BinauralSoundFieldAssist = true;

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Sets _Cancel_Measurement before contacting the server, then sends cancel and raises
        /// onCancelTest with true only for a result of 1. setTest and the equalization loop check
        /// the flag. The measurement poll loop keeps running until the server leaves the busy
        /// state, and then skips the results.
        /// </summary>
        private void cancel()
        {
            string funcName = "Speechmap.cancelTest";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "cancel", null);
            bool retBool = false;
            _Cancel_Measurement = true;

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null && serverResult["result"].ToString() == "1")
                {
                    retBool = true;
                }

                CancelTest(retBool);

            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        private void sendError(ErrorEnum error)
        {
            string funcName = "Speechmap.sendErrorCode";
            // The code string from ExceptionHelper is the only argument of the sendError command.
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "sendError", new string[] { ExceptionHelper.getErrorCodeFromEnum(error) });

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else
                {
                    //no result this is a fire and forget method
                    ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, msg));
                }
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
            catch (Exception e)
            {
                ApplicationException(new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e));
            }
        }

        /// <summary>
        /// Returns the status of the speechmap measurements or equalizations 
        /// </summary>
        private bool getStatus(ISide side)
        {
            // Makes one status request and tells the caller whether to poll again: true only while
            // the server reports id measure or equalize with status busy. During a measurement it
            // also raises onMeasurementProgress with the partial curves and progress. Unlike the
            // request methods, it throws instead of raising events and leaves reporting to its
            // callers.
            string funcName = "Speechmap.status";
            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "status", null);
            bool keepPolling = false;

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    string status = null;
                    string id = null;

                    // Both status and id must be present. A reply without them throws and leaves
                    // as an UnknownException.
                    status = serverResult["result"]["status"].ToString();
                    id = serverResult["result"]["id"].ToString();

                    // Any other pair, such as a non-busy status, returns false and ends the
                    // caller's loop without a progress event.
                    if (id == "measure" && status == "busy")
                    {
                        keepPolling = true;

                        List<string> values = null;

                        MeasurementProgress results = new MeasurementProgress(null, null, null, null, null, null, null);

                        int progress = 0;

                        //always whole number, for some reason sending the progress as a decimal     
                        double dProgress = -1;
                        // TryParse writes 0 when it fails, which passes the > -1 test, so an
                        // unparsable progress reads as 0. A value of 57.6 becomes 58, and because
                        // Math.Round rounds halves to even, 42.5 becomes 42.
                        double.TryParse(serverResult["result"]["data"]["progress"].ToString(), System.Globalization.NumberStyles.Any, culture, out dProgress);
                        if (dProgress > -1)
                            progress = (int)System.Math.Round(dProgress);

                        // Same two shapes as getTest, but the per-ear curves sit under
                        // result.data.left and result.data.right, and no target or SII is
                        // included.
                        if (serverResult["result"]["data"]["left"] != null || serverResult["result"]["data"]["right"] != null)
                        {
                            ICurve leftResponseCurve = null;
                            ICurve leftPercentile30Curve = null;
                            ICurve leftPercentile99Curve = null;
                            ICurve rightResponseCurve = null;
                            ICurve rightPercentile30Curve = null;
                            ICurve rightPercentile99Curve = null;

                            if (serverResult["result"]["data"]["left"] != null)
                            {
                                //target / status / progress ltass / 30th / 99th values  
                                values = new List<string>();
                                foreach (JProperty t in serverResult["result"]["data"]["left"]["ltass"]["data"])
                                {
                                    values.Add(t.Value.ToString());
                                }
                                leftResponseCurve = Octave12th.fromLevelStrings(values);

                                values = new List<string>();
                                foreach (JProperty t in serverResult["result"]["data"]["left"]["percentile30"]["data"])
                                {
                                    values.Add(t.Value.ToString());
                                }
                                leftPercentile30Curve = Octave12th.fromLevelStrings(values);

                                values = new List<string>();
                                foreach (JProperty t in serverResult["result"]["data"]["left"]["percentile99"]["data"])
                                {
                                    values.Add(t.Value.ToString());
                                }
                                leftPercentile99Curve = Octave12th.fromLevelStrings(values);
                            }

                            if (serverResult["result"]["data"]["right"] != null)
                            {
                                //target / status / progress ltass / 30th / 99th values  
                                values = new List<string>();
                                foreach (JProperty t in serverResult["result"]["data"]["right"]["ltass"]["data"])
                                {
                                    values.Add(t.Value.ToString());
                                }
                                rightResponseCurve = Octave12th.fromLevelStrings(values);

                                values = new List<string>();
                                foreach (JProperty t in serverResult["result"]["data"]["right"]["percentile30"]["data"])
                                {
                                    values.Add(t.Value.ToString());
                                }
                                rightPercentile30Curve = Octave12th.fromLevelStrings(values);

                                values = new List<string>();
                                foreach (JProperty t in serverResult["result"]["data"]["right"]["percentile99"]["data"])
                                {
                                    values.Add(t.Value.ToString());
                                }
                                rightPercentile99Curve = Octave12th.fromLevelStrings(values);
                            }

                            results = new MeasurementProgress(leftResponseCurve,
                                                                                         leftPercentile30Curve,
                                                                                         leftPercentile99Curve,
                                                                                         rightResponseCurve,
                                                                                         rightPercentile30Curve,
                                                                                         rightPercentile99Curve,
                                                                                         progress);
                        }
                        else
                        {
                            ICurve responseCurve = null;
                            ICurve percentile30Curve = null;
                            ICurve percentile99Curve = null;

                            //target / status / progress ltass / 30th / 99th values  
                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["data"]["ltass"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            responseCurve = Octave12th.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["data"]["percentile30"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            percentile30Curve = Octave12th.fromLevelStrings(values);

                            values = new List<string>();
                            foreach (JProperty t in serverResult["result"]["data"]["percentile99"]["data"])
                            {
                                values.Add(t.Value.ToString());
                            }
                            percentile99Curve = Octave12th.fromLevelStrings(values);

                            // For a side key other than left or right, the event carries the
                            // all-null object from above, with no curves and no progress value.
                            if (side.key == "left")
                            {
                                results = new MeasurementProgress(responseCurve, percentile30Curve, percentile99Curve, null, null, null, progress);
                            }
                            else if (side.key == "right")
                            {
                                results = new MeasurementProgress(null, null, null, responseCurve, percentile30Curve, percentile99Curve, progress);
                            }
                        }

                        MeasurementProgress(results);
                    }
                    else if (id == "equalize" && status == "busy")
                    {
                        keepPolling = true;
                    }
                }

                return keepPolling;
            }
            catch (ApplicationException ae)
            {
                // Rethrown so the poll loop's caller decides how to report it:
                // getMeasurementProgress raises an event, and the equalization path passes it up
                // to setTest.
                throw ae;
            }
            catch (ServerException se)
            {
                throw se;
            }
            catch (Exception e)
            {
                // Unknown errors are wrapped with the status command text before leaving.
                throw new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e);
            }
        }

        /// <summary>
        /// Starts one equalization and waits for it through getEqualizeProgress. Errors are thrown,
        /// not raised, and reach setTest's catch blocks after its unmute step has run.
        /// </summary>
        private void setEqualize(IMode mode, ISide side, bool assisted)
        {
            string funcName = "Speechmap.equalize";
            // Cleared on entry, so an assist cancel from an earlier equalization does not end this
            // one's polling at once.
            _Cancel_BinauralSoundFieldAssist = false;

            string serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "equalize", new string[] { mode.key, side.key, assisted.ToString() });
            // Servers at 3.1 or below take only mode and side. Newer ones also get the assisted
            // flag as bool text, True or False.
            if (_ServerVersion.Major <= 3 && _ServerVersion.Minor <= 1)
                serverFunc = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "equalize", new string[] { mode.key, side.key });

            try
            {
                string msg = _transceiver.command(serverFunc, false);

                JObject serverResult = JObject.Parse(msg);

                // This event will get triggered with false at the end of this function
                if (assisted)
                    BinauralSoundFieldAssist(true);

                if (serverResult["error"] != null)
                {
                    throw new ApplicationException(funcName, new GallaviaException(msg));
                }
                else if (serverResult["result"] != null)
                {
                    // Polling starts only for a result of 1. Any other result returns at once, as
                    // if equalization had ended.
                    if (serverResult["result"].ToString() == "1")
                    {
                        // Blocks this thread until the server stops reporting busy or either
                        // cancel flag is set.
                        getEqualizeProgress(side, assisted);
                    }

                    if (assisted)
                        BinauralSoundFieldAssist(false);
                }
            }
            catch (ApplicationException ae)
            {
                throw ae;
            }
            catch (ServerException se)
            {
                throw se;
            }
            catch (Exception e)
            {
                throw new ApplicationException(ErrorEnum.UnknownException, funcName, serverFunc, e.Message, e);
            }
        }

        /// <summary>
        /// Polls status with an empty loop body, sending each request right after the previous
        /// reply. The flags are tested before getStatus, so once either flag is set no further
        /// status request is sent. Exceptions from getStatus pass through unchanged to setEqualize.
        /// </summary>
        private void getEqualizeProgress(ISide side, bool assisted)
        {
            try
            {
                do
                {

                } while (!_Cancel_Measurement && !_Cancel_BinauralSoundFieldAssist && getStatus(side));
            }
            catch (ApplicationException ae)
            {
                throw ae;
            }
            catch (ServerException se)
            {
                throw se;
            }
        }

        /// <summary>
        /// Polls status until the server stops reporting busy, raising progress events along the
        /// way, then fetches the final results with getTest unless a cancel arrived. The loop does
        /// not test the cancel flag, so it waits for the server to leave the busy state; the flag
        /// only decides whether results are fetched. Status errors are raised as events here rather
        /// than thrown.
        /// </summary>
        private void getMeasurementProgress(IMode mode, ISide side, ITestNumber testnumber, bool exportResults)
        {
            try
            {
                do
                {

                } while (getStatus(side));

                // exportResults is a parameter copy, so clearing it affects only this call.
                if (_Cancel_Measurement)
                {
                    exportResults = false;
                }

                if (exportResults)
                {
                    getTest(mode, side, testnumber);
                }
            }
            catch (ApplicationException ae)
            {
                ApplicationException(ae);
            }
            catch (ServerException se)
            {
                ServerException(se);
            }
        }

        #endregion

        #region Events Raised

        /// <summary>
        /// Receives every ServerException caught by the worker methods.
        /// </summary>
        public event EventHandler<ServerException> onServerException;
        private void ServerException(ServerException _exception)
        {
            // The delegate is copied to a local before the null check, so an unsubscribe on
            // another thread between the check and the call cannot leave a null to invoke.
            // Handlers run on the worker thread that raised the event, not on the thread that made
            // the request.
            EventHandler<ServerException> _onException = onServerException;
            if (_onException != null)
                _onException(this, _exception);
        }

        /// <summary>
        /// Receives error replies, wrapped unknown failures and errors from the measurement path,
        /// from every worker method.
        /// </summary>
        public event EventHandler<ApplicationException> onApplicationException;
        private void ApplicationException(ApplicationException _exception)
        {
            EventHandler<ApplicationException> _onException = onApplicationException;
            if (_onException != null)
                _onException(this, _exception);
        }

        public event EventHandler<UnknownException> onUnknownException;
        private void UnknownException(UnknownException _exception)
        {
            EventHandler<UnknownException> _onException = onUnknownException;
            if (_onException != null)
                _onException(this, _exception);
        }

        /// <summary>
        /// Event raised when the application configurations are loaded
        /// </summary>
        public event EventHandler<ISpeechmapConfigs> onSpeechmapConfigs;
        /// <summary>
        /// Raised once per successful configuration load, with the modes, sides and tests built
        /// there.
        /// </summary>
        private void AppConfigs(ISpeechmapConfigs _configs)
        {
            EventHandler<ISpeechmapConfigs> _Config = onSpeechmapConfigs;
            if (_Config != null)
                _Config(this, _configs);
        }

        /// <summary>
        /// Event raised when a prescription is set in speechmap
        /// </summary>
        public event EventHandler<bool> onSetClientData;
        private void SetClientData(bool _onSetClientData)
        {
            EventHandler<bool> _OnSetClientData = onSetClientData;
            // Carries true only when the server answered setClient with a result of 1.
            if (_OnSetClientData != null)
                _OnSetClientData(this, _onSetClientData);
        }

        /// <summary>
        /// Event raised when a prescription is retrieved from speechmap
        /// </summary>
        public event EventHandler<Prescription> onGetClientData;
        private void GetClientData(Prescription _onGetClientData)
        {
            EventHandler<Prescription> _OnGetClientData = onGetClientData;
            // The prescription is null when the reply had neither error nor result.
            if (_OnGetClientData != null)
                _OnGetClientData(this, _onGetClientData);
        }

        /// <summary>
        /// Occurs when the measured RECD is retrieved.
        /// </summary>
        public event EventHandler<Assessment> onGetMeasuredRECD;
        private void GetMeasuredRECD(Assessment _onGetMeasuredRECD)
        {
            EventHandler<Assessment> _OnGetMeasuredRECD = onGetMeasuredRECD;
            // Both ears of the assessment may be null when no usable RECD came back.
            if (_OnGetMeasuredRECD != null)
                _OnGetMeasuredRECD(this, _onGetMeasuredRECD);
        }

        /// <summary>
        /// Event raised when the system is checked against a calibrated system or phone/insert
        /// </summary>
        public event EventHandler<bool> onCalibrated;
        private void Calibrated(bool _onCalibrated)
        {
            EventHandler<bool> _OnCalibrated = onCalibrated;
            // Carries false for any result other than 1, including a reply with no result.
            if (_OnCalibrated != null)
                _OnCalibrated(this, _onCalibrated);
        }

        /// <summary>
        /// Event raised when the system is checked against a equalized system
        /// </summary>
        public event EventHandler<IEqualizedResults> onEqualized;
        private void Equalized(IEqualizedResults _onEqualized)
        {
            EventHandler<IEqualizedResults> _OnEqualized = onEqualized;
            // Carries the results built in equalized. Only isEqualized raises this event.
            if (_OnEqualized != null)
                _OnEqualized(this, _onEqualized);
        }

        /// <summary>
        /// Event raised when targets are calculated from the current prescription
        /// </summary>
        public event EventHandler<IMeasurementResults> onCalculateTargets;
        private void CalculateTargets(IMeasurementResults _onCalculateTargets)
        {
            EventHandler<IMeasurementResults> _OnCalcTargs = onCalculateTargets;

            // Each target curve is null for the ear that was not filled.
            if (_OnCalcTargs != null)
                _OnCalcTargs(this, _onCalculateTargets);
        }

        /// <summary>
        /// Event raised when a measurement test has been canceled
        /// </summary>
        public event EventHandler<bool> onCancelTest;
        private void CancelTest(bool _onCancelTest)
        {
            EventHandler<bool> _OnCancelTest = onCancelTest;
            // Carries false when the server's reply to cancel was not 1.
            if (_OnCancelTest != null)
                _OnCancelTest(this, _onCancelTest);
        }

        /// <summary>
        /// Event raised when the speechmap measurement is in process and the results haven't converged 
        /// </summary>
        public event EventHandler<IMeasurementProgress> onMeasurementProgress;
        private void MeasurementProgress(IMeasurementProgress _measurementProgress)
        {
            EventHandler<IMeasurementProgress> _OnMeasurementProgress = onMeasurementProgress;
            // Raised by getStatus once per busy measurement reply, so a single test usually raises
            // it many times.
            if (_OnMeasurementProgress != null)
                _OnMeasurementProgress(this, _measurementProgress);
        }

        /// <summary>
        /// Event raised when the speechmap measurement is complete and results return
        /// </summary>
        public event EventHandler<IMeasurementResults> onMeasurementResults;
        private void MeasurementResults(IMeasurementResults _measurementResults)
        {
            EventHandler<IMeasurementResults> _OnMeasurementResults = onMeasurementResults;
            // Raised by getTest, whether it was called directly or after a measurement finished.
            if (_OnMeasurementResults != null)
                _OnMeasurementResults(this, _measurementResults);
        }

        /// <summary>
        /// Event raised when a screen capture of the speechmap system is retrieved
        /// </summary>
        public event EventHandler<Image> onScreenCapture;
        private void ScreenCapture(Image _onScreenCapture)
        {
            EventHandler<Image> _OnScreenCapture = onScreenCapture;
            // The image is null when the reply had no result.
            if (_OnScreenCapture != null)
                _OnScreenCapture(this, _onScreenCapture);
        }

        // Param: Bool - is assisted sound field active
        public event EventHandler<bool> onBinauralSoundFieldAssist;
        private void BinauralSoundFieldAssist(bool _active)
        {
            EventHandler<bool> _OnBinauralSoundFieldAssist = onBinauralSoundFieldAssist;

            // Raised with true after the assisted equalize reply arrives, and with false once its
            // polling ends.
            if (_OnBinauralSoundFieldAssist != null)
                _OnBinauralSoundFieldAssist(this, _active);
        }

        #endregion
    }
}
