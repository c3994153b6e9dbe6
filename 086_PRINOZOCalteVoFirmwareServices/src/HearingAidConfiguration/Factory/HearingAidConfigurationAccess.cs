/*
 * Reads and writes the marketed hearing aid configuration stored in the device's parameters.
 * Reading first asks the firmware for its configuration version and uses it to pick a
 * serialization version. Version 1 is deserialized and mapped to V2 values through the instrument
 * data provider, and version 3 is deserialized directly. Either result becomes a
 * MarketedHearingAidConfigurationKey; any other version throws. Writing serializes a
 * configuration, drops the ParameterSetStyle entry, writes the values with RAM mirrored to NVM,
 * and commits them.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory
{
    public class HearingAidConfigurationAccess : IHearingAidConfigurationAccess
    {
        [NeedsDependency]
        private readonly IInstrumentConfigurationProvider _dataProvider;

        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        [NeedsDependency]
        private readonly IFirmwareConfigurationCommand _firmwareConfigurationVersionCommand;

        [NeedsDependency]
        private readonly ParameterSerializerFactory _parameterSerializerFactory;

        /// <summary>
        /// Blocks the calling thread until the async read finishes.
        /// </summary>
        public IMarketedHearingAidConfigurationKey ReadHearingAidConfigurationKey()
        {
            return ReadHearingAidConfigurationKeyAsync().AwaitSynchronously();
        }

        public async Task<IMarketedHearingAidConfigurationKey> ReadHearingAidConfigurationKeyAsync()
        {
            var firmwareConfigVersion = await _firmwareConfigurationVersionCommand.GetFirmwareConfigurationVersionAsync(false).ConfigureAwait(false);

            int hacSerializationVersion;
            // A PlatformVersion of 0 carries no usable version information, so the serialization
            // version is inferred from which parameter names the device exposes.
            if (firmwareConfigVersion.PlatformVersion == 0) // Old piccolo devices didn't set this field
            {
                hacSerializationVersion =
                    MarketedHearingAidConfigurationSerializer.Common.GetHearingAidConfigurationSerializationVersion(
                        this._digitalParameterAccess.AvailableSimpleParameterNames.AsList());
            }
            else
            {
                hacSerializationVersion =
                    MarketedHearingAidConfigurationSerializer.Common.GetHearingAidConfigurationSerializationVersion(
                        firmwareConfigVersion);
            }

            // Only versions 1 and 3 are handled; any other value, including 2, throws
            // ArgumentOutOfRangeException.
            switch (hacSerializationVersion)
            {
                case 1:
                    // V1 data cannot be trusted without the product family parameter, so its
                    // absence is treated as an error rather than a default.
                    if (!_digitalParameterAccess.Contains(new ParameterIdentifier("MDA_ProductFamilyId")))
                    {
                        throw new InvalidOperationException("This hearing aid appears to be a V1 configuration, yet doesn't support the ProductFamilyID MDA parameter.");
                    }
                    var hacV1Serialization =
                        await _parameterSerializerFactory.DeserializeFromParameterAccessAsync<HearingAidConfigurationV1Serialization>(_digitalParameterAccess).ConfigureAwait(false);
                    // A family ID of 0 means there is no usable V1 identity, so no lookup is
                    // attempted.
                    if (hacV1Serialization.ProductFamilyID == 0)
                    {
                        throw new InvalidOperationException("This hearing aid has a ProductFamilyID of 0.  It is either unbranded, or it is not using V1 serialization.  You can check the MDA_AidState parameter to see whether it is branded or not.");
                    }

                    // The V1 IDs are not a key themselves; they are translated into catalog,
                    // marketing line and configuration IDs, and a null result means no match
                    // exists.
                    var configData =
                        _dataProvider.ConvertV1ConfigurationValuesIntoV2Values((int)hacV1Serialization.ProductFamilyID,
                            (int)hacV1Serialization.StyleID, (int)hacV1Serialization.MatrixOutput,
                            (int)hacV1Serialization.MatrixGain, (int)hacV1Serialization.CircuitFeaturePackageID,
                            (int)hacV1Serialization.ProductLineIncludeID);

                    if (configData == null)
                    {
                        throw new System.IO.InvalidDataException("Cannot find HearingAidConfiguration with IDs of: " +
                                                                 "(ProductFamilyID): " + hacV1Serialization.ProductFamilyID.ToString() + ", " +
                                                                 "(StyleID): " + hacV1Serialization.StyleID.ToString() + ", " +
                                                                 "(MatrixOutput/Gain): " + hacV1Serialization.MatrixOutput.ToString() + "/" + hacV1Serialization.MatrixGain.ToString() + ", " +
                                                                 "(CircuitFeaturePackageID): " + hacV1Serialization.CircuitFeaturePackageID.ToString());
                    }

                    // V1 data stores no side, so the key always gets Side.None; the CROS type is
                    // cast straight from its numeric ID.
                    var locMarketedHearingAidConfigurationKeyV1 = new MarketedHearingAidConfigurationKey(
                        configData.CatalogId, configData.MasterMarketingLineId, configData.HearingAidConfigurationId,
                        (Common.ComponentFramework.Data.CrosDeviceType)(int)hacV1Serialization.CrosDeviceTypeID,
                        Common.ComponentFramework.Data.Side.None);
                    return locMarketedHearingAidConfigurationKeyV1;

                case 3:
                    var hacV3Serialization =
                        await _parameterSerializerFactory.DeserializeFromParameterAccessAsync<HearingAidConfigurationV3Serialization>(_digitalParameterAccess).ConfigureAwait(false);
                    // V3 stores the key fields directly, including side and hardware parameter set
                    // style, which V1 cannot provide.
                    var locMarketedHearingAidConfigurationKeyV3 = new MarketedHearingAidConfigurationKey(
                        hacV3Serialization.CatalogId, hacV3Serialization.MasterMarketingLineId,
                        hacV3Serialization.HearingAidConfigurationId, hacV3Serialization.CrosDeviceTypeID.FromPiccoloEnumString(),
                        hacV3Serialization.Side.StringToSide(), hacV3Serialization.HardwareParameterSetStyle);
                    return locMarketedHearingAidConfigurationKeyV3;

                default:
                    throw new ArgumentOutOfRangeException(string.Format("Unknown MarketedHearingAidConfigurationSerializer version {0}", hacSerializationVersion));
            }
        }

        /// <summary>
        /// Only produces the parameter values; nothing is sent to the device.
        /// </summary>
        public DigitalInstrumentValues SerializeHearingAidConfiguration(IMarketedHearingAidConfiguration marketedHearingAidConfiguration,
                         FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            return MarketedHearingAidConfigurationSerializer.Common.SerializeHearingAidConfiguration(_parameterSerializerFactory, marketedHearingAidConfiguration,
                firmwareConfigurationVersion);
        }

        public Task WriteHearingAidConfigurationAsync(IMarketedHearingAidConfiguration marketedHearingAidConfiguration, FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            var values = SerializeHearingAidConfiguration(marketedHearingAidConfiguration, firmwareConfigurationVersion);
            // throw away ParameterSetStyle serialized from OSP, because it may be wonky (i.e. empty string, interfering with key-based sorting later)
            var psStyleKey = new ParameterIdentifier("System", "ParameterSetStyle");
            if (values.ContainsKey(psStyleKey))
            {
                values.Remove(psStyleKey);
            }
            // SetRamToNvmValue makes mirrored parameters take their NVM value in RAM too, so the
            // live state matches what was stored.
            _digitalParameterAccess.WriteValues(values,
                mirroredParameterOption: MirroredParameterOption.SetRamToNvmValue);
            // The returned task completes only after the commit does; callers must await it before
            // relying on the written values.
            return _digitalParameterAccess.CommitWritesAsync(true);
        }
    }
}
