/*
 * Asynchronously produces the migration script for a target firmware as lists of script elements
 * grouped by opcode, working from the source device's values, the target factory settings and
 * defaults, and the set of source parameters to preserve.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
   /// <summary>
   /// Generates logical script elements suitable for a script package and the full script package itself.
   /// </summary>
    public interface IDeviceFirmwareUpdateMigrationScriptGenerator
    {
        /// <summary>
        /// targetValueOverrides is optional and defaults to null; the returned dictionary is keyed
        /// by DfuGetScriptOpcodes and holds a mutable list of elements for each key.
        /// </summary>
        Task<IDictionary<DfuGetScriptOpcodes, IList<IParameterScriptElement>>> GetParameterScriptForTargetFirmwareUpdateAsync(
            DigitalInstrumentValues sourceInstrumentValues,
            DigitalInstrumentValues targetVirtualHearingAidFactorySettingsInstrumentValues,
            DigitalInstrumentValues targetFirmwareDefaults,
            ILogicalEntityPreservationSet sourceParametersToPreserve,
            DigitalInstrumentValues targetValueOverrides = null);
    }
}
