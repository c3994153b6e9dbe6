/*
 * Adapter handed to a result-processing strategy. It supplies a serializer, parameter access and a
 * memory-refresh command, plus settable inputs, flags, filters and gain curves.
 */
using System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;

public interface IProcessFeedbackCancellationResultsAdapter<T>
{
    IParameterSerializer<T> Serializer { get; }

    IDigitalParameterAccess ParameterAccess { get; }

    ILegacyRefreshMemoryCommand LegacyRefreshMemoryCommand { get; }

    /// <summary>
    /// This delegate takes the adapter itself, so the calculation can read Inputs and other state
    /// from the same instance and return MaxStableGainResults.
    /// </summary>
    Func<IProcessFeedbackCancellationResultsAdapter<T>, MaxStableGainResults> Calculations { get; }

    MaxStableGainInputs Inputs { get; set; }

    bool FBCInitializationComplete { get; set; }

    int CalFBCFilterDelay { get; set; }

    bool FeedbackCancellerAutoDelayEnable { get; set; }

    bool FBCInitAttempted { get; set; }

    double[] CalFBCStaticFilter { get; set; }
    double[] CalDirFBCStaticFilter { get; set; }
    double[] FBCMSGOmniOff { get; set; }
    double[] FBCMSGOmniOn { get; set; }
    double[] FBCMSGDirOff { get; set; }
    double[] FBCMSGDirOn { get; set; }
    int JMAWeightShift { get; }

    T PostFbcParameters { get; }
}
