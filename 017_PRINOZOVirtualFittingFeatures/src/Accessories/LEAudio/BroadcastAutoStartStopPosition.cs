/*
 * String-based enumeration of broadcast auto start/stop positions: two static instances carrying
 * "AutoStartOn" and "AutoStartOff", built through the base class's string constructor, beside a
 * public parameterless constructor.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories.LEAudio
{
    public class BroadcastAutoStartStopPosition : StringEnumerationBase<BroadcastAutoStartStopPosition>
    {
        public BroadcastAutoStartStopPosition()
        {
        }

        public BroadcastAutoStartStopPosition(string position) : base(position)
        {
        }
        
        public static BroadcastAutoStartStopPosition AutoStartOn { get; } = new BroadcastAutoStartStopPosition("AutoStartOn");

        public static BroadcastAutoStartStopPosition AutoStartOff { get; } = new BroadcastAutoStartStopPosition("AutoStartOff");
    }
}
