/*
 * An audiologist account: an ID, admin and email-verified flags, and public profile data through a
 * second interface.
 */
namespace ProFit.RemoteProgramming.Data.Interfaces
{
    public interface ICloudAudiologist
    {
        ICloudAudiologistPublicData Public { get; set; }

        string AudiologistID { get; set; }

        bool OrganizationAdmin { get; set; }

        bool EmailVerified { get; set; }
    }
}
