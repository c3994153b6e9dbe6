/*
 * Returns the runtime configuration for a given programmer type.
 */
using PRINOZO.FCP.Programmers;

namespace ProFit.Framework.Communications.Interfaces;

public interface IProgrammerRuntimeConfigurationProvider
{
    IProgrammerRuntimeConfiguration GetProgrammerRuntimeConfiguration(ProgrammerType programmerType);
}
