/*
 * Declares how a firmware update gets parameter set values. It gives digital values for given
 * parameters under a target configuration version, an electro-acoustic model and a digital
 * parameter access, and anchored values under a configuration version alone.
 */
using JetBrains.Annotations;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public interface IParameterSetValueProvider
    {
        /// <summary>
        /// Only this method marks its parameter list NotNull, a JetBrains annotation checked by
        /// static analysis.
        /// </summary>
        DigitalInstrumentValues GetDigitalParameterSetValues( [NotNull] IEnumerable<ParameterIdentifier> parameters, FirmwareConfigurationVersion targetFirmwareConfigurationVersion, IElectroAcousticModel targetElectroAcousticModel, IDigitalParameterAccess digitalParameterAccess);
        AnchoredInstrumentValues GetAnchoredParameterSetValues( IEnumerable<ParameterIdentifier> parameters, FirmwareConfigurationVersion targetFirmwareConfigurationVersion);
    }
}
