/*
 * Adds wired discovery to the communications manager: starting it, stopping it per side, storing
 * and reading each side's discovered aid data, and reading a wired instrument.
 */
namespace ProFit.Framework.Communications
{
    using PRINOZO.Common.ComponentFramework.Data;
    using ProFit.Framework.Components;
    using System;
    using ProFit.Framework.Communications.Interfaces;

    public interface IWiredCommunicationsManager : ICommunicationsManager
    {
        void StartWiredDiscovery();

        /// <summary>
        /// retainState defaults to false, and an overload accepts either a FittingSide or a Side.
        /// </summary>
        void StopWiredDiscovery(FittingSide side, bool retainState = false);
        void StopWiredDiscovery(Side side, bool retainState = false);

        /// <summary>
        /// Changes to wired discovery data are raised as a pair of fitting side and data.
        /// </summary>
        event EventHandler<(FittingSide side, IWiredAidDiscoveryData data)> WiredAidDiscoveryDataChanged;

        void SetWiredAidDiscoveryData(Side side, IWiredAidDiscoveryData data);

        IWiredAidDiscoveryData GetWiredAidDiscoveryData(Side side);

        void ReadWiredInstrument(Side side);
    }
}
