/*
 * Classifies programmers and defines the model of one programmer: a pair of device models, flags
 * for null, wireless and remote kinds, programmer information, and a replaceable connection whose
 * changes are announced through ProgrammerConnectionChanged. The model also acts as a connection
 * factory and is disposable. ProgrammerClassification is internal, so only code in this assembly
 * can use it.
 */
namespace ProFit.Framework.Communications
{
    using PRINOZO.FCP.Programmers;
    using ProFit.Framework.Communications.Connection;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Components;
    using System;

    internal enum ProgrammerClassification
    {
        /// <summary>
        /// Unknown is 0, the value of any classification that was never set.
        /// </summary>
        Unknown,
        NullProgrammer,
        RemoteProgrammer,
        WirelessBleProgrammer,
        WiredProgrammer
    }

    public interface IProgrammerModel : IProFitConnectionFactory, IDisposable
    {
        IReadOnlyPair<IDeviceModel> DeviceModels { get; }
        bool HasProgrammerConnection { get; }
        bool IsNullProgrammer { get; }
        bool IsProgrammerWireless { get; }
        /// <summary>
        /// IsZenrovioRemoteFittingProgrammer is one case of IsAnyRemoteFittingProgrammer.
        /// </summary>
        bool IsZenrovioRemoteFittingProgrammer { get; }
        bool IsAnyRemoteFittingProgrammer { get; }
        IProgrammerInformation ProgrammerInformation { get; }
        IProgrammerConnection ProgrammerConnection { get; }
        event EventHandler ProgrammerConnectionChanged;
        void SetProgrammerConnection(IProgrammerConnection programmerConnection);
        bool IsEitherSideInALiveFitting();
    }
}
