/*
 * Gives the sign-in, patient-invite and invitation-status models, plus a settable CurrentModel
 * typed by their common base interface, so it can hold any of them.
 */
using ProFit.RemoteProgramming.Interfaces.Models;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface ICloudModelManager
    {
        IBaseCloudModel CurrentModel { get; set; }
        ICloudSignInModel SignInModel { get; }
        ICloudInvitePatientModel InvitePatientModel { get; }
        ICloudPatientInvitationStatusModel PatientInvitationStatusModel { get; }
    }
}
