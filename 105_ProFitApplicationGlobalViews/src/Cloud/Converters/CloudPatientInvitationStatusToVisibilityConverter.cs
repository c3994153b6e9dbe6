/*
 * Maps invitation status to one of two configured Visibility values.
 */
using System.Windows;

namespace ProFit.Application.GlobalViews.Cloud.Converters
{
    public class CloudPatientInvitationStatusToVisibilityConverter : CloudPatientInvitationStatusToObjectConverter<Visibility>
    {
    }
}
