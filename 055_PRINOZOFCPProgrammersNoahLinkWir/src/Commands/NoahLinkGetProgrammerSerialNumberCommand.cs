/*
 * Answers the serial number query with the string given at construction. The async method returns
 * an already completed task, so awaiting it never waits on the device.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.Commands;

namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    public class NoahLinkGetProgrammerSerialNumberCommand : IGetProgrammerSerialNumberCommand
    {
        public NoahLinkGetProgrammerSerialNumberCommand(string serialNumber)
        {
            ProgrammerSerialNumber = serialNumber;
        }

        public string ProgrammerSerialNumber { get; }

        public Task<string> GetProgrammerSerialNumberAsync() => Task.FromResult(ProgrammerSerialNumber);
    }
}
