/*
 * Builds the device model for one side by classifying the communications manager's programmer and
 * creating the matching DeviceModel subclass. Every branch gets the same side, patient data
 * provider and session-flag delegate. It also gets a new connection manager factory built from the
 * programmer model and a new reconnect plan for that side. Unclassifiable programmers end in an
 * ArgumentException that names the programmer type.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications;

public class DeviceModelFactory : IDeviceModelFactory
{
    private readonly IPatientDataProvider _patientDataProvider;
    private ICommunicationsUI _communicationsUI;

    public DeviceModelFactory(IPatientDataProvider patientDataProvider, ICommunicationsUI communicationsUI)
    {
        _patientDataProvider = patientDataProvider;
        _communicationsUI = communicationsUI;
    }

    public DeviceModel GetDeviceModel(Side side, ICommunicationsManager communicationsManager)
    {
        // Passing this local function instead of the current flag value lets each model read the
        // UI's fitting-session state at the moment it asks, not only at creation.
        bool GetIsInFittingSession()
        {
            return _communicationsUI.IsInFittingSession;
        }

        var programmerModel = communicationsManager.ProgrammerModel;
        var deviceConnectionManagerFactory = new DeviceConnectionManagerFactory(programmerModel); 
        var reconnectHearingAidPlan = new DefaultReconnectHearingAidPlan(side, _communicationsUI);

        // Unknown falls to the discard arm and throws. The wired arm converts the manager with
        // 'as', so it passes null if the manager does not implement IWiredCommunicationsManager.
        return GetProgrammerClassification(programmerModel) switch
        {
            ProgrammerClassification.NullProgrammer => new SimulatorDeviceModel(side, communicationsManager, _patientDataProvider, reconnectHearingAidPlan,
                                                                                deviceConnectionManagerFactory, GetIsInFittingSession),
            ProgrammerClassification.RemoteProgrammer => new RemoteDeviceModel(side, communicationsManager, _patientDataProvider, reconnectHearingAidPlan,
                                                                               deviceConnectionManagerFactory, GetIsInFittingSession),
            ProgrammerClassification.WirelessBleProgrammer => new WirelessDeviceModel(side, communicationsManager, _patientDataProvider, reconnectHearingAidPlan,
                                                                                      deviceConnectionManagerFactory, GetIsInFittingSession),
            ProgrammerClassification.WiredProgrammer => new WiredDeviceModel(side, communicationsManager as IWiredCommunicationsManager, _patientDataProvider,
                                                                             reconnectHearingAidPlan, deviceConnectionManagerFactory, GetIsInFittingSession),
            _ => throw new ArgumentException(FormattableString.Invariant($"Unsupported programmer type: {programmerModel.ProgrammerInformation.ProgrammerType}"), nameof(programmerModel))
        };
    }

    /// <summary>
    /// The checks run in priority order and the first match wins. For example, a programmer that is
    /// both remote and wireless is classified as RemoteProgrammer.
    /// </summary>
    private static ProgrammerClassification GetProgrammerClassification(IProgrammerModel programmerModel)
    {
        if (programmerModel.IsNullProgrammer)
        {
            return ProgrammerClassification.NullProgrammer;
        }

        if (programmerModel.IsZenrovioRemoteFittingProgrammer)
        {
            return ProgrammerClassification.RemoteProgrammer;
        }

        if (programmerModel.IsProgrammerWireless)
        {
            return ProgrammerClassification.WirelessBleProgrammer;
        }

        // The programmer type is read only when none of the three flags is set. Types other than
        // the three listed give Unknown.
        var programmerType = programmerModel.ProgrammerInformation.ProgrammerType;

        if (programmerType == ProgrammerType.Speedport ||
            programmerType == ProgrammerType.HiPro ||
            programmerType == ProgrammerType.NoahlinkWired)
        {
            return ProgrammerClassification.WiredProgrammer;
        }

        return ProgrammerClassification.Unknown;
    }
}
