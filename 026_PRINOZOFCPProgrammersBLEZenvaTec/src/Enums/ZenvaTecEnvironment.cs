namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;

/// <summary>
/// Specifies the environment for ZenvaTec.
/// </summary>
public enum ZenvaTecEnvironment
{
    /// <summary>
    /// Represents the production environment.
    /// </summary>
    Production,
    
    /// <summary>
    /// Represents the staging environment.
    /// </summary>
    Staging,
    
    /// <summary>
    /// Represents the development environment.
    /// </summary>
    Development,
    
    /// <summary>
    /// Represents a local mockup environment.
    /// </summary>
    LocalMockup,

    // 065: its spelling
    Prod = Production,
}
