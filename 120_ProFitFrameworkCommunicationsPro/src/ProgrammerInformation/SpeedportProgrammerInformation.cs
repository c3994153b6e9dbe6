/*
 * Describes a wireless programmer of this type, whose connections can be found again through
 * discovery. Firmware details are fixed rather than queried: version null and supported true.
 */
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.SpeedPort;
using PRINOZO.Resources;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation;

public class SpeedportProgrammerInformation : PhysicalProgrammerInformation
{
    public SpeedportProgrammerInformation(IProgrammer programmer, IProgrammerDiscovery? discovery = null,
        IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
        : base(programmer, runtimeConfiguration, discovery) { }

    public SpeedportProgrammerInformation(string serializedProgrammer, IProgrammerDiscovery? discovery = null,
        IProgrammerRuntimeConfiguration? runtimeConfiguration = null)
        : base(serializedProgrammer, new SpeedportProgrammerDetector(), runtimeConfiguration, discovery) { }

    public override string DisplayName
    {
        get { return NGTranslationUtils.GetDormerex2String(DORMEREX2StringKeys.Speedport); }
    }

    public override string Port
    {
        get { return UITranslator.GetString(ProFitStringKeys.Wireless); }
    }

    /// <summary>
    /// Only the getter is overridden. Because isSupported is never null, reads never throw and the
    /// base query returns at once, FirmwareVersion returns null and IsSupported returns true, while
    /// values the base class stores are never read back.
    /// </summary>
    protected override (string? version, bool? isSupported) FirmwareInformation => (null, true);
}
