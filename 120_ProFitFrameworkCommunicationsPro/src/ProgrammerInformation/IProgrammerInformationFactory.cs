/*
 * Turns either a detected IProgrammer or an ISavedProgrammer into an IProgrammerInformation;
 * ProgrammerTypeDiscovery uses the first overload for newly detected devices.
 */
using PRINOZO.FCP.Programmers;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Communications.ProgrammerManagement.ProgrammerInformation {
    public interface IProgrammerInformationFactory {
        IProgrammerInformation GetProgrammerInformation(IProgrammer programmer);
        IProgrammerInformation GetProgrammerInformation(ISavedProgrammer savedProgrammer);
    }
}
