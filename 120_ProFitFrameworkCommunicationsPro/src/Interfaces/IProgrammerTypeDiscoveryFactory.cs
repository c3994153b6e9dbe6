using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.ProgrammerManagement.Interfaces {
    /// <summary>
    /// Instantiates <see cref="IProgrammerTypeDiscovery"/>s that will each specifically handle 
    /// discovery of supported programmers.
    /// </summary>
    public interface IProgrammerTypeDiscoveryFactory {
        /// <summary>
        /// Returns an implementation of <see cref="IProgrammerTypeDiscovery"/> which is specifically
        /// designed to discover programmers of the specified type.
        /// </summary>
        IProgrammerTypeDiscovery CreateProgrammerTypeDiscovery(ProgrammerType type);
    }
}
