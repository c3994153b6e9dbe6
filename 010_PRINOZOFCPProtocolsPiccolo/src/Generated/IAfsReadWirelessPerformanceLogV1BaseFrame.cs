/*
 * Base of a wireless performance log record, with casts to the periodic and startup layouts, each
 * in V1 and V2 form, plus their shared base forms.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadWirelessPerformanceLogV1BaseFrame : IAfsReadWirelessPerformanceLogV1Frame
    {
        IAfsReadWirelessPerformanceLogV1PeriodicFrame AsPeriodicFrame();
        IAfsReadWirelessPerformanceLogV1PeriodicV2Frame AsPeriodicV2Frame();
        IAfsReadWirelessPerformanceLogV1StartupFrame AsStartupFrame();
        IAfsReadWirelessPerformanceLogV1StartupV2Frame AsStartupV2Frame();
        IAfsReadWirelessPerformanceLogV1PeriodicBaseFrame AsPeriodicBaseFrame();
        IAfsReadWirelessPerformanceLogV1StartupBaseFrame AsStartupBaseFrame();
    }
}
