/*
 * Maps invitation status to one of two configured thickness values.
 */
using System.Windows;

namespace ProFit.Application.GlobalViews.Cloud.Converters;

public class CloudPatientInvitationStatusToThicknessConverter : CloudPatientInvitationStatusToObjectConverter<Thickness>
{
}
