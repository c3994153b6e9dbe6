using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Interfaces.Models;
using ProFit.RemoteProgramming.Models;

namespace ProFit.RemoteProgramming
{
	/// <summary>
	///     A manager class for managing cloud models.
	/// </summary>
	public class CloudModelManager : ICloudModelManager
	{
		#region Constructors

		/// <summary>
		///     Initialize an instance of <see cref="CloudModelManager"/>.
		/// </summary>
		public CloudModelManager()
		{
			// All three models are created once here and the properties have no setters, so
			// callers always share these same instances. CurrentModel is left null until someone
			// sets it.
			SignInModel = new CloudSignInModel();
			InvitePatientModel = new CloudInvitePatientModel();
			PatientInvitationStatusModel = new CloudPatientInvitationStatusModel();
		}
		#endregion Constructors

		#region ICloudModelManager Members

		/// <summary>
		///     Represents the current cloud model being utilized by the application.
		/// </summary>
		public IBaseCloudModel CurrentModel { get; set; }

		/// <summary>
		///     The model that holds data needed for sign in.
		/// </summary>
		public ICloudSignInModel SignInModel { get; }

		/// <summary>
		///     The model that holds data needed for inviting patients.
		/// </summary>
		public ICloudInvitePatientModel InvitePatientModel { get; }

		/// <summary>
		///     The model that holds data needed for getting a patient invite response.
		/// </summary>
		public ICloudPatientInvitationStatusModel PatientInvitationStatusModel { get; }
		#endregion ICloudModelManager Members
	}
}
