using System;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Object for saving and loading fitting preferences.
    /// </summary>
    public interface IFittingPreference
    {
        /// <summary>
        /// Identity of this preference record. It is separate from UserId, which tells whose
        /// preference this is.
        /// </summary>
        Guid Id {get; set;}

        /// <summary>
        /// The id of the module that provides this preference data
        /// </summary>
        string ModuleId {get; set;}

        /// <summary>
        /// Blob data containing xml preferences.
        /// </summary>
        string BlobData {get; set;}

        /// <summary>
        /// The UserId of the user who owns this preference.
        /// </summary>
        Guid UserId {get; set;}
    }
}
