using System.Runtime.Serialization;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Kinds of user conflict found while connecting to the cloud.
    /// </summary>
    [DataContract]
    public enum ConflictType
    {
        [EnumMember]
        None,
        [EnumMember]
        NonePreserveRole,
        [EnumMember]
        Password,
        [EnumMember]
        Admin,
        [EnumMember]
        PasswordAdmin,
        // The values below are the ones the cloud import (002), the conflict views (015) and the
        // user conflict data (114) decide on.
        [EnumMember]
        Username,
        [EnumMember]
        Email,
        [EnumMember]
        Both,
        [EnumMember]
        Delete,
        [EnumMember]
        Rename,
        [EnumMember]
        Downgrade,
        [EnumMember]
        DataModified,
        [EnumMember]
        UserModified,
        [EnumMember]
        UserSource,
        [EnumMember]
        AdminMustBeResolvedByAnotherAdmin,
        [EnumMember]
        SaaSAdminsCannotLogIn
    }

    /// <summary>
    /// Which side a conflicting user record came from.
    /// </summary>
    [DataContract]
    public enum UserSource
    {
        [EnumMember]
        Cloud,
        [EnumMember]
        Local,
        // The choices of the conflict view's radio buttons (015).
        [EnumMember]
        User1,
        [EnumMember]
        User2,
        [EnumMember]
        NewUser
    }
}
