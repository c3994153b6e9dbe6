/*
 * Declares a serializable service that loads bonded and broadcast device lists, exposes them
 * read-only with a change event for each, enters and leaves pairing mode, and removes entries.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.LEAudioDevice
{
    public interface ILEAudioDeviceService : IFittingService, ISerializable
    {
        event System.EventHandler BondedDevicesChanged;

        event System.EventHandler BroadcastDevicesChanged;

        /// <summary>
        /// Both list flags default to true.
        /// </summary>
        Task InitializeDeviceListsAsync(bool includeBondedList = true, bool includeBroadcastList = true);

        Task SubscribeToListChangedEventsAsync();

        IReadOnlyList<IBondedDevice> BondedDevices { get; }

        IReadOnlyList<IBroadcastDevice> BroadcastDevices { get; }
        
        Task EnterPairingModeAsync();
        
        Task ExitPairingModeAsync();
        
        /// <summary>
        /// Each list has two removal overloads, one by list index and one by device object, and
        /// each reports its outcome as a bool.
        /// </summary>
        Task<bool> RemoveBroadcastDeviceAsync(int index);
        
        Task<bool> RemoveBroadcastDeviceAsync(IBroadcastDevice device);
        
        /// <summary>
        /// Only bonded removal has a support flag; broadcast removal has no counterpart.
        /// </summary>
        bool SupportsRemovingBondedDevices { get; }
        
        Task<bool> RemoveBondedDeviceAsync(int index);
        
        Task<bool> RemoveBondedDeviceAsync(IBondedDevice device);

        /// <summary>
        /// Whether one connection addresses the aids of both sides (the communications tasks of 111 then send their
        /// commands for each side).
        /// </summary>
        bool IsAddressableDevice { get; }
    }
}
