namespace PRINOZO.Fitting.Services.AnsiTest
{
    using System.Threading.Tasks;
    using Common.ComponentFramework.Data;
    using Framework;
    using System;
    using VirtualFitting.ComponentFramework.Data;
    using VirtualFitting.Services.FullOnGain;

    /// <summary>
    /// Provides functionality required for AnsiTest operation.
    /// </summary>
    public interface IAnsiTestService : IFittingService
    {
        /// <summary>
        /// Gets the serialization for pre test mode.
        /// </summary>
        /// <returns>A task that upon completion has returned the serialization for pre test mode.</returns>
        [Obsolete("Call either GetLivePreTestModeSerializationAsync or GetVirtualPreTestModeSerialization instead.", true)]
        Task<ReadOnlyModeledInstrumentValues> GetPreTestModeSerializationAsync();

        /// <summary>
        /// Gets the serialization for pre test mode.
        /// </summary>
        /// <returns>A task that upon completion has returned the serialization for pre test mode.</returns>
        Task<LiveFittingAidState> GetLivePreTestModeSerializationAsync();

        /// <summary>
        /// Gets the serialization for pre test mode using the available ILogicalParameterAccess objects.
        /// </summary>
        /// <returns>The serialization for pre test mode.</returns>
        VirtualFittingAidState GetVirtualPreTestModeSerialization();

        /// <summary>
        /// Enters test mode asynchronously.
        /// </summary>
        /// <param name="testMode">The test mode to enter.</param>
        /// <param name="fullOnGainParameterService">(Optional) The full on gain parameter service to use.</param>
        /// <returns>A task that upon completion has entered test mode.</returns>
        Task<double> EnterTestModeAsync(TestMode testMode, IFullOnGainParameterService fullOnGainParameterService = null);

        /// <summary>
        /// Exits test mode asynchronously.
        /// </summary>
        /// <param name="virtualFittingAidState">The serialization to use while exiting test mode.</param>
        /// <returns>A task that upon completion has exited test mode.</returns>
        Task ExitTestModeAsync(VirtualFittingAidState virtualFittingAidState);

        /// <summary>
        /// Exits test mode asynchronously.
        /// </summary>
        /// <param name="liveFittingAidState">The virtual fitting state to use while exiting test mode.</param>
        /// <returns>A task that upon completion has exited test mode.</returns>
        Task ExitTestModeAsync(LiveFittingAidState liveFittingAidState);

        /// <summary>
        /// Exits test mode asynchronously in the scenario that a read has to be aborted prior to exiting test mode.
        /// </summary>
        /// <param name="targetForBestFit">The target for best fit.</param>
        /// <returns>A task that upon completion has exited test mode.</returns>
        Task ExitTestModeDuringReadAsync(ITarget targetForBestFit);

        /// <summary>
        /// Gets the reference test mode gain level.
        /// </summary>
        /// <value>The reference test mode gain level.</value>
        double ReferenceTestModeGainLevel { get; }
    }

    /// <summary>
    /// The test modes.
    /// </summary>
    public enum TestMode
    {
        /// <summary>
        /// Indicates maximum user gain will be used.
        /// </summary>
        FullOnGain = 0,

        /// <summary>
        /// Indicates user volume control gain will be used.
        /// </summary>
        UserGain = 1,

        /// <summary>
        /// Indicates reference test gain will be used.
        /// </summary>
        ReferenceTestGain = 2,

        // 096 HearingAidTest: the test view's names; its 2 cc full-on-gain (FOG) test is the
        // service's full-on gain, beside the bias-tone and 0.4 cc tests
        Ansi294BiasTone = 3,
        Ansi294_212Fog = FullOnGain,
        Ansi294_412Fog = 5,
    }
}
