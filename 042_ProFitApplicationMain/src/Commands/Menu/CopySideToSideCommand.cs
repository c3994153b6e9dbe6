using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main.Commands.Menu
{
    /// <summary>
    /// Menu command that copies the fitting of one aid to the other; the side given is the side
    /// that receives the settings.
    /// </summary>
    internal class CopySideToSideCommand : ActiveViewDependentCommandBase
    {
        private readonly Side _destinationSide;

        public CopySideToSideCommand(UIActionCategory uiActionCategory, Side destinationSide)
            : base(uiActionCategory)
        {
            _destinationSide = destinationSide;
        }

        public override string Caption => UITranslator.GetString(_destinationSide == Side.Right
            ? ProFitStringKeys.Menu_Edit_CopyLeftToRight
            : ProFitStringKeys.Menu_Edit_CopyRightToLeft);

        private static FittingController FittingController => AppController.Instance.IsInFittingSession ? AppController.Instance.SessionController.FittingController : null;

        public override bool CanExecute(object parameter)
        {
            // Both aids must be in the fitting for either side to be copied.
            return base.CanExecute(parameter)
                && FittingController?.Model.SupportsFeature(FittingFeatures.InstrumentCopy) == true
                && FittingController.Model.LeftContext?.IsValidContext == true
                && FittingController.Model.RightContext?.IsValidContext == true;
        }

        public override void Execute(object parameter)
        {
            if (_destinationSide == Side.Right)
            {
                FittingController?.CopyLToR();
            }
            else
            {
                FittingController?.CopyRToL();
            }
        }
    }
}
