/*
 * The shared header plus one Record byte, with no frame list or ToString overload.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMmsSystemLongPeriodModalityV1 : IMmsBaseModalityV1
    {
        byte Record { get; }

    }
}
