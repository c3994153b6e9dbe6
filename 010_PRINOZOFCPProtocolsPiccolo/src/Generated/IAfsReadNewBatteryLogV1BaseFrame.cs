/*
 * Base of a new-battery log record, with casts to the default and V1a layouts and to their
 * base-frame forms.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAfsReadNewBatteryLogV1BaseFrame : IAfsReadNewBatteryLogV1Frame
    {
        IAfsReadNewBatteryLogV1DefaultFrame AsDefaultFrame();
        IAfsReadNewBatteryLogV1NewBatteryV1aFrame AsNewBatteryV1aFrame();
        IAfsReadNewBatteryLogV1DefaultBaseFrame AsDefaultBaseFrame();
        IAfsReadNewBatteryLogV1NewBatteryBaseFrame AsNewBatteryBaseFrame();
    }
}
