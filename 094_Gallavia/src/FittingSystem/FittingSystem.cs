/*
 * A network fitting-system client runs server queries in the background and hands out Speechmap
 * and ProbeGUIDE sessions that share one Transceiver. getServerInfo, GetConfiguration and
 * SetConfiguration each start a new thread and return true at once. Their results and errors
 * arrive only through the on* events, which are raised on that worker thread. serverInfo has to
 * finish first: it stores the equipment record, chooses between plain-text and JSON-RPC command
 * framing, and sets the application flags. getConfiguration sets the binaural flag that
 * getSpeechmap later passes on.
 */
using Gallavia.Exceptions;
using Gallavia.FittingSystem;
using Gallavia.Speechmap;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Reflection;
using System.Threading;
using Gallavia.Audiometry;
using Gallavia.ProbeGUIDE;
using ApplicationException = Gallavia.Exceptions.ApplicationException;

namespace Gallavia.FittingSystem {

    /// <summary>
    /// Holds one maximum TM-SPL option reported by the server: key is the token sent back in a
    /// configure command, and title is the display text that ToString also returns.
    /// </summary>
    internal class MaxTMSPL : IMaxTMSPL {

        private string _key;
        private string _title;

        public override string ToString() {
            return _title;
        }

        public string key {
            get { return _key; }
        }

        public string title {
            get { return _title; }
        }

        internal MaxTMSPL(string key, string title) {
            _key = key;
            _title = title;
        }
    }


    /// <summary>
    /// Carries the option list delivered through onGetConfiguration; the list is empty when the
    /// server uses plain-text commands.
    /// </summary>
    internal class Configurations : IConfigurations {
        private List<IMaxTMSPL> _maxtmspl;

        public List<IMaxTMSPL> maxtmspl {
            get { return _maxtmspl; }
        }

        internal Configurations(List<IMaxTMSPL> maxtmspl) {
            _maxtmspl = maxtmspl;
        }
    }


    internal class FittingService : IFittingSystem {

        private Common.IEquipment _networkServer;
        public Common.IEquipment networkServer => _networkServer;

        /// <summary>
        /// Created once per service and handed to every Speechmap and ProbeGUIDE session, so all
        /// their commands pass through its shared queue.
        /// </summary>
        private Transceiver _transceiver;
        /// <summary>
        /// Null until serverInfo runs, then either empty for plain-text framing or "VerifitLink3"
        /// for JSON-RPC framing; generateCommand chooses the format from it.
        /// </summary>
        private string _VerifitLink_VersionPrepend;

        /// <summary>
        /// Set only to true, by getConfiguration, when the server reports a binaural option titled
        /// "on".
        /// </summary>
        private bool _binauralAssistedEQ;
        private bool _applicationAvailable_Speechmap;
        private bool _applicationAvailable_ProbeGUIDE;

        public FittingService(IPAddress ipAddress, int port, string apiKey) {
            IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, port);
            _transceiver = new Transceiver(ipEndPoint, apiKey);
        }

        /// <summary>
        /// Returns before the query runs; true means only that the thread started, and onServerInfo
        /// or an exception event reports the outcome.
        /// </summary>
        public bool getServerInfo() {
            Thread myThread = new Thread(() => this.serverInfo());
            myThread.Start();
            return true;
        }

        private void serverInfo() {
            // This client version is what checkVersion sends, possibly lowered below.
            Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;

            string methodName = "FittingService.completeConnection";

            try {
                // The prefix is still unknown here, so the request goes out as the plain text
                // "serverInfo".
                string generatedCommand = _transceiver.generateCommand(null, "serverInfo", null);
                string responseCommand = _transceiver.command(generatedCommand, false);

                JObject parsedCommand = JObject.Parse(responseCommand);

                if (parsedCommand["error"] != null) {
                    throw new ApplicationException(methodName, new GallaviaException(responseCommand));
                }

                if (parsedCommand["result"] != null) {
                    // Maps the model string: "vf1", "vf2" and "axiom" select their equipment, and
                    // any other value falls back to RM500SL.
                    Common.Equipment.Model model =
                        parsedCommand["result"]["model"].ToString().Equals("vf1") ? Common.Equipment.VF1 :
                        (parsedCommand["result"]["model"].ToString().Equals("vf2") ? Common.Equipment.VF2 :
                        (parsedCommand["result"]["model"].ToString().Equals("axiom") ? Common.Equipment.AXIOM : Common.Equipment.RM500SL)
                            );
                    string serial = parsedCommand["result"]["serial"].ToString();
                    string version = parsedCommand["result"]["version"].ToString();

                    // If the reply has no result, _networkServer keeps its earlier value. On a
                    // first call that value is null, and the Version constructor below fails,
                    // which the general catch reports as UnknownException.
                    _networkServer = new Common.Equipment(model, version, serial, _transceiver.getIPEndPoint().Address);
                }

                ////////////////////////////////////////////////////////////////////////////////////
                // determine whether VL3 is being used or not...
                Version serverVersion = new Version(_networkServer.serverversion);
                // Servers up to 3.1 get no prefix; 3.2 and later get the VerifitLink3 prefix.
                if ((serverVersion.Major < 3) || ((serverVersion.Major == 3) && (serverVersion.Minor <= 1))) {
                    _VerifitLink_VersionPrepend = string.Empty;
                } else {
                    serverVersion = new Version(_networkServer.serverversion);
                    // Examples: server "3.1.7" gets plain text; server "3.2.4" with a 3.4 assembly
                    // gets the prefix but reports 3.2.11 to checkVersion; server "4.0" reports the
                    // real assembly version.
                    if ((serverVersion.Major == 3) && (serverVersion.Minor == 2) && (assemblyVersion >= new Version("3.3"))) {
                        // temporary fix because VL3 command is not recognized by any server version <= 3.2.x, even
                        // so the VL3 server uses the exact VL2 API...
                        assemblyVersion = new Version("3.2.11");
                    }
                    _VerifitLink_VersionPrepend = string.Format("{0}", "VerifitLink3");
                }

                string gcommand =
                    _transceiver.generateCommand(_VerifitLink_VersionPrepend, "checkVersion", new string[]{
                        assemblyVersion.ToString()});
                string response = _transceiver.command(gcommand, false);
                JObject jResponse = JObject.Parse(response);

                if (jResponse["error"] != null) {
                    throw new ApplicationException(methodName, new GallaviaException(response));
                }

                // Only an explicit result other than "1" rejects the client; a reply with neither
                // error nor result is accepted.
                if ((jResponse["result"] != null) && (jResponse["result"].ToString() != "1")) {
                    throw new ServerException(methodName, new GallaviaException(ErrorEnum.IncompatibleVersion, "incompatibleversion", gcommand));
                }

                // The flags are set only after the version check passes, and onServerInfo is
                // raised last, so its handlers see the flags already set.
                this.setAppAvailability();

                this.ServerInfo(_networkServer);
            } catch (JsonReaderException) {
                // A reply that is not valid JSON, from either request, is reported as an
                // incompatible version rather than as a parse error.
                this.ServerException(
                    new ServerException(methodName, new GallaviaException(ErrorEnum.IncompatibleVersion, "incompatibleversion", "json parser"))
                );
            } catch (ApplicationException ae) {
                this.ApplicationException(ae);
            } catch (ServerException nae) {
                this.ServerException(nae);
            } catch (System.Exception e) {
                // Remaining failures, such as a missing model field or a null equipment record,
                // are wrapped as UnknownException with the original message.
                this.ApplicationException(new ApplicationException(ErrorEnum.UnknownException, methodName, "serverInfo", e.Message, e));
            }
        }
        private void setAppAvailability() {
            Version serverVersion = new Version(_networkServer.serverversion);
            // Speechmap is enabled for every server that passes the version check. ProbeGUIDE
            // needs server 3.3.21962 or later, so 3.3.21000 leaves it false. Neither flag is
            // cleared here, so a true from an earlier call stays.
            _applicationAvailable_Speechmap = true;
            if (serverVersion >= new Version("3.3.21962")) {
                _applicationAvailable_ProbeGUIDE = true;
            }
        }

        public bool GetConfiguration() {
            Thread myThread = new Thread(() => this.getConfiguration());
            myThread.Start();
            return true;
        }

        /// <summary>
        /// The configure request is built before deciding whether to send it. With a null or empty
        /// prefix nothing is sent, and onGetConfiguration receives an empty list at once.
        /// </summary>
        private void getConfiguration() {
            string methodName = "FittingSystem.getConfiguration";

            string generatedCommand =
                _transceiver.generateCommand(_VerifitLink_VersionPrepend, "configure", null);
            List<IMaxTMSPL> maxtmspl = new List<IMaxTMSPL>();
            if (_VerifitLink_VersionPrepend != null && _VerifitLink_VersionPrepend.Length > 0) {
                try {
                    string responseCommand = _transceiver.command(generatedCommand, false);
                    JObject parsedCommand = JObject.Parse(responseCommand);

                    if (parsedCommand["error"] != null) {
                        throw new ApplicationException(methodName, new GallaviaException(responseCommand));
                    }

                    if (parsedCommand["result"] != null) {
                        if (parsedCommand["result"]["maxtmspl"] != null) {
                            // Each property of "data" becomes an option, with the property name as
                            // key and its "title" as display text; a "data" that is an array fails
                            // the JProperty cast and is reported through the general catch.
                            foreach (JToken jt in parsedCommand["result"]["maxtmspl"]["data"]) {
                                JProperty jp = (JProperty)jt;
                                IMaxTMSPL mtmspl = new MaxTMSPL(jp.Name, jp.Value["title"].ToString());
                                maxtmspl.Add(mtmspl);
                            }
                        }

                        // Any entry under binauralsoundfieldassist.value whose title equals "on",
                        // ignoring case, turns assisted EQ on; nothing here turns it off again.
                        if (parsedCommand["result"]["binauralsoundfieldassist"] != null) {
                            foreach (JToken jt in parsedCommand["result"]["binauralsoundfieldassist"]["value"]) {
                                if (((JProperty)jt).Value["title"].ToString().ToLower() == "on") {
                                    _binauralAssistedEQ = true;
                                }
                            }
                        }

                        // Raised only when the reply has a result; a reply with neither error nor
                        // result raises no event at all.
                        GetConfiguration(new Configurations(maxtmspl));
                    }
                } catch (ApplicationException ae) {
                    this.ApplicationException(ae);
                } catch (ServerException nae) {
                    this.ServerException(nae);
                } catch (System.Exception e) {
                    this.ApplicationException(new ApplicationException(ErrorEnum.UnknownException, methodName, generatedCommand, e.Message, e));
                }
            } else {
                GetConfiguration(new Configurations(maxtmspl));
            }
        }


        public bool SetConfiguration(IMaxTMSPL maxtmspl) {
            Thread myThread = new Thread(() => this.setConfiguration(maxtmspl));
            myThread.Start();
            return true;
        }

        private void setConfiguration(IMaxTMSPL maxtmspl) {
            string methodName = "FittingSystem.setConfiguration";
            bool tag = false;

            // A null option is reported through onApplicationException on the worker thread, not
            // thrown to the caller of SetConfiguration.
            if (maxtmspl == null) {
                this.ApplicationException(new ApplicationException(ErrorEnum.InvalidParamters, methodName, "configure", "parameters cannot be null"));
                return;
            }

            // The option's key travels as the argument of "configure -maxtmspl", wrapped in
            // JSON-RPC params when the prefix is set.
            string generatedCommand =
                _transceiver.generateCommand(_VerifitLink_VersionPrepend, "configure", new string[] {
                    "-maxtmspl", maxtmspl.key});
            try {
                string responseCommand = _transceiver.command(generatedCommand, false);
                JObject parsedCommand = JObject.Parse(responseCommand);

                if (parsedCommand["error"] != null) {
                    throw new ApplicationException(methodName, new GallaviaException(responseCommand));
                }

                // onSetConfiguration receives true only for a result of exactly "1"; any other or
                // missing result reports false rather than an error.
                if ((parsedCommand["result"] != null) && (parsedCommand["result"].ToString() == "1")) {
                    tag = true;
                }

                SetConfiguration(tag);
            } catch (ApplicationException ae) {
                this.ApplicationException(ae);
            } catch (ServerException nae) {
                this.ServerException(nae);
            } catch (System.Exception e) {
                this.ApplicationException(new ApplicationException(ErrorEnum.UnknownException, methodName, generatedCommand, e.Message, e));
            }
        }

        public bool IsApplicationAvailable_Speechmap() {
            return _applicationAvailable_Speechmap;
        }
        public bool IsApplicationAvailable_ProbeGUIDE() {
            return _applicationAvailable_ProbeGUIDE;
        }

        /// <summary>
        /// Unlike the threaded calls, this throws straight to the caller when the flag is false,
        /// which includes any call made before serverInfo succeeded.
        /// </summary>
        public ISpeechmap getSpeechmap() {
            if (!_applicationAvailable_Speechmap) {
                throw new ApplicationException(ErrorEnum.ApplicationUnavailable, "FittingSystem.getSpeechmap",
                        "getSpeechmap", "Application Unavailable");
            }

            // VF2 equipment gets the twelve-frequency adapter, up to 12500 Hz; every other model
            // gets the ten-frequency one.
            Audiometry.IAudiogramAdapter adapter =
                (_networkServer.model.isEqual(Common.Equipment.VF2)) ? (Audiometry.IAudiogramAdapter)new Audiometry.AudiogramWide.Adapter() : (Audiometry.IAudiogramAdapter)new Audiometry.Audiogram.Adapter();

            // The binaural flag is copied at this moment, so it reflects only a getConfiguration
            // that finished before this call.
            return new Speechmap.Speechmap(
                _transceiver,
                _networkServer.serverversion,
                adapter,
                _binauralAssistedEQ);
        }
        public IProbeGUIDE getProbeGUIDE() {
            if (!_applicationAvailable_ProbeGUIDE) {
                throw new ApplicationException(ErrorEnum.ApplicationUnavailable, "FittingSystem.getProbeGUIDE",
                        "getProbeGUIDE", "Application Unavailable");
            }

            // Reached only on servers 3.3.21962 or later, as set in setAppAvailability.
            return new ProbeGUIDE.ProbeGUIDE(_transceiver, _networkServer.serverversion);
        }

        /// <summary>
        /// Each raise helper checks for subscribers first, so with no handler attached a result or
        /// failure is dropped; handlers run on the worker thread that produced the event.
        /// </summary>
        public event EventHandler<ServerException> onServerException;
        private void ServerException(ServerException _exception) {
            if (onServerException != null) {
                onServerException(this, _exception);
            }
        }

        public event EventHandler<ApplicationException> onApplicationException;
        private void ApplicationException(ApplicationException _exception) {
            if (onApplicationException != null) {
                onApplicationException(this, _exception);
            }
        }

        public event EventHandler<UnknownException> onUnknownException;
        private void UnknownException(UnknownException _exception) {
            if (onUnknownException != null) {
                onUnknownException(this, _exception);
            }
        }

        public event EventHandler<Common.IEquipment> onServerInfo;
        private void ServerInfo(Common.IEquipment _equipment) {
            if (onServerInfo != null) {
                onServerInfo(this, _equipment);
            }
        }

        public event EventHandler<IConfigurations> onGetConfiguration;
        private void GetConfiguration(IConfigurations _config) {
            if (onGetConfiguration != null) {
                onGetConfiguration(this, _config);
            }
        }

        public event EventHandler<Boolean> onSetConfiguration;
        private void SetConfiguration(Boolean _onSetConfiguration) {
            if (onSetConfiguration != null) {
                onSetConfiguration(this, _onSetConfiguration);
            }
        }
    }

    public abstract class FittingSystem {
        /// <summary>
        /// Only stores the endpoint and key; no network traffic happens until the first command,
        /// such as the one getServerInfo sends.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public static IFittingSystem getFittingSystem(IPAddress ipAddress, int port, string apiKey) {
            return new FittingService(ipAddress, port, apiKey);
        }
    }
}
