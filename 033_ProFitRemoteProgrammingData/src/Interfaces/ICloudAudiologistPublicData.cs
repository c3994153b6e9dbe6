/*
 * Public profile fields of an audiologist: full name, auto-response text, organization ID and
 * type, and the email notification language and on/off flag.
 */
namespace ProFit.RemoteProgramming.Data.Interfaces
{
    public interface ICloudAudiologistPublicData
    {
        string FullName { get; set; }

        string AutoResponseMessage { get; set; }

        string OrganizationID { get; set; }

        string EmailNotificationLanguage { get; set; }

        bool EmailNotifications { get; set; }

        string OrganizationType { get; set; }
    }
}
