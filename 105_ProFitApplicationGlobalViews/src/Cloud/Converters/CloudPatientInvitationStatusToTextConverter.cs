/*
 * Maps invitation status to one of two configured strings.
 */
namespace ProFit.Application.GlobalViews.Cloud.Converters
{
    public class CloudPatientInvitationStatusToTextConverter : CloudPatientInvitationStatusToObjectConverter<string>
    {
    }
}
