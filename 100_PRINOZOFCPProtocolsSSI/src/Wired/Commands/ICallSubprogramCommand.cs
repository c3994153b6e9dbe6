/*
 * Asynchronously calls a subprogram at a 16-bit address and returns no result.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands
{
    public interface ICallSubprogramCommand
    {
        Task CallSubprogramAsync(ushort address);
    }
}
