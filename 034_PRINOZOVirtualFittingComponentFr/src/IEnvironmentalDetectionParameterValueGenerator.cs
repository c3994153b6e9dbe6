/*
 * Declares one call that builds digital instrument values for the requested parameter identifiers.
 * It works from the electroacoustic model, acoustic view conversion data, the fit depth, a
 * provider of the environmental detection identifiers, and the channel and hearing aid
 * configurations.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AEC;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
    /// <summary>
    /// Produces the environmental detection calibration parameter values of a hearing aid from its acoustic model.
    /// </summary>
    public interface IEnvironmentalDetectionParameterValueGenerator
    {
        DigitalInstrumentValues GenerateParameterValues(IList<ParameterIdentifier> identifiersToGenerate, IAcousticViewConversionDataProvider acousticViewConversionDataProvider, FitDepth fitDepth, IEnvironmentalDetectionParameterIdentifierProvider environmentalDetectionParameterIdentifierProvider, IElectroAcousticModel electroAcousticModel, IChannelConfiguration channelConfiguration, IHearingAidConfiguration hearingAidConfiguration);
    }
}
