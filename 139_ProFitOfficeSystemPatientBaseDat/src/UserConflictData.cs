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
        PasswordAdmin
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
        Local
    }
}
