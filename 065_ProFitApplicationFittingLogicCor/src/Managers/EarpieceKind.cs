namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// External piece type enum that describes 2 different types, earbud and vent.
    /// </summary>
    public enum EarpieceKind
    {
        /// <summary>
        /// earbud type. 
        /// </summary>
        Earbud,
                
        /// <summary>
        /// Vent type.
        /// </summary>
        Vent,
    }
}
