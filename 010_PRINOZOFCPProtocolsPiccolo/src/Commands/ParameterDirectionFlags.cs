/*
 * Parameter direction bits; Bidirectional is Input | Output, value 3.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum ParameterDirectionFlags
    {
        None = 0,
        Input = 1 << 0,
        Output = 1 << 1,
        Bidirectional = Input | Output
    }
}
