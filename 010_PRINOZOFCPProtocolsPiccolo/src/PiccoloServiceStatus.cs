namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Target service status.
    /// </summary>
    public enum PiccoloServiceStatus : byte
    {
        /// <summary>
        /// Service not busy.
        /// </summary>
        NotBusy = 0,

        /// <summary>
        /// Service busy.
        /// </summary>
        Busy = 1,
    }
}
