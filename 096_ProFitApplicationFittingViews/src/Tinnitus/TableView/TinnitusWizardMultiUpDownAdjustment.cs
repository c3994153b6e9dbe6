/*
 * Wizard variant of the multi-band control. Position reads as the rounded average of the selected
 * bands and cannot be written. Increment and Decrement instead move every selected band by a fixed
 * step inside one instrument event transaction, then raise the matching limit event.
 */
using System;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Services;

using ProFit.Framework.Components;
using ProFit.Framework.Undo;
using ProFit.Resources.GlobalResources;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.TableView;
using ProFit.Application.FittingViews.Tinnitus.TableControl;

namespace ProFit.Application.FittingViews.Tinnitus.TableView
{
    public class TinnitusWizardMultiUpDownAdjustment : TinnitusTablesMultiUpDownAdjustment, ICanIncrementDecrement
    {
        public TinnitusWizardMultiUpDownAdjustment(TinnitusSelectionManager tinnitusSelectionManager, IFittingInstrument fittingInstrument)
            : base(tinnitusSelectionManager, fittingInstrument)
        {}

        public override int Position
        {
            get
            {
                var avg = GetSelectedAdjustments().Average(adj => adj.Position);
                // Convert.ToInt32 rounds halves to even, so positions 3 and 4 (3.5) give 4 while 2
                // and 3 (2.5) give 2; an empty selection makes Average throw.
                return Convert.ToInt32(avg);
            }
            set
            {
                throw new InvalidOperationException(FormattableString.Invariant($"This up down adjustment needs to be changed via Increment() and Decrement() methods via the {nameof(ICanIncrementDecrement)} interface."));
            }
        }

        /// <summary>
        /// Step applied to every selected band on each increment or decrement, in position units.
        /// </summary>
        private const int WizardTinnitusLevelStepIndB = 2;

        public bool CanDecrement()
        {
            return !IsMin;
        }

        public bool CanIncrement()
        {
            return !IsMax;
        }

        public void Decrement()
        {
            using (FittingInstrument.CreateEventTransaction())
            {
                // Each band targets its own position minus the step, so 10 asks for 8, and
                // SetClosestEnabledPosition settles it on an enabled position.
                GetSelectedAdjustments().ForEach(adj => adj.SetClosestEnabledPosition(adj.Position - WizardTinnitusLevelStepIndB));
            }
            FireIsMinChanged();
        }

        public void Increment()
        {
            using (FittingInstrument.CreateEventTransaction())
            {
                GetSelectedAdjustments().ForEach(adj => adj.SetClosestEnabledPosition(adj.Position + WizardTinnitusLevelStepIndB));
            }
            FireIsMaxChanged();
        }

    }
}
