using System;
using System.Collections.Generic;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Utils;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingLogicCore
{

    /// <summary>Represents the results of a feature command execution that be one of more exceptions.</summary>
    public class FeatureCommandCompletionResults
    {
        private readonly List<Exception> _Exceptions = new List<Exception>();

        private FeatureCommandCompletedEventArgs _completedEventArgs;

        /// <summary>Default constructor.</summary>
        internal FeatureCommandCompletionResults()
        {
        }

        /// <summary>Create an instance of this object.</summary>
        /// <param name="args">Represents the command results.</param>
        /// <param name="exceptions">Represents an error resulting from execution of a <see cref="FeatureCommandExecutor"/>.</param>
        public FeatureCommandCompletionResults(FeatureCommandCompletedEventArgs args, params Exception[] exceptions)
        {
            _completedEventArgs = args;
            // A null array and null entries are skipped, so GetExceptions never yields null.
            if (exceptions != null)
            {
                foreach (Exception ex in exceptions)
                {
                    if (ex != null)
                    {
                        AddException(ex);
                    }
                }
            }
        }

        /// <summary>Create an instance of this object.</summary>
        /// <param name="info">Gives completion info for both sides.</param>
        /// <param name="exceptions">Lists the exceptions that occured during the command.</param>
        public FeatureCommandCompletionResults(FeatureCommandCompletionInfo info, params Exception[] exceptions) : this(new FeatureCommandCompletedEventArgs(info), exceptions)
        {
        }

        /// <summary>Create an instance of this object.</summary>
        /// <param name="info">Gives completion info for <see cref="side"/>.</param>
        /// <param name="side">Specifies which side <see cref="info"/> is completion info for.</param>
        /// <param name="exceptions">Lists the exceptions that occured during the command.</param>
        public FeatureCommandCompletionResults(FeatureCommandCompletionInfo info, FittingSide side, params Exception[] exceptions) : this(new FeatureCommandCompletedEventArgs(info, side), exceptions)
        {
        }

        internal void AddException(Exception ex)
        {
            _Exceptions.Add(ex);
        }

        /// <summary>Provides an enumeration of exceptions that occured while trying to execute a <see cref="FeatureCommandExecutor"/>.</summary>
        public IEnumerable<Exception> GetExceptions()
        {
            return _Exceptions;
        }

        /// <summary>Represents the completion result of a <see cref="FeatureCommandExecutor"/>.</summary>
        public FeatureCommandCompletedEventArgs CompletedEventArgs
        {
            get { return _completedEventArgs; }
            set { _completedEventArgs = value; }
        }
    }

    /// <summary>
    /// Wraps one proxy bound to a single instrument, so each side can be begun, ended and cancelled
    /// independently.
    /// </summary>
    internal class FeatureCommandProxyWrapper
    {
        private IBinauralFeatureCommandServices featureCommandServices;
        public IFeatureCommandProxy Proxy { get; }
        private readonly IFittingInstrument _fi;
        public FeatureCommandCompletionInfo CompletionInfo;

        public FittingSide Side
        {
            // The side comes from the instrument itself; the constructor's side argument is not
            // stored.
            get { return _fi.Side.ToFittingSide(); }
        }

        public List<Exception> Exceptions = new List<Exception>();

        public FeatureCommandProxyWrapper(IFeatureCommandProxy proxy, IFittingInstrument fi, FittingSide side)
        {
            Proxy = proxy;
            _fi = fi;
        }

        public void BeginFeature()
        {
            // Only this instrument's slot is filled, and the feature is begun for its own side
            // alone.
            var fis = new Pair<IFittingInstrument>();
            fis[Side] = _fi;
            featureCommandServices = Proxy.BeginFeature(fis, Side);
        }

        public FeatureCommandCompletionResults EndFeature()
        {
            // Must follow BeginFeature; before it, the services passed on are null.
            return Proxy.EndFeature(featureCommandServices);
        }

        public void CancelFeature()
        {
            Proxy.CancelFeature(featureCommandServices);
        }
    }

}
