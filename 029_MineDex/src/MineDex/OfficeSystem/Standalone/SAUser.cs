using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interface;

namespace MineDex.OfficeSystem.Standalone
{
    /// <summary>
    /// Represents a user of the <see cref="MineDex.OfficeSystem"/>.  User information is not yet stored for Standalone users.
    /// </summary>
    internal class SAUser : OfficeSystemUser
    {
        #region Constructors

        /// <summary>
        /// Clears and then fetches the user, so it is ready as soon as it is constructed.
        /// </summary>
        public SAUser()
            : base()
        {
            Initialize();
            Fetch();
        }

        #endregion
    }
}
