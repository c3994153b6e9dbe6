/*
 * Carries the values parsed from a remote fitting message. Only IsModuleIdValid is writable;
 * manufacturer verification sets it later. Empty returns a new instance with every value null or
 * false, which the factory returns when the message cannot form a URI.
 */
using System;

namespace ProFit.Host.Common.RemoteFitting
{
	public class RemoteFittingInitiationData
	{
		public RemoteFittingInitiationData(Guid? officeSystemPatientId, Guid? mobilePatientId, string officeSystemName, string moduleId, string email, string authenticationToken)
		{
			OfficeSystemPatientId = officeSystemPatientId;
			MobilePatientId = mobilePatientId;
			OfficeSystemName = officeSystemName;
			ModuleId = moduleId;
			Email = email;
			AuthenticationToken = authenticationToken;
		}

		private RemoteFittingInitiationData()
		{
		}

		public static RemoteFittingInitiationData Empty => new RemoteFittingInitiationData();

		public Guid? OfficeSystemPatientId { get; }

		public Guid? MobilePatientId { get; }

		public string OfficeSystemName { get; }

		public string ModuleId { get; }

		public bool IsModuleIdValid { get; set; }

		public string Email { get; }

		public string AuthenticationToken { get; }
	}
}
