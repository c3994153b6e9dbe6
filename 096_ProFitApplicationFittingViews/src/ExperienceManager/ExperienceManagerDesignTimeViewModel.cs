/*
 * Supplies fixed values for the experience manager view at design time: nested design-time view
 * models for automatic and manual acclimation, Binaural for the current and supported sides, and
 * Left for CrosTransmitterSide.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System.Diagnostics.CodeAnalysis;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    [SuppressMessage("Microsoft.Design", "CA1014:MarkAssembliesWithClsCompliant")]
    public class ExperienceManagerDesignTimeViewModel : PropertyChangedViewModel
    {
        /// <summary>
        /// All values are assigned once here; the setters are private, so nothing changes them
        /// afterwards.
        /// </summary>
        public ExperienceManagerDesignTimeViewModel()
        {
            this.AutoAccViewModel  = new AutoAcclimationDesignTimeViewModel();
            this.ManualAccViewModel = new ManualAcclimationDesignTimeViewModel();
            this.CurrentSide = FittingSide.Binaural;
            this.SupportedSide = FittingSide.Binaural;
            this.CrosTransmitterSide = FittingSide.Left;
        }

        public AutoAcclimationDesignTimeViewModel AutoAccViewModel
        {
            get;
            private set;
        }

        public ManualAcclimationDesignTimeViewModel ManualAccViewModel
        {
            get;
            private set;
        }

        public FittingSide CurrentSide
        {
            get;
            private set;
        }

        public FittingSide SupportedSide
        {
            get;
            private set;
        }

        public FittingSide CrosTransmitterSide
        {
            get;
            private set;
        }
    }
}
