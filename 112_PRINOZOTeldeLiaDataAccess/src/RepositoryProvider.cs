using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.DataAccess
{
    /// <summary>
    /// A factory of one repository (usually a connection provider) for a repository binding context.
    /// </summary>
    public abstract class RepositoryProvider : ComponentFactory<RepositoryBindingContext>
    {
    }
}
