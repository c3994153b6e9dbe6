/*
 * Codes model ids 0 to 17: speech enhancement at 0, null steering at 1, and sixteen spare ids from
 * 2 to 17.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum DnnModelIdDefaultSet
    {
        SpeechEnhancement = 0,
        NullSteering = 1,
        Spare1 = 2,
        Spare2 = 3,
        Spare3 = 4,
        Spare4 = 5,
        Spare5 = 6,
        Spare6 = 7,
        Spare7 = 8,
        Spare8 = 9,
        Spare9 = 10,
        Spare10 = 11,
        Spare11 = 12,
        Spare12 = 13,
        Spare13 = 14,
        Spare14 = 15,
        Spare15 = 16,
        Spare16 = 17,
    }
}
