/*
 * Maps invitation status to one of two configured brushes.
 */
using System.Windows.Media;

namespace ProFit.Application.GlobalViews.Cloud.Converters
{
    public class CloudPatientInvitationStatusToBrushConverter : CloudPatientInvitationStatusToObjectConverter<Brush>
    {
    }
}
