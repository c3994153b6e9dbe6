using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FineTuning;
using ProFit.Framework.Components;
using ProFit.Application.FittingViews.FittingGraphs;

namespace ProFit.Application.Main.Directors
{
    /// <summary>
    /// Fine-tuning screen built on the shared frequency-range director with FineTuningView as its
    /// panel.
    /// </summary>
    public class FineTuningPanelDirector : FrequencyFittingPanelDirector<FineTuningView>
    {
        #region Constructor

        public FineTuningPanelDirector(ProFitFittingController controller)
            : base(controller)
        {
        }

        #endregion

        #region Protected Methods

        protected override string GetTitle()
        {
            return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.stxtFiniTuningTitle);
        }

        /// <summary>
        /// The container must exist before the view model is resolved, because the view model
        /// imports the values composed into it here.
        /// </summary>
        protected override object CreateViewModel(System.IServiceProvider serviceProvider)
        {
            //Find context for data.  This is done here because we want to do it before we create the view model
            _Container = _Controller.CreateFittingChildContainer(serviceProvider as DataContextServiceProvider);

            //Because we create the container here we must export pieces
            _Container.ComposeExportedValue<ProFit.Application.FittingViews.FineTuning.IVisualCuesMediatorService>(this);
            // Exports the supported monaural side so the view model can import which side it
            // serves.
            _Container.ComposeExportedValue<PRINOZO.Common.ComponentFramework.Data.Side>(GetSupportedMonauralSide());

            //return our view model
            return _Container.GetExportedValue<MecoFineTuningViewModel>();
        }

        public override void Dispose()
        {
            // The music cues mediator is a shared singleton, so its state is reset before this
            // screen is torn down.
            ProFit.Application.FittingViews.FineTuning.MusicCuesMediator.Instance.Reset();

            base.Dispose();
        }
        #endregion
    }
}
