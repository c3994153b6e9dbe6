/*
 * Simulates a fitting-system server in process. Each public request starts a new thread that
 * builds a result and reports it by raising an event instead of returning it. getServerInfo has to
 * finish first: getSpeechmap, getProbeGUIDE and IsApplicationAvailable_ProbeGUIDE read the model
 * and version from the Equipment it stores. The model string given to the constructor selects VF1
 * or VF2, and that choice decides the audiogram adapter and whether ProbeGUIDE is offered.
 * Configuration reads return a fixed MaxTMSPL list, and writes report true.
 */
using System;
using Gallavia.Common;
using static Gallavia.Common.Equipment;
using Gallavia.Exceptions;
using Gallavia.Speechmap;
using ProbeGUIDE = Gallavia.ProbeGUIDE.ProbeGUIDE;
using Speechmap = Gallavia.Speechmap.Speechmap;
using Gallavia.ProbeGUIDE;
using Gallavia.Audiometry;
using System.Net;
using Gallavia.FittingSystem;
using System.Collections.Generic;
using static Gallavia.Audiometry.Audiogram;
using static Gallavia.Audiometry.AudiogramWide;
using System.Threading;
using System.Reflection;

namespace  Gallavia.FittingSimulator
{
    public class FittingSimulator : IFittingSimulator, IFittingSystem
    {
        /// <summary>
        /// Stays null until serverInfo recognises the model, and it is assigned on a worker thread.
        /// Callers should wait for onServerInfo before reading networkServer.
        /// </summary>
        private IEquipment _networkServer = null;
        public IEquipment networkServer { get { return _networkServer; } }
        private string _model;

        public FittingSimulator(string model)
        {
            _model = model;
        }

        #region callback

        public event EventHandler<ServerException> onServerException;
        /// <summary>
        /// Each raiser copies the event into a local before the null check. A handler removed on
        /// another thread between the check and the call then cannot cause a null invocation.
        /// </summary>
        private void ServerException(ServerException _exception)
        {
            var handler = onServerException;
            if (handler != null) handler(this, _exception);
        }
        public event EventHandler<Exceptions.ApplicationException> onApplicationException;
        private void ApplicationException(Exceptions.ApplicationException _exception)
        {
            var handler = onApplicationException;
            if (handler != null) handler(this, _exception);
        }
        public event EventHandler<UnknownException> onUnknownException;
        private void UnknownException(UnknownException _exception)
        {
            var handler = onUnknownException;
            if (handler != null) handler(this, _exception);
        }

        public event EventHandler<IEquipment> onServerInfo;
        private void ServerInfo(IEquipment _equipment)
        {
            var handler = onServerInfo;
            if (handler != null) handler(this, _equipment);
        }

        public event EventHandler<IConfigurations> onGetConfiguration;
        private void GetConfiguration(IConfigurations _config)
        {
            var handler = onGetConfiguration;
            if (handler != null) handler(this, _config);
        }

        public event EventHandler<Boolean> onSetConfiguration;
        private void SetConfiguration(Boolean _onSetConfiguration)
        {
            var handler = onSetConfiguration;
            if (handler != null) handler(this, _onSetConfiguration);
        }

        #endregion
        #region public

        /// <summary>
        /// Returns true at once, before the worker has run. The outcome arrives only through
        /// onServerInfo or onServerException.
        /// </summary>
        public bool getServerInfo()
        {
            Thread worker = new Thread(() => { serverInfo(_model); });
            worker.Start();

            return true;
        }
        private Equipment.Model myModel;
        private void serverInfo(string model)
        {
            // The executing assembly's version becomes the reported server version.
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            myModel = null;
            // Matching ignores letter case, so "VeriFit2" lowers to "verifit2" and falls through
            // to the VF2 branch.
            if (model.ToLower().Equals("vf1") || model.ToLower().Equals("verifit"))
            {
                myModel = Equipment.VF1;
            }
            else if (model.ToLower().Equals("vf2") || model.ToLower().Equals("verifit2"))
            {
                myModel = Equipment.VF2;
            }
            else
            {
                // An unrecognised model only raises onServerException. No Equipment is built and
                // onServerInfo is not raised.
                ServerException(new ServerException(ErrorEnum.ConnectionUnavailable, "FittingSimulator", "setModel", "Connection is unavilable"));
                return;
            }
            String serialnum = "0000";
            String serverversion = v.ToString();

            // The simulated equipment is reported at the loopback address.
            IPAddress ip = IPAddress.Parse("127.0.0.1");


            _networkServer = new Equipment(myModel, serverversion, serialnum, ip);
            ServerInfo(_networkServer);
        }

        public bool IsApplicationAvailable_Speechmap()
        {
            return true;
        }
        public bool IsApplicationAvailable_ProbeGUIDE()
        {
            // Dereferences networkServer, so this throws if called before a successful
            // getServerInfo.
            if (!networkServer.model.isEqual(Equipment.VF2))
            {
                return false;
            }
            return true;
        }

        public ISpeechmap getSpeechmap()
        {
            // VF2 gets the wide audiogram adapter and VF1 the standard one. The cast on the first
            // branch gives the conditional a common type.
            IAudiogramAdapter audiogram = networkServer.model.isEqual(Equipment.VF2)
                                              ? (IAudiogramAdapter)new Audiometry.AudiogramWide.Adapter()
                                              : new Audiometry.Audiogram.Adapter();
            return new Speechmap(networkServer.model, networkServer.serverversion, audiogram, BinauralSoundFieldAssist);
        }

        public IProbeGUIDE getProbeGUIDE()
        {
            return new ProbeGUIDE(networkServer.model, networkServer.serverversion);

        }

        /// <summary>
        /// Returns true immediately. The option list is delivered later through onGetConfiguration.
        /// </summary>
        public bool GetConfiguration()
        {
            Thread worker = new Thread(() => { getConfiguration(); });
            worker.Start();

            return true;
        }
        private void getConfiguration()
        {
            List<IMaxTMSPL> _maxTmspl = new List<IMaxTMSPL>();
            // Adds 90, 95, and so on up to 135, which is ten entries. Then 150 is appended, giving
            // eleven options whose name and value strings match.
            for (int i = 90; i <= 135; i += 5)
            {
                _maxTmspl.Add(new MaxTMSPL(i.ToString(), i.ToString()));
            }
            _maxTmspl.Add(new MaxTMSPL("150", "150"));
            GetConfiguration(new Configurations(_maxTmspl));

        }

        /// <summary>
        /// Returns true immediately. The result arrives later through onSetConfiguration.
        /// </summary>
        public bool SetConfiguration(IMaxTMSPL maxtmspl)
        {

            Thread worker = new Thread(() => { setConfiguration(maxtmspl); });
            worker.Start();

            return true;
        }
        private void setConfiguration(IMaxTMSPL maxtmspl)
        {

            // Reports success for any value passed in.
            Boolean _onSetConfiguration = true;

            SetConfiguration(_onSetConfiguration);
        }
        #endregion

        /// <summary>
        /// Nothing in the class assigns this, so every Speechmap from getSpeechmap is built with it
        /// false.
        /// </summary>
        private Boolean BinauralSoundFieldAssist = false;

    }

}
