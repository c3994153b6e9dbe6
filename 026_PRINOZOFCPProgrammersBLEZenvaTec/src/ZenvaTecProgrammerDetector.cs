using PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec;

public class ZenvaTecProgrammerDetector :
    BleProgrammerDetector<ZenvaTecProgrammer, ZenvaTecProgrammerConnection, ZenvaTecTransceiverFactory>
{
    #region Overridden properties

    protected override ProgrammerType ProgrammerTypeName => ProgrammerType.ZenvaTec;

    #endregion

    #region Overridden methods

    protected override ZenvaTecProgrammer CreateProgrammer(BleTransceiverInfo info)
    {
        // The entry is offered as a fixed "ZenvaTec" transceiver rather than discovered, so every
        // programmer built here wraps that one entry.
        return new ZenvaTecProgrammer(info);
    }

    public override IProgrammer DeserializeProgrammer(string serialized)
    {
        // The serialized text is ignored: any input, including null or empty, yields a programmer
        // for the fixed ZenvaTec entry.
        return new ZenvaTecProgrammer(ZenvaTecTransceiverFactory.ZenvaTecTranceiverInfo);
    }

    #endregion
}
