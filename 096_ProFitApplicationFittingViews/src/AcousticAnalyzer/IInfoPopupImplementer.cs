/*
 * Exposes an information popup's text and icon visibility, and a way to update its status.
 */
namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
	public interface IInfoPopupImplementer
	{
		string InformationPopupText { get; }
		bool ShowInformationIcon { get; }
		void SetInfoPopupStatus();
	}
}
