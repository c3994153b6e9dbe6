/*
 * One user entry in cloud connection: IConnectToCloud.ResolveUserConflicts returns a list of these
 * and ConnectToCloud takes such a list, with ConflictType naming the clash and UserSource naming a
 * record source.
 */
using System;
using System.Runtime.Serialization;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    public interface IUserConflictData
    {
        /// <summary>
        /// Unlike the other properties, this one has no DataMember attribute.
        /// </summary>
        string NewUsername { get; set; }
        [DataMember]
        Guid Id { get; set; }
        [DataMember]
        Guid RemoteId { get; set; }
        [DataMember]
        string Username { get; set; }
        [DataMember]
        string FirstName { get; set; }
        [DataMember]
        string LastName { get; set; }
        [DataMember]
        PatientBaseRole Role { get; set; }
        [DataMember]
        bool EulaSigned { get; set; }
        [DataMember]
        bool Active { get; set; }
        [DataMember]
        ConflictType ConflictType { get; set; }
        [DataMember]
        UserSource UserSource { get; set; }
        [DataMember]
        bool RemoveAdmin { get; }

        bool IsUsernameAvailable(string username);
    }
}
