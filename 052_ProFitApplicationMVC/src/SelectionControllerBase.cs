/*
 * Base controller that applies office-system selections to its model and saves them. Its
 * constructor subscribes to both selection-manager sides and Dispose unsubscribes them.
 * SetCurrentSelection pushes a selection into the model, alerts the view and clears any side found
 * invalid. PerformOfficeSystemSave writes all sides under one shared action-group timestamp, or
 * clones them first for a save-as-new.
 */
using PRINOZO.App.HearingAid.PC;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework.Utils;
using ProFit.OfficeSystem;
using ProFit.ProductSelection;
using ProFit.Framework.Communications.Exceptions;
using System;
using System.Linq;

using System.Windows.Forms;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.RemoteProgramming.Data;

using ProFit.Framework.Communications;
using ProFit.Framework.Utils;
using ProFit.Application.MVC.Controllers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Fitting.Services;
using PRINOZO.VirtualFitting.Services.Framework;

namespace ProFit.Application.MVC
{
   public abstract class SelectionControllerBase<TModel, TView, TViewType, TOfficeSystemType> : Controller<TModel, TView, TViewType, SelectProductsSessionController>
      where TModel : class, ISelectionModel<TOfficeSystemType>
      where TView : class, IView, ISelectionView
      where TOfficeSystemType : class, IOfficeSystemSidedSelection
   {
      /// <summary>
      /// Written as out arguments by SetCurrentSelection; before the first call both are false.
      /// </summary>
      public bool LeftValid;
      public bool RightValid;

      public SelectionControllerBase(SelectProductsSessionController parent) : base(parent)
      {
         Model.GetSelectionManagerSide(Side.Right).StateChanging += SelectionManagerSide_StateChanging;
         Model.GetSelectionManagerSide(Side.Right).StateChanged += SelectionManagerSide_StateChanged;
         Model.GetSelectionManagerSide(Side.Left).StateChanging += SelectionManagerSide_StateChanging;
         Model.GetSelectionManagerSide(Side.Left).StateChanged += SelectionManagerSide_StateChanged;
      }

      public override void Dispose()
      {
         Model.GetSelectionManagerSide(Side.Right).StateChanging -= SelectionManagerSide_StateChanging;
         Model.GetSelectionManagerSide(Side.Right).StateChanged -= SelectionManagerSide_StateChanged;
         Model.GetSelectionManagerSide(Side.Left).StateChanging -= SelectionManagerSide_StateChanging;
         Model.GetSelectionManagerSide(Side.Left).StateChanged -= SelectionManagerSide_StateChanged;
         base.Dispose();
      }

      public event EventHandler SelectionChanged;

      /// <summary>
      /// Blocks selection changes while a simulation runs, but only for sides whose deserialization
      /// succeeded. A side that failed to deserialize can always change.
      /// </summary>
      private void SelectionManagerSide_StateChanging(object sender, System.ComponentModel.CancelEventArgs e)
      {
         var side = (ISelectionSide)sender;
         if (!side.AttemptedDeserializationSuccessful)
            return;

         if (Parent.SimulationStarted)
            e.Cancel = true;
      }

      private void SelectionManagerSide_StateChanged(object sender, Side e)
      {
         SelectionChanged?.Invoke(this, EventArgs.Empty);
      }

      /// <summary>
      /// True only when the last SetCurrentSelection found both sides valid.
      /// </summary>
      public bool SidesValid => LeftValid && RightValid;

      internal void SetCurrentSelection(TOfficeSystemType selection)
      {
         try
         {
            Model.SetCurrentSelection(selection, out LeftValid, out RightValid);

            // Selections that carry a stored fitting get a warning that proceeds; plain selections
            // get the invalid-selection alert.
            if (((selection is IOfficeSystemSelectionWithFitting sel) ? sel.Fitting : null) != null)
            {
               Parent.CurrentView.AlertToInvalidSelectionsButWillProceed(LeftValid, RightValid);
            }
            else
            {
               Parent.CurrentView.AlertToInvalidSelections(LeftValid, RightValid);
            }

            // Invalid sides are cleared so no unusable product remains selected.
            if (!RightValid)
               ClearSelectionWithoutPrompt(Side.Right);

            if (!LeftValid)
               ClearSelectionWithoutPrompt(Side.Left);
         }
         catch (NotSupportedException)
         {
            throw;
         }
         catch (CommunicationsException)
         {
            throw;
         }
         catch (ProductSelectionDeserializedProductNotFoundException)
         {
            // Don't log, this is handled and will be responded to elsewhere.
            throw;
         }
         catch (Exception e)
         {
            BasicLogManager.GetLogger(GetType()).Error(@"An error has occurred setting an initial item - TokenID = " + selection.Token.TokenID, e);
            Parent.CurrentView.AlertToErrorWithInitialItem();
         }
      }

      private void ClearSelectionWithoutPrompt(Side side)
      {
         ClearAssociatedData();
         // The cancel handler is detached for the clear, so clearing cannot be vetoed while a
         // simulation runs, and is then reattached.
         Model.GetSelectionManagerSide(side).StateChanging -= SelectionManagerSide_StateChanging;
         Model.GetSelectionManagerSide(side).ClearSelection();
         Model.GetSelectionManagerSide(side).StateChanging += SelectionManagerSide_StateChanging;
      }

      protected abstract void ClearAssociatedData();

      internal void SynchronizeSelection()
      {
         Model.SynchronizeWithSelectionManager();
      }

      public void PerformOfficeSystemSave(SessionSaveModel saveModel)
      {
         DateTime? actionGroup = null;

         var items = Model.OfficeSystemSelections;

         foreach (var item in items)
         {
            // For a save-as-new, each item is cloned and its action group is ignored, so the group
            // falls back to the current time.
            if (saveModel.SaveNew)
            {
               OfficeSystemUtil.CloneItems(item);
               continue;
            }

            // The first non-null action group among the items is kept, so a resave stays in the
            // existing group.
            actionGroup = actionGroup ?? item.ActionGroup;
         }

         var arr = items.ToArray();
         OfficeSystemUtil.SerializeFittingReportForFastData(arr);

         actionGroup = actionGroup ?? DateTime.Now;

         // Each side is saved with the same description and action group. A failing side is marked
         // dirty again and the exception propagates, so later sides are not saved.
         foreach (var item in items)
         {
            try
            {
               OfficeSystemUtil.SaveItems(saveModel.CustomDescription, actionGroup.Value, item);
            }
            catch (Exception e)
            {
               BasicLogManager.GetLogger(GetType()).Error(@"An error has occurred during the Save operation.", e);
               item.SetDirty();
               throw;
            }
         }
      }
   }
}
