/*
 * Connects one side of a product selection manager to its office-system selection. When the
 * manager's state changes, the handler creates or updates the selection through the injected
 * delegates, or removes it when nothing is selected. The selection's product name and stock flag
 * come from the selected configuration. Configuration, name and fitting-condition members all
 * return empty values when no hearing aid is set.
 */
using System;
using System.Windows.Forms;
using PRINOZO.App.HearingAid;

using PRINOZO.Common.ComponentFramework.Data;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.ProductSelection.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Features.Framework;
using ProFit.Framework.Utils;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services;
using PRINOZO.VirtualFitting.Features.Indicators;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Application.MVC
{
   public partial class SelectionModelSide : ISelectionModelSide
   {
      private readonly Side _side;
      private readonly ISelectionSide _selectionSide;

      /// <summary>
      /// Injected callbacks: the first builds a new selection object for a side, and the second
      /// pushes the current hearing aid, or null when the selection is removed.
      /// </summary>
      private readonly Func<Side, IOfficeSystemSidedSelection> _createSelectionObject;
      private readonly Action<Side, IOfficeSystemHearingAid> _updateSelectionObject;
      
      public SelectionModelSide(Side side, ProductSelectionSide selectionModel, Func<Side, IOfficeSystemSidedSelection> createOfficeSystemHearingAid, Action<Side, IOfficeSystemHearingAid> updateOfficeSystemHearingAid)
      {
         _side = side;
         _selectionSide = selectionModel;
         _createSelectionObject = createOfficeSystemHearingAid;
         _updateSelectionObject = updateOfficeSystemHearingAid;

         _selectionSide.StateChanged += SelectionSide_StateChanged;
      }

      public void Dispose()
      {
         _selectionSide.StateChanged -= SelectionSide_StateChanged;
      }

      private void SelectionSide_StateChanged(object sender, Side e)
      {
         if (_selectionSide.HasSelection)
         {
            if (Selection == null)
            {
               // The first selection on this side creates the object; later changes update the
               // existing one in place.
               Selection = _createSelectionObject(_side);
            }
            else
            {
               _updateSelectionObject(_side, HearingAid);
            }

            // The name is the translated instrument name and style name joined by a space.
            Selection.ProductName = InstrumentName + @" " + StyleName;
            // Marked as a stock item only when the marketed configuration's product type is Stock.
            Selection.StockItem = ProductSelectionConfiguration.MarketedHearingAidConfiguration.ProductType == ProductType.Stock;
            Selection.ProductName = InstrumentName + @" " + StyleName;
         }
         else
         {
            if (Selection != null)
            {
               // Selection is cleared before the update callback, which then receives null for
               // this side.
               Selection = null;
               _updateSelectionObject(_side, null);
            }
         }
      }

      /// <summary>
      /// Explicit cast: a Selection that is not an IOfficeSystemHearingAid throws
      /// InvalidCastException.
      /// </summary>
      public IOfficeSystemHearingAid        HearingAid  => (IOfficeSystemHearingAid) Selection;

      private ProductSelectionSide ProductSelectionSide => (ProductSelectionSide)_selectionSide;

      public ProductSelectionConfiguration ProductSelectionConfiguration
      {
         get
         {
            if (HearingAid != null)
               return ProductSelectionSide.SelectedInstrumentConfig;

            return null;
         }
      }

      public IHearingAidSelectionConfiguration HearingAidSelectionConfiguration
      {
         get
         {
            if (HearingAid != null)
               return ProductSelectionSide.GetSelectedHearingAidSelectionConfiguration();

            return null;
         }
      }

      public string InstrumentName
      {
         get
         {
            if (HearingAid != null)
               return NGTranslationUtils.GetMelverexString(ProductSelectionConfiguration.MarketedHearingAidConfiguration.MarketedProductNameStringKey);

            return string.Empty;
         }
      }

      internal string StyleName
      {
         get
         {
            if (HearingAid != null)
               return NGTranslationUtils.GetMarketedStyleName(ProductSelectionConfiguration.MarketedHearingAidConfiguration, FitDepth.Aperture);

            return string.Empty;
         }
      }
      
      /// <summary>
      /// Assigned through CreateHAC, which CreateFittingCondition calls before reading this
      /// property.
      /// </summary>
      internal IMarketedHearingAidController MarketedHearingAidController { get; private set; }

      public MonauralFittingCondition CreateFittingCondition (FittingAudiogramComposer audiogramComposer, CrosDeviceType crosDeviceType, out bool isNewSimulation)
      {
         isNewSimulation = false;

         // A local CROS device gets no fitting condition on this side.
         if ((HearingAid == null) || (crosDeviceType == CrosDeviceType.LocalCros))
            return null;

         // A stored fitting is reused; only a selection without one starts a new simulated
         // instrument.
         if (HearingAid.Fitting != null)
         {
            return new LoadedFromOfficeSystemFittingCondition(HearingAid.Fitting, audiogramComposer);
         }
         else
         {
            CreateHAC(crosDeviceType);
            isNewSimulation = true;

            return new SimulatedInstrumentFittingCondition(MarketedHearingAidController, _side, audiogramComposer);
         }
      }

      public IOfficeSystemSidedSelection Selection { get; set; }
      
      /// <summary>
      /// Invalid only when a selection exists and its deserialization did not succeed.
      /// </summary>
      public bool IsInvalidSelection => Selection != null && !_selectionSide.AttemptedDeserializationSuccessful;
      /// <summary>
      /// Requires both an office-system selection here and a selection in the manager side.
      /// </summary>
      public bool HasSelection       => Selection != null && _selectionSide.HasSelection;
      
      public bool IsDirty => Selection?.IsDirty ?? false;
   }
}
