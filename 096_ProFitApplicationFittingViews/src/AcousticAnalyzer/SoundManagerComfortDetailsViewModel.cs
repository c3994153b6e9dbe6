/*
 * Backs the sound manager's comfort detail panel: it supplies a translated title and two flags
 * computed across the fitted sides, one for a dedicated music preset and one for remote fitting or
 * a custom preset. The constructor subscribes to memory index changes when a provider is given,
 * and Dispose detaches the same handler. Each change raises property notifications so bindings
 * re-read both flags. With NonShared, MEF builds a new instance per import.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using UITranslator = ProFit.Framework.Components.UITranslator;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SoundManagerComfortDetailsViewModel : SoundManagerDetailsViewModelBase, System.IDisposable
    {
        /// <summary>
        /// Kept so Dispose can unsubscribe from the same provider the constructor subscribed to;
        /// may be null.
        /// </summary>
        private readonly ICurrentMemoryIndexProvider _currentMemoryIndexProvider;

        [ImportingConstructor]
        public SoundManagerComfortDetailsViewModel(IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp, ICurrentMemoryIndexProvider currentMemoryIndexProvider)
            : base(context, wtsp)
        {
            _currentMemoryIndexProvider = currentMemoryIndexProvider;
            // The provider is optional; with null no change notifications arrive and the flags are
            // only read when bindings first query them.
            if (currentMemoryIndexProvider != null)
            {
                currentMemoryIndexProvider.CurrentMemoryIndexChanged += HandleCurrentMemoryIndexChanged;
            }
        }

        public void Dispose()
        {
            if (_currentMemoryIndexProvider != null)
            {
                // Without this, the provider keeps a reference to this view model through the
                // handler.
                _currentMemoryIndexProvider.CurrentMemoryIndexChanged -= HandleCurrentMemoryIndexChanged;
            }
        }

        public override string DetailTitle
        {
            get
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.iLanguage_1728682);
            }
        }

         public bool IsEitherSideAMusicMemory
        {
            get
            {
                // Any stops at the first side whose current preset is a dedicated music preset; if
                // the iterator yields no sides the result is false.
                return SupportedSide.GetSingleDormerex2SideIterator().Any(side => Instruments[side].VirtualHearingAid.IsDedicatedMusicPreset(Instruments[side].CurrentPresetIndex));
            }
        }

         public bool IsRemoteFittingOrCustomPreset
         {
             get
             {
                 var isCustomPresetAdjusted = SupportedSide.GetSingleDormerex2SideIterator().Any(side => Instruments[side].VirtualHearingAid.IsCustomPreset(Instruments[side].CurrentPresetIndex));
                 // Either condition suffices, e.g. remote fitting gives true even when no side has
                 // a custom preset.
                 return IsRemoteFitting || isCustomPresetAdjusted;
             }
         }

        private void HandleCurrentMemoryIndexChanged(object sender, System.EventArgs e)
        {
            // The strings must match the property names exactly or bound views will not refresh.
            OnPropertyChanged("IsEitherSideAMusicMemory");
            OnPropertyChanged("IsRemoteFittingOrCustomPreset");
        }
    }
}
