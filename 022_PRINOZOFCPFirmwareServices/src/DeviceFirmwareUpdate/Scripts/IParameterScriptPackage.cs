/*
 * A parameter script package: elements are added one at a time, read back by opcode and serialized
 * with GetParameterScriptPackageBytes; it also reports an estimated target script length and any
 * migration parameter set.
 */
using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.ScriptElements;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts
{
    public interface IParameterScriptPackage
    {
        bool TryGetScriptElementsByOpcode(DfuGetScriptOpcodes opcode, out IReadOnlyCollection<IParameterScriptElement> scriptElements);
        void AddScriptElement(IParameterScriptElement scriptElement);
        int EstimatedTargetImageScriptDataLength { get; }
        IReadOnlyList<byte> GetParameterScriptPackageBytes();
        ScriptParameterSet MigrationParameterSetIfAvailable { get; }
    }
}
