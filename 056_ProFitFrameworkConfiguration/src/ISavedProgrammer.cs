namespace ProFit.Framework.Configuration
{
    public interface ISavedProgrammer
    {
        #region Properties (3)

        //The ISavedProgrammerPreferences class will be converted to this string before saving.
        string SerializedData { get; }

        //This is used to determine what type of IProgrammer needs to be created.
        string ProgrammerType { get; }

        /// <summary>
        /// Whether this programmer is the chosen one.
        /// </summary>
        bool IsSelected { get; set; }

        #endregion Properties
    }
}
