namespace PRINOZO.FCP.Parameters.Interfaces
{
    /// <summary>
    /// Where a written value goes when its parameter is held in both volatile and non-volatile
    /// memory.
    /// </summary>
    public enum MirroredParameterOption
    {
        MirrorToBothWhenAvailable = 0,

        PreferVolatileWhenAvailable,

        PreferNonVolatileWhenAvailable,
    }
}
