/*
 * A command that sets an SWM output value from a pin number and a pin value, both single bytes; it
 * returns no data.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiSetSwmOutputValueV1Command : IIsSupportedCommand
    {
        Task SetSwmOutputValueAsync(byte pinNumber, byte pinValue);
        IPiccoloCommand<INullResponse> CreateCommand(byte pinNumber, byte pinValue);
        
    }
}
