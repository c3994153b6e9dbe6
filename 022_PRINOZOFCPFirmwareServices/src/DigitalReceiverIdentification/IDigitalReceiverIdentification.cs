/*
 * Reads receiver identification data and checks or waits for receiver presence. It also raises a
 * presence-change event and sets the power level of a custom-cased receiver.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public interface IDigitalReceiverIdentification
{
    /// <summary>
    /// This overload and the next share their first three optional parameters, so a call that gives
    /// only those leaves the compiler to choose between them; pass the value-type array or a named
    /// allowUnprogrammedReceivers argument to choose explicitly.
    /// </summary>
    Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(
        bool confirmReceiverPresenceBeforeReading = true, CancellationToken cancellationToken = default, TimeSpan? maxWaitForReceiverPresent = default,
        params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes);
        
    Task<IDigitalReceiverData> ReadDigitalReceiverInformationAsync(
        bool confirmReceiverPresenceBeforeReading = true, CancellationToken cancellationToken = default, TimeSpan? maxWaitForReceiverPresent = default,
        bool allowUnprogrammedReceivers = false);

    Task<bool> GetIsReceiverPresentAsync(CancellationToken cancellationToken = default, TimeSpan? maxWaitForReceiverPresent = null);

    Task SubscribeToReceiverStatusChangedEventsIfNeededAsync();

    event EventHandler<bool> ReceiverPresentChanged;

    Task InitializeCustomCasedReceiverPowerSettingAsync(IDigitalReceiverData digitalReceiverData, ReceiverPowerLevel powerLevel, CustomCasedReceiverModel model);
}
