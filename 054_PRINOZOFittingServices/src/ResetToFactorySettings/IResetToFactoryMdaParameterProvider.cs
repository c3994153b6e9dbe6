/*
 * Declares what a factory reset needs for its MDA parameters. This is the identifier of the
 * reset-in-progress flag, default values per shell code read through digital parameter access, the
 * IsScifAllowed value, and the parameters to preserve per shell code.
 */
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.FCP.Parameters.Interfaces;


namespace PRINOZO.Fitting.Services.ResetToFactorySettings
{
    public interface IResetToFactoryMdaParameterProvider
    {
        ParameterIdentifier IsResetSettingsInProgress { get; }

        DigitalInstrumentValues GetDefaultMdaParameters(
            ShellCode shellCode,
            IDigitalParameterAccess digitalParameterAccess
            );
       bool GetIsScifAllowedValue(
           IDigitalParameterAccess digitalParameterAccess);
        IReadOnlyList<ParameterIdentifier> GetMdaParametersToBePreserved(
            ShellCode shellCode);

    }
}
