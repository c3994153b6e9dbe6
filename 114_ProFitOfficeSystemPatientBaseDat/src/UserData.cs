/*
 * User record marked as a data contract; each of its seven properties is a DataMember and so takes
 * part in data contract serialization.
 */
using System;
using System.Runtime.Serialization;
using ProFit.OfficeSystem.PatientBase.Common;

namespace ProFit.OfficeSystem.PatientBase.Data
{
	[DataContract]
	public class UserData : IPatientBaseUser
	{
		[DataMember]
		public Guid Id { get; set; }

		[DataMember]
		public string Username { get; set; }

		[DataMember]
		public string FirstName { get; set; }

		[DataMember]
		public string LastName { get; set; }

		[DataMember]
		public PatientBaseRole Role { get; set; }

		[DataMember]
		public bool EulaSigned { get; set; }

		[DataMember]
		public bool Active { get; set; }
	}
}
