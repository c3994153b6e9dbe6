using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP
{
    /// <summary>
    /// A device command set that builds further components on its own commands: the new components get
    /// their dependencies resolved against the set's commands, and private commands only serve as dependencies.
    /// </summary>
    public interface IBuildDependentCommandSet
    {
        DependencyResolvingContainer BuildDependentCommandSet(object[] commands, ICategorizedLogger logger, object[] privateCommands);
    }
}
