using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>Contains progress information for a feature command.</summary>
    public class FeatureCommandProgressArgs : EventArgs
    {
        /// <summary>
        /// Every field is optional; null means the reporter did not supply that piece of progress.
        /// </summary>
        private double? _PercentComplete;
        private string _ProgressDescription;
        private FittingSide? _Side;

        /// <summary>Create an instance of this class.</summary>
        /// <param name="progressDescription">Relays feature-specific information related to progress.  It should explain what is happening during the command's operation.</param>
        public FeatureCommandProgressArgs(string progressDescription) : this(progressDescription, null, null) { }

        /// <summary>Create an instance of this class.</summary>
        /// <param name="progressDescription">Relays feature-specific information related to progress.  It should explain what is happening during the command's operation.</param>
        /// <param name="percentComplete">A value (0 - 100) indicating how much of the feature command has been completed based on how the feature was implemented.</param>
        public FeatureCommandProgressArgs(string progressDescription, double? percentComplete) : this(progressDescription, percentComplete, null) { }

        /// <summary>Create an instance of this class.</summary>
        /// <param name="progressDescription">Relays feature-specific information related to progress.  It should explain what is happening during the command's operation.</param>
        /// <param name="side">Defines which side the feature command is reporting progress for.</param>
        public FeatureCommandProgressArgs(string progressDescription, FittingSide side) : this(progressDescription, null, side) { }

        /// <summary>Create an instance of this class.</summary>
        /// <param name="percentComplete">>A value (0 - 100) indicating how much of the feature command has been completed based on how the feature was implemented.</param>
        /// <param name="side">Defines which side the feature command is reporting progress for.</param>
        public FeatureCommandProgressArgs(double? percentComplete, FittingSide side) : this(string.Empty, percentComplete, side) { }

        /// <summary>
        /// This is the only constructor that can leave both the percentage and the side null at
        /// once.
        /// </summary>
        internal FeatureCommandProgressArgs(string progressDescription, double? percentComplete, FittingSide? currentSide)
        {
            _ProgressDescription = progressDescription;
            _PercentComplete = percentComplete;
            _Side = currentSide;
        }

        /// <summary>A value (0 - 100) indicating how much of the feature command has been completed based on how the feature was implemented.</summary>
        public double? PercentComplete { get { return _PercentComplete; } }
        /// <summary>Relays feature-specific information related to progress.  It should explain what is happening during the command's operation.</summary>
        public string ProgressDescription { get { return _ProgressDescription; } }
        /// <summary>Defines which side the feature command is reporting progress for.</summary>
        public FittingSide? Side { get { return _Side; } }
    }

    /// <summary>Contains the exception that was eaten during completion of the feature command and a human readable error message that describes the exception and feature command.</summary>
    public class UnexpectedExceptionEatenEventArgs : EventArgs
    {
        private Exception _Exception;
        private string _ErrorMessage;

        /// <summary>Create an instance of this class.</summary>
        /// <param name="exception">Represents the exception that was eaten during a feature command.</param>
        /// <param name="errorMessage">Provides a human readable description of the consent and context of the eaten exception.</param>
        public UnexpectedExceptionEatenEventArgs(Exception exception, string errorMessage)
        {
            _Exception = exception;
            _ErrorMessage = errorMessage;
        }

        /// <summary>Represents the exception that was eaten during a feature command.</summary>
        public Exception Exception { get { return _Exception; } }
        /// <summary>Provides a human readable description of the consent and context of the eaten exception.</summary>
        public string ErrorMessage { get { return _ErrorMessage; } }
    }


    /// <summary>Relays information about the status of a feature command that completes due to cancellation or time-out.</summary>
    public class TimedOutEventArgs : EventArgs
    {
        /// <summary>True if a command timed out.</summary>
        public readonly bool timedOut;

        /// <summary>Construct an instance.</summary>
        /// <param name="timedOut">Indicates if a command timed out.</param>
        public TimedOutEventArgs(bool timedOut)
        {
            // False means the command completed or was cancelled without timing out; the executor
            // cancels only when this is true.
            this.timedOut = timedOut;
        }
    }

}
