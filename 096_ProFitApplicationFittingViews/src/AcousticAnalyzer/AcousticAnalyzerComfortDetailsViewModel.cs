/*
 * View model for the comfort detail page of the acoustic analyzer, exported as a new instance per
 * import. It passes the context and synonym provider unchanged to the shared details base and only
 * overrides the title.
 */
using System.ComponentModel.Composition;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;
using PRINOZO.Common.ComponentFramework.Data;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AcousticAnalyzerComfortDetailsViewModel : AcousticAnalyzerDetailsViewModelBase
    {
      
        [ImportingConstructor]
        public AcousticAnalyzerComfortDetailsViewModel([Import] IFittingViewModelContext context, IWinningTranslatedSynonymProvider wtsp)
            :
            base(context,wtsp)
        {
            
        }

        public override string DetailTitle
        {
            get
            {
                // Looked up through the translator on each read rather than stored in a field.
                return UITranslator.GetString(ProFitStringKeys.AcousticAnalyzerComfort);
            }
        }

    }
}
