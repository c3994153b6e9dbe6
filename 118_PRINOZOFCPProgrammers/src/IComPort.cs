namespace PRINOZO.FCP.Programmers
{
    /// <summary>
    /// Exposes a COM Port number.  Indicates serial connectivity.
    /// </summary>
    public interface IComPort
    {
        /// <summary>
        /// COM port number of the serial connection.
        /// </summary>
        int ComPort { get; }
    }
}
