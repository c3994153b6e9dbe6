/*
 * Drives a remote probe-guide app through a shared transceiver, and declares the audiometry,
 * equipment and fitting-simulator interfaces that go with it. Each public call on ProbeGUIDE
 * starts a new thread and returns true at once, so the outcome comes back only through events.
 * Each worker builds a command with the version prefix set in the constructor, sends it, and
 * parses the reply as a JSON object. A reply with an "error" key, a failed send or a bad reply is
 * reported through onApplicationException or onServerException instead of being thrown to the
 * caller. Measurement start and cancel share one flag, which the start thread polls between status
 * requests.
 */
namespace Gallavia.ProbeGUIDE {
    internal class ProbeGUIDE : IProbeGUIDE {
        /// <summary>
        /// Builds and sends every command, and is used at the same time by all worker threads this
        /// class starts.
        /// </summary>
        private Gallavia.FittingSystem.Transceiver _transceiver;
        private System.Version _ServerVersion;
        /// <summary>
        /// Put in front of every generated command: empty for servers older than 3.2, otherwise
        /// "VerifitLink3 " with a trailing space.
        /// </summary>
        private string _VerifitLink_VersionPrepend;
        /// <summary>
        /// Written by cancel() and start() on their own threads and read by start()'s polling loop,
        /// so a cancel on one thread can stop a measurement running on another.
        /// </summary>
        private bool _Cancel_ProbeGUIDE;
        /// <summary>
        /// The version string must parse as System.Version, or construction throws before any
        /// command can be built.
        /// </summary>
        internal ProbeGUIDE(Gallavia.FittingSystem.Transceiver transceiver, string serverVersion) {
            _transceiver = transceiver;
            _ServerVersion = new System.Version(serverVersion);
            // Traced: "3.1" is below 3.2, so the prefix stays empty; "3.2" equals 3.2 and "4.0" is
            // above it, so both get "VerifitLink3 ".
            if (_ServerVersion < new System.Version(3, 2)) {
                _VerifitLink_VersionPrepend = string.Empty;
                return;
            }
            _VerifitLink_VersionPrepend = string.Format("{0} ", "VerifitLink3");
        }
        /// <summary>
        /// Returns true as soon as the thread starts; the configurations arrive later through
        /// onConfigs on that worker thread.
        /// </summary>
        public bool getAppConfigurations() {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                getAppConfigs();
            }));
            thread.Start();
            return true;
        }
        private void getAppConfigs() {
            // Built locally with a fixed left and right side; no command is sent to the server.
            Configs configs = new Configs(new System.Collections.Generic.List<Gallavia.Speechmap.ISide>() {
                new Gallavia.Speechmap.Side("left", "Left"),
                new Gallavia.Speechmap.Side("right", "Right")
            });
            onConfiguration(configs);
        }
        public bool setAppOpen(Gallavia.Speechmap.ISide side) {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                open(side);
            }));
            thread.Start();
            return true;
        }
        /// <summary>
        /// Sends setApp with "probeguide" and the side key, then raises onAppOpen with true only
        /// when "result" reads "1". A reply of 0 or with no "result" gives false. All failures are
        /// raised as events and none leave the method, since an unhandled exception on this thread
        /// would end the process.
        /// </summary>
        private void open(Gallavia.Speechmap.ISide side) {
            string methodName = "ProbeGUIDE.openProbeGUIDE";
            string command = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "setApp", new string[] { "probeguide", side.key });
            bool result = false;
            try {
                string response = _transceiver.command(command, false);
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(response);
                if (json["error"] != null) {
                    throw new Gallavia.Exceptions.ApplicationException(methodName, new Gallavia.Exceptions.GallaviaException(response));
                }
                if (json["result"] != null && json["result"].ToString() == "1") {
                    result = true;
                }
                onOpen(result);
            } catch (Gallavia.Exceptions.ApplicationException appException) {
                ApplicationException(appException);
            } catch (Gallavia.Exceptions.ServerException serverException) {
                ServerException(serverException);
            } catch (System.Exception exception) {
                // Anything else, such as a reply that is not a JSON object, is wrapped with the
                // UnknownException code, the method name, the command and the message.
                ApplicationException(new Gallavia.Exceptions.ApplicationException(Gallavia.Exceptions.ErrorEnum.UnknownException, methodName, command, exception.Message, exception));
            }
        }
        public bool setAppClose() {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                close();
            }));
            thread.Start();
            return true;
        }
        /// <summary>
        /// Sends "cancel" with no arguments and reports a "1" result through onAppClose, following
        /// the same error routing as open().
        /// </summary>
        private void close() {
            string methodName = "ProbeGUIDE.closeProbeguide";
            string command = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "cancel", new string[0]);
            bool result = false;
            try {
                string response = _transceiver.command(command, false);
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(response);
                if (json["error"] != null) {
                    throw new Gallavia.Exceptions.ApplicationException(methodName, new Gallavia.Exceptions.GallaviaException(response));
                }
                if (json["result"] != null && json["result"].ToString() == "1") {
                    result = true;
                }
                onClose(result);
            } catch (Gallavia.Exceptions.ApplicationException appException) {
                ApplicationException(appException);
            } catch (Gallavia.Exceptions.ServerException serverException) {
                ServerException(serverException);
            } catch (System.Exception exception) {
                ApplicationException(new Gallavia.Exceptions.ApplicationException(Gallavia.Exceptions.ErrorEnum.UnknownException, methodName, command, exception.Message, exception));
            }
        }
        public bool startMeasurement(Gallavia.Speechmap.ISide side) {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                start(side);
            }));
            thread.Start();
            return true;
        }
        /// <summary>
        /// Sends setTest for the side. Only when the reply's "result" is "1" does it raise
        /// onMeasuring(true), poll the status until the app is no longer busy or a cancel is seen,
        /// and then raise onMeasuring(false). Any other result raises no measuring event.
        /// </summary>
        private void start(Gallavia.Speechmap.ISide side) {
            string methodName = "Speechmap.start";
            string command = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "setTest", new string[] { "probeguide", side.key });
            _Cancel_ProbeGUIDE = false;
            if (_Cancel_ProbeGUIDE) {
                return;
            }
            try {
                string response = _transceiver.command(command, false);
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(response);
                if (json["error"] != null) {
                    throw new Gallavia.Exceptions.ApplicationException(methodName, new Gallavia.Exceptions.GallaviaException(response));
                }
                if (json["result"] != null && json["result"].ToString() == "1") {
                    if (_Cancel_ProbeGUIDE) {
                        return;
                    }
                    onMeasuringState(true);
                    // The loop body is empty: each pass sends one status request, with no pause
                    // between requests. The cancel flag is tested first, so once it is set no
                    // further request goes out.
                    do {
                    } while (!_Cancel_ProbeGUIDE && getStatus(side));
                    onMeasuringState(false);
                }
            } catch (Gallavia.Exceptions.ApplicationException appException) {
                ApplicationException(appException);
            } catch (Gallavia.Exceptions.ServerException serverException) {
                ServerException(serverException);
            } catch (System.Exception exception) {
                ApplicationException(new Gallavia.Exceptions.ApplicationException(Gallavia.Exceptions.ErrorEnum.UnknownException, methodName, command, exception.Message, exception));
            }
        }
        public bool cancelMeasurement() {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                cancel();
            }));
            thread.Start();
            return true;
        }
        /// <summary>
        /// The flag is set before the request is sent, so a running start() loop stops at its next
        /// check even if cancelTest fails or returns an error.
        /// </summary>
        private void cancel() {
            string methodName = "ProbeGUIDE.cancel";
            string command = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "cancelTest", null);
            _Cancel_ProbeGUIDE = true;
            try {
                string response = _transceiver.command(command, false);
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(response);
                if (json["error"] != null) {
                    throw new Gallavia.Exceptions.ApplicationException(methodName, new Gallavia.Exceptions.GallaviaException(response));
                }
                if (json["result"] != null && json["result"].ToString() == "1") {
                    _Cancel_ProbeGUIDE = true;
                }
            } catch (Gallavia.Exceptions.ApplicationException appException) {
                ApplicationException(appException);
            } catch (Gallavia.Exceptions.ServerException serverException) {
                ServerException(serverException);
            } catch (System.Exception exception) {
                ApplicationException(new Gallavia.Exceptions.ApplicationException(Gallavia.Exceptions.ErrorEnum.UnknownException, methodName, command, exception.Message, exception));
            }
        }
        /// <summary>
        /// Returns true only when result.id is "probeguide" and result.status is "busy". A reply of
        /// {"result":{"id":"speechmap","status":"busy"}} gives false, and so does one without
        /// "result"; either way start()'s loop ends. Unlike the other workers it rethrows, so
        /// start()'s own catch blocks report the failure and the loop stops.
        /// </summary>
        private bool getStatus(Gallavia.Speechmap.ISide side) {
            string methodName = "Speechmap.status";
            string command = _transceiver.generateCommand(_VerifitLink_VersionPrepend, "status", null);
            bool busy = false;
            try {
                string response = _transceiver.command(command, false);
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(response);
                if (json["error"] != null) {
                    throw new Gallavia.Exceptions.ApplicationException(methodName, new Gallavia.Exceptions.GallaviaException(response));
                }
                if (json["result"] != null) {
                    // If "result" has no "status" key, the indexer yields null and ToString
                    // throws; the general catch below wraps that.
                    string status = json["result"]["status"].ToString();
                    if (json["result"]["id"].ToString() == "probeguide" && status == "busy") {
                        busy = true;
                    }
                }
                return busy;
            } catch (Gallavia.Exceptions.ApplicationException) {
                // A bare throw keeps the original stack trace for start()'s handler.
                throw;
            } catch (Gallavia.Exceptions.ServerException) {
                throw;
            } catch (System.Exception exception) {
                throw new Gallavia.Exceptions.ApplicationException(Gallavia.Exceptions.ErrorEnum.UnknownException, methodName, command, exception.Message, exception);
            }
        }
        /// <summary>
        /// Raised from worker threads, so subscribers run on those threads and not on the caller's.
        /// </summary>
        public event System.EventHandler<Gallavia.Exceptions.ServerException> onServerException;
        private void ServerException(Gallavia.Exceptions.ServerException _exception) {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot leave a null delegate to invoke; every raiser below follows this
            // pattern.
            System.EventHandler<Gallavia.Exceptions.ServerException> handler = onServerException;
            if (handler != null) {
                handler.Invoke(this, _exception);
            }
        }
        /// <summary>
        /// Receives protocol errors, error replies and wrapped unexpected failures from every
        /// worker.
        /// </summary>
        public event System.EventHandler<Gallavia.Exceptions.ApplicationException> onApplicationException;
        private void ApplicationException(Gallavia.Exceptions.ApplicationException _exception) {
            System.EventHandler<Gallavia.Exceptions.ApplicationException> handler = onApplicationException;
            if (handler != null) {
                handler.Invoke(this, _exception);
            }
        }
        public event System.EventHandler<Gallavia.Exceptions.UnknownException> onUnknownException;
        private void UnknownException(Gallavia.Exceptions.UnknownException _exception) {
            System.EventHandler<Gallavia.Exceptions.UnknownException> handler = onUnknownException;
            if (handler != null) {
                handler.Invoke(this, _exception);
            }
        }
        public event System.EventHandler<IConfigs> onConfigs;
        private void onConfiguration(IConfigs val) {
            System.EventHandler<IConfigs> handler = onConfigs;
            if (handler != null) {
                handler.Invoke(this, val);
            }
        }
        /// <summary>
        /// Carries true only when the server answered setApp with result "1".
        /// </summary>
        public event System.EventHandler<bool> onAppOpen;
        private void onOpen(bool val) {
            System.EventHandler<bool> handler = onAppOpen;
            if (handler != null) {
                handler.Invoke(this, val);
            }
        }
        public event System.EventHandler<bool> onAppClose;
        private void onClose(bool val) {
            System.EventHandler<bool> handler = onAppClose;
            if (handler != null) {
                handler.Invoke(this, val);
            }
        }
        /// <summary>
        /// Raised with true before status polling starts and with false after it ends.
        /// </summary>
        public event System.EventHandler<bool> onMeasuring;
        private void onMeasuringState(bool val) {
            System.EventHandler<bool> handler = onMeasuring;
            if (handler != null) {
                handler.Invoke(this, val);
            }
        }
    }
}
namespace Gallavia.Audiometry {
    /// <summary>
    /// Turns an audiogram curve into a string; the format depends on the implementation.
    /// </summary>
    public interface IAudiogramAdapter {
        string generate(ICurve audiogram);
    }
    /// <summary>
    /// An audiogram as a list of points, each pairing a frequency in hertz with a level in dB.
    /// </summary>
    public interface ICurve {
        System.Collections.Generic.List<IPoint> points {
            get; }
        string ToString();
    }
    public interface IFrequency {
        float hz {
            get; }
        string ToString();
    }
    public interface IPoint {
        IFrequency frequency {
            get; }
        float dB {
            get; }
        string ToString();
    }
}
namespace Gallavia.Common {
    /// <summary>
    /// Describes one networked server: its model, server and API version strings, serial number, IP
    /// address, and the service with its port and enabled flag.
    /// </summary>
    public interface IEquipment {
        IModel model {
            get; }
        /// <summary>
        /// ProbeGUIDE's constructor parses a string like this as System.Version, so it must be in
        /// that form.
        /// </summary>
        string serverversion {
            get; }
        string apiversion {
            get; }
        string serial {
            get; }
        System.Net.IPAddress ipaddress {
            get; }
        IService service {
            get; }
    }
    /// <summary>
    /// Model identity is compared through isEqual rather than by reference.
    /// </summary>
    public interface IModel {
        ISymbol symbol {
            get; }
        string label {
            get; }
        bool isEqual(IModel model);
    }
    /// <summary>
    /// A named service on the equipment, with the port it listens on and whether it is enabled.
    /// </summary>
    public interface IService {
        string symbol {
            get; }
        string name {
            get; }
        int port {
            get; }
        bool enabled {
            get; }
    }
    public interface ISymbol {
        string name {
            get; }
        bool isEqual(ISymbol symbol);
    }
}
namespace Gallavia.FittingSimulator {
    /// <summary>
    /// Entry point for the simulated fitting system: exposes the server's equipment details, hands
    /// out Speechmap and ProbeGUIDE controllers, and raises exception and server-info events.
    /// </summary>
    public interface IFittingSimulator {
        Gallavia.Common.IEquipment networkServer {
            get; }
        Gallavia.Speechmap.ISpeechmap getSpeechmap();
        Gallavia.ProbeGUIDE.IProbeGUIDE getProbeGUIDE();
        event System.EventHandler<Gallavia.Exceptions.ApplicationException> onApplicationException;
        event System.EventHandler<Gallavia.Exceptions.ServerException> onServerException;
        event System.EventHandler<Gallavia.Exceptions.UnknownException> onUnknownException;
        event System.EventHandler<Gallavia.Common.IEquipment> onServerInfo;
    }
}
