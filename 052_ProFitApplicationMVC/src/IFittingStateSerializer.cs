/*
 * Carries one side of a fitting through XML text serialization. StoreObjectsToSerialize takes the
 * FittingModel and the Side to write, and the Deserialized properties expose what a read produced:
 * software version, fitting id, device and firmware data, audiogram and mode, formula, real-time
 * captures, comments and report images.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components.Xml;
using System;

namespace ProFit.Application.MVC
{
    public interface IFittingStateSerializer : IXmlTextSerializable
    {
        void StoreObjectsToSerialize(FittingModel fittingStateToSerialize, Side sideToSerialize);

        string SerializedDORMEREX2FittingSession { get; }

        string DeserializedFittingSoftwareVersion { get; }

        Guid DeserializedFittingId { get; }

        IMarketedHearingAidController DeserializedMHAC { get; }

        IVirtualHearingAidCompatibilityData CompatibilityData { get; }

        CrosDeviceType DeserializedCrosType { get; }

        FirmwareConfigurationVersion DeserializedFirmwareConfigurationVersion { get; }

        IAudiogram DeserializedAudiogram { get; }

        FittingFormulaName DeserializedFittingFormula { get; }

        bool DeserializedBinauralFitting { get; }

        AudiogramMode DeserializedAudiogramMode { get; }

        bool HacIsValid { get; }

        /// <summary>
        /// The same question IFittingCondition.WasSideOriginallyLive answers per side, here for the
        /// one deserialized side.
        /// </summary>
        bool DeserializedWasSideOriginallyLive { get; }

        RealTimeCaptureCollection DeserializedCapturedRealTimeData { get; }

        FirmwareVersion DeserializedFirmwareVersion { get; }

        /// <summary>
        /// Declared as int?, so a deserialized session may have no RIC cable size; check HasValue
        /// before use.
        /// </summary>
        int? DeserializedRicCableSize { get; }

        MonauralAutoFitOperationSessionData DeserializedAutoFitOperationSessionData { get; }

        string DeserializedFittingComments { get; }

        byte[] DeserializedAutoRealEarGraphImage { get; }

        byte[] DeserializedAutoRealEarLegendImage { get; }
    }
}
