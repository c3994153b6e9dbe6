/*
 * Decides whether volume-control changes made in the binaural view are applied to both sides at
 * once. The base class handles everything else.
 */
using System.ComponentModel.Composition;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.UserControls.Accordion.ConfigurationSection.Legacy;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.UserControls
{
	[Export]
	public class DualMonauralVolumeControlViewModel : LegacyDualMonauralVolumeControlViewModel
	{
		[ImportingConstructor]
		public DualMonauralVolumeControlViewModel(IFittingViewModelContext context)
			: base(context)
		{
		}

		protected override bool ShouldApplyChangesBinaurally()
		{
			if (base.CurrentSide == FittingSide.Binaural)
			{
				// Returns true only when at least one instrument lacks E2E communication. If every
				// instrument supports it, or there are no instruments, it returns false.
				return !Instruments.All((ProFit.Application.FittingLogicCore.IFittingInstrument fi) => fi.VirtualHearingAid.SupportsE2ECommunication());
			}
			return false;
		}
	}
}
