/*
 * Simulates a ProbeGUIDE endpoint without any device. Each public request starts a new thread and
 * returns true at once, and that thread immediately raises the matching event with a fixed answer.
 * getAppConfigurations answers through onConfigs with a left and a right side. setAppOpen and
 * setAppClose answer true through onAppOpen and onAppClose, and startMeasurement and
 * cancelMeasurement report true and false through onMeasuring. No call order is enforced and no
 * state changes between calls, so a measurement can be started before the app is opened.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Gallavia.Audiometry;
using Gallavia.Common;
using Gallavia.Exceptions;
using Gallavia.ProbeGUIDE;
using Gallavia.Speechmap;
using System.Collections.Generic;

namespace Gallavia.FittingSimulator
{
    /// <summary>
    /// Events are raised on the worker thread that each request starts, so handlers run off the
    /// caller's thread, and two requests issued close together may answer in either order.
    /// </summary>
    public class ProbeGUIDE : IProbeGUIDE
    {
        private IModel _TargetModel;

        private Version _ServerVersion;

        #region Delegate Event Handlers

        #region Server Exception

        ///<summary>  A delegate of server exceptions. </summary>
        public event EventHandler<ServerException> onServerException;

        ///<summary>  Server Exception. </summary>
        ///
        ///<param name="_exception">  The _exception. </param>
        private void ServerException(ServerException _exception)
        {
            // The event is raised only when a handler is subscribed; with no handler the exception
            // is dropped without any trace.
            if (onServerException != null)
            {
                //raise event
                onServerException(this, _exception);
            }
        }
        #endregion Server Exception

        #region Application Exception

        ///<summary>  A delegate of application exceptions. </summary>
        public event EventHandler<Gallavia.Exceptions.ApplicationException> onApplicationException;

        ///<summary>  Application Exception. </summary>
        ///
        ///<param name="_exception">  The _exception. </param>
        private void ApplicationException(Gallavia.Exceptions.ApplicationException _exception)
        {
            if (onApplicationException != null)
            {
                //raise event
                onApplicationException(this, _exception);
            }
        }
        #endregion Application Exception

        #region Unknown Exception

        ///<summary>  A delegate of unknown exceptions. Please implement your appropriate GUI to handle this event.</summary>
        public event EventHandler<UnknownException> onUnknownException;

        ///<summary>   Unknown Exception. </summary>
        ///
        ///<param name="_exception">  The _exception. </param>
        private void UnknownException(UnknownException _exception)
        {
            if (onUnknownException != null)
            {
                //raise event
                onUnknownException(this, _exception);
            }
        }
        #endregion Unknown Exception
        #endregion Delegate Event Handlers


        #region Internal ProbeGUIDE Class

        ///<summary>  Simulated ProbeGUIDE class </summary>
        ///
        ///<param name="model">The model of the server you wish to connect to </param>
        ///<param name="serverVersion">The server supported version </param>
        ///
        internal ProbeGUIDE(IModel model, string serverVersion)
        {
            // The model is kept as given, with no null check.
            _TargetModel = model;
            // new Version throws if serverVersion is null or is not a dotted numeric string such
            // as 1.2 or 1.2.3, so an invalid version makes construction fail.
            _ServerVersion = new Version(serverVersion);
        }
        #endregion Internal ProbeGUIDE Class


        public bool getAppConfigurations()
        {
            // The thread is started and never joined. The true return only means the request was
            // dispatched; the configuration arrives later through onConfigs.
            Thread _thread = new Thread(delegate () { getAppConfigs(); });
            _thread.Start();

            return true;
        }

        private void getAppConfigs()
        {
            // Keys are the lowercase strings "left" and "right". The Speechmap simulator compares
            // side.key against exactly these strings to decide which result set to keep.
            Configs result = new Configs(new List<ISide>() { new Side("left", "Left"), new Side("right", "Right") });
            onConfiguration(result);
        }

        public bool setAppOpen(ISide side)
        {
            // side is captured by the closure but not passed on, so opening succeeds whatever side
            // is given.
            Thread _thread = new Thread(delegate () { open(side); });
            _thread.Start();

            return true;
        }

        private void open(ISide side)
        {
            onOpen(true);
        }

        public bool startMeasurement(ISide side)
        {
            Thread _thread = new Thread(delegate () { start(side); });
            _thread.Start();

            return true;
        }

        private void start(ISide side)
        {
            // Starting reports true on onMeasuring and cancelling reports false on the same event,
            // so subscribers tell the two apart only by the value.
            onMeasuringState(true);
        }

        public bool cancelMeasurement()
        {
            Thread _thread = new Thread(delegate () { cancel(); });
            _thread.Start();
            return true;
        }

        private void cancel()
        {
            onMeasuringState(false);
        }

        public bool setAppClose()
        {
            Thread _thread = new Thread(delegate () { close(); });
            _thread.Start();
            return true;
        }

        private void close()
        {
            onClose(true);
        }

        public event EventHandler<IConfigs> onConfigs;

        private void onConfiguration(IConfigs val)
        {
            // This uses the same subscribe-or-drop pattern as the exception events; a
            // configuration raised with no subscriber is lost.
            if (onConfigs != null)
            {
                //raise event
                onConfigs(this, val);
            }
        }

        public event EventHandler<bool> onAppOpen;

        private void onOpen(bool val)
        {
            if (onAppOpen != null)
            {
                //raise event
                onAppOpen(this, val);
            }
        }

        public event EventHandler<bool> onAppClose;

        private void onClose(bool val)
        {
            if (onAppClose != null)
            {
                //raise event
                onAppClose(this, val);
            }
        }

        public event EventHandler<bool> onMeasuring;

        private void onMeasuringState(bool val)
        {
            if (onMeasuring != null)
            {
                //raise event
                onMeasuring(this, val);
            }
        }
    }
}

namespace Gallavia.ProbeGUIDE
{
    /// <summary>
    /// Holds the side list for the configuration event. The sides getter returns the stored list
    /// itself, not a copy, so a change any receiver makes to it is seen by every other holder of
    /// that list.
    /// </summary>
    internal class Configs : IConfigs
    {
        private List<Speechmap.ISide> _sides;

        private List<Speechmap.ITestNumber> _testnumbers;

        public List<Speechmap.ISide> sides
        {
            get
            {
                return _sides;
            }
        }

        internal Configs(List<Speechmap.ISide> sides)
        {
            _sides = sides;
        }
    }
}
