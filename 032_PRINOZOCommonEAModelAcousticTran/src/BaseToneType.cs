/*
 * An enum of base tone kinds whose 22 members take implicit values 0 to 21 in declaration order.
 */
namespace PRINOZO.Common.EAModel.AcousticTranslations
{
    public enum BaseToneType
    {
        CapacitanceSwitchWakeUp,
        Cue,
        DTMFUnlock,
        DTMFLock,
        FollowUpReminder,
        GenericFail,
        LowBattery,
        MemChange,
        PhoneAlert,
        PowerDown,
        PowerOn,
        SelfDiagFailure,
        SelfDiagSuccess,
        TVSNoiseControlToggleOn,
        VCDecrease,
        VCIncrease,
        VCMax,
        VCMin,
        VCPosition,
        SineGenerator,
        StandBy,
        Telecoil
    }
}
