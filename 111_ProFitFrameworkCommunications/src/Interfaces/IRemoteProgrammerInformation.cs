using PRINOZO.FCP.Programmers;


namespace ProFit.Framework.Communications.Interfaces
{
    /// <summary>
    /// The interface to provide the programmer information when using remote programming.
    /// </summary>
    public interface IRemoteProgrammerInformation : IProgrammerInformation
    {
        #region Methods

        /// <summary>
        /// Updates the programmer with the information when connected.
        /// </summary>
        /// <param name="programmer">The programmer.</param>
        void UpdateProgrammer(IProgrammer programmer);

        #endregion
    }
}
