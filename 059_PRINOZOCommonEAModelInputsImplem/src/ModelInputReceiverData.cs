/*
 * Keeps three receiver spectra that can only be replaced all together. The constructor raises no
 * event.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.EAModel.Inputs.Implementation
{
    /// <summary>
    /// Holds the receiver's spectra; replacing them raises ModelChanged once.
    /// </summary>
    public class ModelInputReceiverData : IMutableModelInputReceiverData, IModelChangeNotifier
    {
        public ModelInputReceiverData(Spectrum receiverSensitivity, Spectrum hearClear2Response, Spectrum systemSaturation)
        {
            ReceiverSensitivity = receiverSensitivity;
            HearClear2Response = hearClear2Response;
            SystemSaturation = systemSaturation;
        }

        public Spectrum ReceiverSensitivity { get; private set; }

        public Spectrum HearClear2Response { get; private set; }

        public Spectrum SystemSaturation { get; private set; }

        /// <summary>
        /// The parameter order differs from the constructor's. All three values are assigned before
        /// the single event, so handlers never see a mix of old and new. The event fires even when
        /// nothing changed.
        /// </summary>
        public void SetAllReceiverData(Spectrum hearClear2Response, Spectrum systemSaturation, Spectrum receiverSensitivity)
        {
            HearClear2Response = hearClear2Response;
            SystemSaturation = systemSaturation;
            ReceiverSensitivity = receiverSensitivity;
            ModelChanged?.Invoke(this, new ModelChangedEventArgs());
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
