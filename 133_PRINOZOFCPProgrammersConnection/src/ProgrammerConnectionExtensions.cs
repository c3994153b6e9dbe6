namespace PRINOZO.FCP.Programmers.Connection
{
    public static class ProgrammerConnectionExtensions
    {
        /// <summary>Return this object as an <see cref="IBleProgrammerConnection"/> instance.</summary>
        /// <returns>This object as an <see cref="IBleProgrammerConnection"/>, or null if it is not castable to one.</returns>
        public static IBleProgrammerConnection AsBleProgrammerConnection(this IProgrammerConnection connection)
        {
            // Returns null for connections that are not BLE programmers, or for null.
            return connection as IBleProgrammerConnection;
        }
    }
}
