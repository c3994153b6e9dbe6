/*
 * Creates an active programmer from programmer information and a callback supplying the
 * communications UI.
 */
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.ProgrammerManagement.Interfaces {
    public interface IActiveProgrammerFactory {
        IActiveProgrammer CreateActiveProgrammer(IProgrammerInformation programmerInformation, Func<ICommunicationsUI> getCommunicationsUi);
    }
}
