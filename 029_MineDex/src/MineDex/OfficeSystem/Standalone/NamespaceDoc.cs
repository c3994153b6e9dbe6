namespace MineDex.OfficeSystem.Standalone
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    ///     Class that exists solely to provide documentation for the MineDex.OfficeSystem.Standalone project.  
    /// </summary>
    /// -----------------------------------------------------------------------------
    public class NamespaceDoc
    {
        // Namespaces provide a facility to logical grouping of like objects.
    }
}
