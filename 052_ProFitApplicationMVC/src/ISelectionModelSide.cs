/*
 * Describes one side of a selection model. It exposes the chosen hearing aid and its product
 * configurations, the office-system selection with its validity and dirty state, and the display
 * name. It can also build a monaural fitting condition, either from a stored fitting or from a new
 * simulation.
 */
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using ProFit.ProductSelection.Data;
using System;

namespace ProFit.Application.MVC
{
   public interface ISelectionModelSide : IDisposable
   {
      ProductSelectionConfiguration ProductSelectionConfiguration { get; }
      IHearingAidSelectionConfiguration HearingAidSelectionConfiguration { get; }
      IOfficeSystemHearingAid HearingAid { get; }

      IOfficeSystemSidedSelection Selection { get; set; }
      bool HasSelection { get; }
      bool IsInvalidSelection { get; }

      string InstrumentName { get; }

      bool IsDirty { get; }

      /// <summary>
      /// In SelectionModelSide, this returns null when there is no hearing aid or for a local CROS
      /// device. isNewSimulation is true only when a simulated instrument was created.
      /// </summary>
      MonauralFittingCondition CreateFittingCondition(FittingAudiogramComposer audiogramComposer, CrosDeviceType crosDeviceType, out bool isNewSimulation);
   }
}
