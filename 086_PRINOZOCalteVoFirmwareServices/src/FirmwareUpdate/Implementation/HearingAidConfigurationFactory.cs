using System;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.TeldeLia;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using JetBrains.Annotations;
namespace PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation
{
    /// <summary>
    /// Easily create the currently programming values for a device.
    /// </summary>
    public class HearingAidConfigurationFactory : IHearingAidConfigurationFactory
    {
        /// <summary>
        /// Main cache where hearing aid configurations are set, and can be retrieved, for reuse.
        /// </summary>
        private readonly IApplicationCache _applicationCache;

        /// <summary>
        /// used to get the hearing aid configuration
        /// </summary>
        [NeedsDependency]
        private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        /// <summary>
        /// for conversion
        /// </summary>
        [NeedsDependency]
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="HearingAidConfigurationFactory" /> class.
        /// </summary>
        /// <param name="applicationCacheOverride">allow cache override</param>
        public HearingAidConfigurationFactory(IApplicationCache applicationCacheOverride = null)
        {
            // Without an override the shared common cache is used, so configurations are reused
            // across instances.
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
        }

        /// <summary>
        /// Creates a new configuration instance; generally this will only go out to the device once to get the necessary data.
        /// </summary>
        /// <param name="instrumentValues">allow instrument values to be passed in, this is for recovery</param>
        /// <returns>an awaitable task of a configuration described by the instanced transport.</returns>
        public async Task<IHearingAidConfiguration> CreateAidConfigurationAsync(
            DigitalInstrumentValues instrumentValues = null)
        {
            IHearingAidConfigurationKey code = null;
            // Supplied instrument values, used for recovery, take priority over reading the key
            // from the device.
            if (instrumentValues != null)
            {
                // A null result means the values hold no V1 configuration, and the device read
                // below is used instead.
                var ext= HearingAidConfigurationV1Serialization.FromInstrumentValues(instrumentValues);
                if (ext != null)
                {
                    // Stored V1 IDs are translated into a V2 configuration ID; the match must
                    // exist or the values are unusable.
                    var data =_instrumentConfigurationProvider.ConvertV1ConfigurationValuesIntoV2Values(
                        (int)ext.ProductFamilyID,
                        (int)ext.StyleID,
                        (int)ext.MatrixOutput,
                        (int)ext.MatrixGain,
                        (int)ext.CircuitFeaturePackageID,
                        (int)ext.ProductLineIncludeID);

                    if (data == null)
                    {
                        // Failing here prevents a recovery falling back to whatever configuration
                        // is currently on the device.
                        throw new InvalidDataException(
                            "Cannot find HearingAidConfiguration with IDs of: " + ext.ProductFamilyID + ", " +
                            ext.StyleID + ", " + ext.MatrixOutput + "/" + ext.MatrixGain + ", " +
                            ext.CircuitFeaturePackageID);
                    }
                    // A missing CROS device type becomes the enum default; the side is always the
                    // default Side.
                    var crosDeviceType = instrumentValues.GetCrosDeviceType().GetValueOrDefault();
                    code = new HearingAidConfigurationKey(data.HearingAidConfigurationId,
                        crosDeviceType, default(Side), null);
                }
            }

            if (code == null)
            {
                // Reached when no values were given or they held no V1 configuration, and this
                // reads from the device.
                code = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            }
            return PRINOZO.TeldeLia.DataAccess.HearingAidConfigurationFactory.Common.CreateHearingAidConfiguration(
                code,
                _instrumentConfigurationProvider,
                _applicationCache);
        }
    }
}
