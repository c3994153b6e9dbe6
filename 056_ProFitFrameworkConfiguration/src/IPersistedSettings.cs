/*
 * Contract for settings objects that carry a file name and write themselves out through Save.
 */
namespace ProFit.Framework.Configuration
{
    public interface IPersistedSettings
    {
        #region Properties (1)

        string FileName { get; set; }

        #endregion Properties

        #region Methods

        void Save();

        #endregion Methods
    }
}
