/*
 * Declares an asynchronous read of a programmer's serial number, plus a property that holds it.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Commands
{
    public interface IGetProgrammerSerialNumberCommand
    {
        string ProgrammerSerialNumber { get; }

        Task<string> GetProgrammerSerialNumberAsync();
    }
}
