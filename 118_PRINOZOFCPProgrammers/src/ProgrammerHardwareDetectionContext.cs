using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// What a detection asks for: the communication methods and the programmer types wanted.
    /// </summary>
    public class ProgrammerHardwareDetectionContext
    {
        public ProgrammerHardwareDetectionContext(ProgrammerCommunicationMethods communicationMethods, ICollection<ProgrammerType> programmerTypes = null)
        {
            CommunicationMethods = communicationMethods;
            ProgrammerTypes = programmerTypes ?? new List<ProgrammerType>();
        }

        public ProgrammerCommunicationMethods CommunicationMethods { get; }

        public ICollection<ProgrammerType> ProgrammerTypes { get; }
    }
}
