/*
 * Writes receiver and microphone sensitivity, each as a scalar baseline plus a spectrum
 * collection. It also sets the power level of a custom-cased receiver from receiver data that has
 * already been read.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification;

public interface IDigitalReceiverMemoryEncoder
{
    Task WriteReceiverAndMicrophoneSensitivityDataAsync(
        double receiverBaseline,
        double microphoneBaseline,
        IReadOnlyCollection<double> receiverSpectrum,
        IReadOnlyCollection<double> microphoneSpectrum);

    Task InitializeCustomCasedReceiverPowerSettingAsync(IDigitalReceiverData digitalReceiverData, ReceiverPowerLevel powerLevel, CustomCasedReceiverModel model);
}
