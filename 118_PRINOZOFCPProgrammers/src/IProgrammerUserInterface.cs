using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.UserInterface;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Represents functionality for managing user interface states associated with a programmer and its device connection.
    /// </summary>    
    public interface IProgrammerUserInterface : IDisposable
    {
        /// <summary>
        /// Updates the user interface state for a specified side or both sides.
        /// </summary>
        /// <param name="leftSide">The programmer left side UI state. Pass <see langword="null">null</see> to leave the state unchanged.</param>
        /// <param name="rightSide">The programmer right side UI state. Pass <see langword="null">null</see> to leave the state unchanged.</param>
        /// <param name="overrideAutomaticUpdates">
        /// <see langword="true">true</see> to temporarily mask automatic UI state change updates
        /// associated with the updated sides until the next method call executes
        /// where <paramref name="overrideAutomaticUpdates"/> is false,
        /// at which point automatic updates are re-activated. 
        /// By default programmer side user interface states are automatically updated
        /// for connections depending on if the connection is disconnected or connected (e.g. zenrovio aid).
        /// This behavior may not be desirable when client wants to maintain a given user interface state
        /// while performing some process during which the connection may change briefly.
        /// Client will be responsible for resetting automatic updates after using this feature.
        /// </param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task UpdateUserInterfaceStateAsync(ProgrammerUiState? leftSide, ProgrammerUiState? rightSide, bool overrideAutomaticUpdates = false);

        /// <summary>
        /// Masks automatic user interface updates for a specified side.
        /// Use <see cref="TryAddOrUpdateConnectionAssociationWithSideAsync(IDeviceConnection, Side, bool)"/>
        /// to re-activate automatic updates for a given side.
        /// </summary>
        /// <param name="sideToMask">The side to mask.</param>
        void MaskChangesToSideUntilOverriddenOrAssociatedWithConnection(Side sideToMask);

        /// <summary>
        /// Updates the programmer user interface state for a given connection (matching for the connection side) if automatic updates are enabled.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="state">The state.</param>
        /// <returns>A task that represents the asynchronous operation. The task result contains <see langword="true">true</see> if the state was updated.</returns>
        Task<bool> TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(IDeviceConnection connection, ProgrammerUiState state);        

        /// <summary>
        /// Creates an association between the specified programmer user interface and a <see cref="IDeviceConnection"/>
        /// registers the connection with the specified <see cref="Side"/>
        /// updates the programmer user interface for the side.  State will be overridden by <see cref="TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(IDeviceConnection, ProgrammerUiState)"/>
        /// previously registered connection on this <see cref="ProgrammerUserInterface"/> instance, the previous connection if disconnected will be marked, and the state cleared. If connected, state is not reset.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="side">The side.</param>
        /// <param name="enableAutomaticUserInterfaceUpdatesForSide">
        /// <para><see langword="true">true</see> to enable automatic updates; <see langword="false">false</see> to keep updates masked if they were masked. By default,
        /// this function will not automatically enable updates for the side (since UI can be altered at any time behind the scenes
        /// without regard for connections).</para>
        /// <para>This flag can/should be set back to false by calling <see cref="MaskChangesToSideUntilOverriddenOrAssociatedWithConnection(Side)"/></para>
        /// </param>
        /// <remarks>If the specified association already exists and <paramref name="connection"/> is not disconnected,
        /// then state is not reset for the specified <paramref name="side"/>.</remarks>
        Task<bool> TryAddOrUpdateConnectionAssociationWithSideAsync(IDeviceConnection connection, Side side, bool enableAutomaticUserInterfaceUpdatesForSide = false);

        /// <summary>
        /// Removes the connection from whichever side holds it.
        /// </summary>
        void RemoveConnectionAssociationWithAnySide(IDeviceConnection connection);

        /// <summary>
        /// Resets the state for side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="targetState">The target state.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        Task ResetStateForSideAsync(Side side, ProgrammerUiState? targetState = default);
    }
}
